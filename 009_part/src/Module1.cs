/*
 * Connects native C++ callers to the managed Autodesk.Windows UI layer. Most static functions take
 * a small native wrapper whose first word points to an implementation block, and they forward to
 * an Imp method that reads that block at fixed byte offsets. Managed objects such as toolbars, the
 * HwndSource, tooltips, task dialogs and the hideable-dialog settings dictionary are stored in
 * those blocks as GCHandles in 32-bit ints and are recovered with GCHandle.FromIntPtr on each
 * access. The covered areas are the application frame host with its quick access toolbar and info
 * center, the application menu, task dialog configuration and live task dialogs, the tooltip map,
 * and module start-up and unload bookkeeping with a reference count and a monitor lock. The
 * singletons bo, bs and bz are built lazily on first request and cleared by their destroy
 * functions, and a wrapper must be constructed before any forwarding call because the forwarders
 * dereference its implementation pointer directly.
 */
using Autodesk.Internal.Windows;
using Autodesk.Private.Windows.ToolBars;
using Autodesk.Windows;
using Autodesk.Windows.ToolBars;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

internal partial class Module1
{
	/// <summary>
	/// Module-wide state. FixedAddressValueType keeps each of these static fields at one address
	/// for the life of the app domain, so that address can be taken and held.
	/// </summary>
	[FixedAddressValueType]
	internal static a.ae primaryModuleData;

	[FixedAddressValueType]
	internal static a.ae secondaryModuleData;

	/// <summary>
	/// DomainUnload sets this to 1 with Interlocked.Exchange, so its unload work runs at most once.
	/// ResetUninitialized sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;

	/// <summary>
	/// Progress state that ResetInitializedNative returns to Undefined. The other b.Progress.State
	/// fields below each have their own reset method that works the same way.
	/// </summary>
	[FixedAddressValueType]
	internal static b.Progress.State initializedNative;

	/// <summary>
	/// Cleared by ResetIsDefaultDomain.
	/// </summary>
	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	[FixedAddressValueType]
	internal static b.Progress.State initializedPerProcess;

	/// <summary>
	/// DomainUnload does nothing while this is 0. ResetInitialized puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static b.Progress.State initializedVtables;

	[FixedAddressValueType]
	internal static b.Progress.State initializedPerAppDomain;

	/// <summary>
	/// Capacity of the app-domain exit list, counted in entries. _initatexit_app_domain sets it to
	/// 32 for a 128-byte block.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Encoded start of the app-domain exit list, produced by _encode_pointer over memory from
	/// Marshal.AllocHGlobal.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Encoded end of the used part of the exit list. Right after _initatexit_app_domain it equals
	/// the begin pointer, which means the list has no entries.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value that GetLockHandle wraps. AddLockReference sets it to null before it
	/// passes a new lock object to abs.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockHandle;

	/// <summary>
	/// Reference count for the shared lock. AddLockReference raises it, and RemoveLockReference
	/// calls abu when it drops to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockCount;

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void delete(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* @new(uint p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SetWindowPos(HWND__* p0, HWND__* p1, int p2, int p3, int p4, int p5, uint p6);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int IsWindowVisible(HWND__* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int ShowWindow(HWND__* p0, int p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern HICON__* LoadIconW(HINSTANCE__* p0, char* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int GetVersionExW(_OSVERSIONINFOW* p0);

	/// <summary>
	/// Carries the live task dialog's commands. Its int parameter also carries string pointers,
	/// which assumes 32-bit addresses.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SendMessageW(HWND__* p0, uint p1, uint p2, int p3);

	/// <summary>
	/// Bounded wide-string copy used by ImpCloneString. The second argument is the destination
	/// capacity in characters and the last is the number of characters to copy.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int wcsncpy_s(char* p0, uint p1, char* p2, uint p3);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern HINSTANCE__* LoadLibraryW(char* p0);

	/// <summary>
	/// ThisCall imports pass the native object as the first argument, the way a C++ member function
	/// receives its this pointer. Most of the ATL and std string helpers below use this convention.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern ATL.w* ConstructCString(ATL.w* p0, char* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern char* GetCStringBuffer(ATL.v* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __CxxQueryExceptionSize();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __CxxDetectRethrow(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroySimpleString(ATL.v* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroyCString(ATL.w* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern ATL.w* ConstructEmptyCString(ATL.w* p0);

	/// <summary>
	/// AllocateMemory supplies the cloned task dialog strings and button arrays. ImpFreeButtons
	/// returns button arrays and their texts through FreeMemory.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void FreeMemory(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* AllocateMemory(uint p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern char* WStringCStr(std.af* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.af* ConstructWString(std.af* p0, char* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.af* ConstructWString(std.af* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroyWString(std.af* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroyException(std.exception* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.exception* ConstructException(std.exception* p0, std.exception* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.af* ConstructWString(std.af* p0, std.af* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.af* AssignWString(std.af* p0, std.af* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.ak* WStringBegin(std.af* p0, std.ak* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.ak* WStringEnd(std.af* p0, std.ak* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern bool IsWStringEmpty(std.af* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint FindInWString(std.af* p0, [MarshalAs(UnmanagedType.U2)] char p1, uint p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _invalid_parameter_noinfo();

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern char* WStringAt(std.af* p0, uint p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.af* AppendToWString(std.af* p0, [MarshalAs(UnmanagedType.U2)] char p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int CompareStringW(uint p0, uint p1, char* p2, int p3, char* p4, int p5);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int GetClassNameW(HWND__* p0, char* p1, int p2);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern HWND__* GetParent(HWND__* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern uint GetWindowContextHelpId(HWND__* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern char* WStringData(std.af* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.af* AssignWString(std.af* p0, char* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.bd* ConstructString(std.bd* p0, sbyte* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.exception* ConstructException(std.exception* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern std.bd* ConstructString(std.bd* p0, std.bd* p1);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DestroyString(std.bd* p0);

	[DllImport("", CallingConvention = CallingConvention.ThisCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern sbyte* StringCStr(std.bd* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int GetCursorPos(tagPOINT* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int LoadStringW(HINSTANCE__* p0, uint p1, char* p2, int p3);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* LoadResource(HINSTANCE__* p0, HRSRC__* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern HRSRC__* FindResourceW(HINSTANCE__* p0, char* p1, char* p2);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern bool WStringEquals(std.af* p0, std.af* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int PtInRect(tagRECT* p0, tagPOINT p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int GetWindowRect(HWND__* p0, tagRECT* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int IsWindowEnabled(HWND__* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int IsWindow(HWND__* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern HWND__* WindowFromPoint(tagPOINT p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern HWND__* ChildWindowFromPointEx(HWND__* p0, tagPOINT p1, uint p2);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int ScreenToClient(HWND__* p0, tagPOINT* p1);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void* _getFiberPtrId();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _amsg_exit(int p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
	public unsafe static extern void __security_init_cookie();

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void Sleep(uint p0);

	/// <summary>
	/// Module-load failure helpers. Initialize passes the stored stage message and the caught
	/// exception to the two-argument form, and Cleanup uses the nested form when its own undo
	/// throws.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ReportModuleLoadFailure();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	/// <summary>
	/// Receives the handler that InitializeUninitializer registers, which is DomainUnload.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void _cexit();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	/// <summary>
	/// Pointer encoding helpers. The exit-list pointers are kept only in encoded form.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* _encode_pointer(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* _decode_pointer(void* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* _encoded_null();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, PreserveSig = true, SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void terminate();

	/// <summary>
	/// Returns the destination unchanged. Nothing from t is copied into e.
	/// </summary>
	internal unsafe static IAdApplicationFrameService* AssignApplicationFrameService(IAdApplicationFrameService* e, IAdApplicationFrameService* t)
	{
		return e;
	}

	/// <summary>
	/// Creates the single frame host on the first call and caches it in bo. Later calls keep the
	/// existing host and ignore hParent.
	/// </summary>
	internal unsafe static void CreateApplicationFrameHost(HWND__* hParent)
	{
		if (bo == null)
		{
			// The 4-byte host holds only a pointer to its implementation block, which
			// ConstructApplicationFrameHost fills in.
			AdApplicationFrameHost* host = (AdApplicationFrameHost*)@new(4u);
			AdApplicationFrameHost* result = null;
			// constructed becomes true only after construction returns. The finally block
			// therefore frees the raw allocation only when construction threw; the exception still
			// propagates and bo stays null.
			bool constructed = false;
			try
			{
				// If @new returned null, result stays null and bo is left null, so the next call
				// tries again.
				if (host != null)
				{
					result = ConstructApplicationFrameHost(host, hParent);
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(host);
				}
			}
			bo = result;
		}
	}

	/// <summary>
	/// Returns null until CreateApplicationFrameHost succeeds, and again after
	/// DestroyApplicationFrameHost.
	/// </summary>
	internal unsafe static AdApplicationFrameHost* GetApplicationFrameHost()
	{
		return bo;
	}

	/// <summary>
	/// Allocates the 32-byte implementation block and lets kr initialize it from hParent. The Imp
	/// methods read this layout: offset 0 holds a GCHandle to the ToolBarTrayControl, 4 a GCHandle
	/// to the HwndSource, 8 a GCHandle to the QuickAccessToolBarSource, 16 a GCHandle to the
	/// InfoCenterEventHandler, 24 the IAdApplicationFrameService pointer, and 28 the
	/// offset-controls flag.
	/// </summary>
	internal unsafe static AdApplicationFrameHost* ConstructApplicationFrameHost(AdApplicationFrameHost* e, HWND__* hParent)
	{
		AdApplicationFrameHostImp* imp = (AdApplicationFrameHostImp*)@new(32u);
		AdApplicationFrameHostImp* result = null;
		bool constructed = false;
		try
		{
			if (imp != null)
			{
				result = kr(imp, hParent);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(imp);
			}
		}
		*(AdApplicationFrameHostImp**)e = result;
		return e;
	}

	/// <summary>
	/// Tears the block down through kt, frees it, and clears both the wrapper's pointer and the
	/// cached bo. The wrapper's own 4-byte allocation is not released here.
	/// </summary>
	internal unsafe static void DestroyApplicationFrameHost(AdApplicationFrameHost* e)
	{
		AdApplicationFrameHostImp* imp = *(AdApplicationFrameHostImp**)e;
		if (imp != null)
		{
			kt(imp);
			delete(imp);
		}
		*(AdApplicationFrameHostImp**)e = null;
		bo = null;
	}

	/// <summary>
	/// The methods from here to SetApplicationActive pass the wrapper's implementation pointer to
	/// the matching Imp method. They expect a wrapper built by ConstructApplicationFrameHost and
	/// not yet destroyed.
	/// </summary>
	internal unsafe static void ShowQuickAccessToolBar(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bShow)
	{
		ImpShow(*(AdApplicationFrameHostImp**)e, bShow);
	}

	internal unsafe static HWND__* GetQuickAccessToolBarWindow(AdApplicationFrameHost* e)
	{
		return ImpGetWindow(*(AdApplicationFrameHostImp**)e);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IncludeShowMenuBarCommand(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bInclude)
	{
		return ImpIncludeShowMenuBarCommand(*(AdApplicationFrameHostImp**)e, bInclude);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetQuickAccessToolBarSize(AdApplicationFrameHost* e, double* dWidth, double* dHeight)
	{
		return lf(*(AdApplicationFrameHostImp**)e, dWidth, dHeight);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetQuickAccessToolBarMaxWidth(AdApplicationFrameHost* e, int nWidth)
	{
		return ImpSetMaxWidth(*(AdApplicationFrameHostImp**)e, nWidth);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool SetQuickAccessToolBarPosition(AdApplicationFrameHost* e, tagPOINT* position, tagSIZE* size)
	{
		return ImpSetPosition(*(AdApplicationFrameHostImp**)e, position, size);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsQuickAccessToolBarVisible(AdApplicationFrameHost* e)
	{
		return ImpIsVisible(*(AdApplicationFrameHostImp**)e);
	}

	internal unsafe static void SetApplicationFrameService(AdApplicationFrameHost* e, IAdApplicationFrameService* pAppFrameService)
	{
		ImpSetApplicationFrameService(*(AdApplicationFrameHostImp**)e, pAppFrameService);
	}

	internal unsafe static IAdApplicationFrameService* GetApplicationFrameService(AdApplicationFrameHost* e)
	{
		return ImpGetApplicationFrameService(*(AdApplicationFrameHostImp**)e);
	}

	internal unsafe static void SetOffsetControls(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bOffset)
	{
		ImpSetOffsetControls(*(AdApplicationFrameHostImp**)e, bOffset);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetOffsetControls(AdApplicationFrameHost* e)
	{
		return ImpGetOffsetControls(*(AdApplicationFrameHostImp**)e);
	}

	internal unsafe static void SetMenuBarVisible(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bIsVisible)
	{
		ImpSetMenuBarVisible(*(AdApplicationFrameHostImp**)e, bIsVisible);
	}

	internal unsafe static void SetQuickAccessToolBarGradient(AdApplicationFrameHost* e, uint topColor, uint bottomColor)
	{
		ImpSetQuickAccessToolBarGradient(*(AdApplicationFrameHostImp**)e, topColor, bottomColor);
	}

	internal unsafe static void SetInfoCenterGradient(AdApplicationFrameHost* e, uint topColor, uint bottomColor)
	{
		ImpSetInfoCenterGradient(*(AdApplicationFrameHostImp**)e, topColor, bottomColor);
	}

	internal unsafe static HWND__* GetInfoCenterWindow(AdApplicationFrameHost* e)
	{
		return ImpGetInfoCenterWindow(*(AdApplicationFrameHostImp**)e);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetInfoCenterSize(AdApplicationFrameHost* e, double* dWidth, double* dHeight)
	{
		return lp(*(AdApplicationFrameHostImp**)e, dWidth, dHeight);
	}

	internal unsafe static void TrackInfoCenterSize(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bTrack)
	{
		ImpTrackInfoCenterSize(*(AdApplicationFrameHostImp**)e, bTrack);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetInfoCenterMaxWidth(AdApplicationFrameHost* e, double* width)
	{
		return ImpGetInfoCenterMaxWidth(*(AdApplicationFrameHostImp**)e, width);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool GetInfoCenterMinWidth(AdApplicationFrameHost* e, double* width)
	{
		return ImpGetInfoCenterMinWidth(*(AdApplicationFrameHostImp**)e, width);
	}

	internal unsafe static void ExpandInfoCenter(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bExpand)
	{
		lt(*(AdApplicationFrameHostImp**)e, bExpand);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsInfoCenterExpanded(AdApplicationFrameHost* e, bool* bExpanded)
	{
		return ImpIsInfoCenterExpanded(*(AdApplicationFrameHostImp**)e, bExpanded);
	}

	internal unsafe static void SetApplicationButtonVisible(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bVisible)
	{
		ImpSetApplicationButtonVisible(*(AdApplicationFrameHostImp**)e, bVisible);
	}

	internal unsafe static void SetApplicationButtonEnabled(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
		ImpSetApplicationButtonEnabled(*(AdApplicationFrameHostImp**)e, bEnabled);
	}

	internal unsafe static void SetApplicationFrameEnabled(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
		ImpSetApplicationFrameEnabled(*(AdApplicationFrameHostImp**)e, bEnabled);
	}

	internal unsafe static void SetVistaCompositionEnabled(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
		ImpSetVistaCompositionEnabled(*(AdApplicationFrameHostImp**)e, bEnabled);
	}

	internal unsafe static void SetQuickAccessToolBarVisible(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bVisible)
	{
		ImpSetQuickAccessToolBarVisible(*(AdApplicationFrameHostImp**)e, bVisible);
	}

	internal unsafe static void SetApplicationActive(AdApplicationFrameHost* e, [MarshalAs(UnmanagedType.U1)] bool bActive)
	{
		ImpSetApplicationActive(*(AdApplicationFrameHostImp**)e, bActive);
	}

	/// <summary>
	/// Recovers the HwndSource from the GCHandle stored as an int at offset 4 and returns its
	/// window handle. Reading it as an int assumes 32-bit handle values.
	/// </summary>
	internal unsafe static HWND__* ImpGetWindow(AdApplicationFrameHostImp* e)
	{
		HwndSource source = (HwndSource)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 4))).Target;
		return (HWND__*)source.Handle.ToPointer();
	}

	/// <summary>
	/// Collection-change handler that only calls ku.
	/// </summary>
	internal static void OnItemsChangedRefresh(object sender, NotifyCollectionChangedEventArgs e)
	{
		ku();
	}

	/// <summary>
	/// Keeps OnItemPropertyChanged attached to exactly the items in the collection: removed
	/// RibbonItems are unsubscribed, added ones are subscribed, and entries that are not
	/// RibbonItems are skipped. A Reset notification carries no OldItems, so items cleared that way
	/// keep their subscription.
	/// </summary>
	internal static void OnItemsChangedTrackVisibility(object sender, NotifyCollectionChangedEventArgs e)
	{
		if (e != null)
		{
			if (e.OldItems != null)
			{
				for (int i = 0; i < e.OldItems.Count; i++)
				{
					RibbonItem oldItem = e.OldItems[i] as RibbonItem;
					if (oldItem != null)
					{
						oldItem.PropertyChanged -= new PropertyChangedEventHandler(OnItemPropertyChanged);
					}
				}
			}
			if (e.NewItems != null)
			{
				for (int i = 0; i < e.NewItems.Count; i++)
				{
					RibbonItem newItem = e.NewItems[i] as RibbonItem;
					if (newItem != null)
					{
						newItem.PropertyChanged += new PropertyChangedEventHandler(OnItemPropertyChanged);
					}
				}
			}
		}
	}

	/// <summary>
	/// Only a change to IsVisible calls ku. Changes to other properties are ignored.
	/// </summary>
	internal static void OnItemPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		if (args != null && args.PropertyName == "IsVisible")
		{
			ku();
		}
	}

	/// <summary>
	/// Does nothing until a frame host exists. When the Ribbon changes and a ribbon is present, the
	/// stored offset flag is copied onto it. When the toolbar location changes, the toolbar window
	/// is shown only if it sits in DefaultSpace and its source is visible, and then ku runs.
	/// </summary>
	internal unsafe static void OnComponentManagerPropertyChanged(object sender, PropertyChangedEventArgs args)
	{
		AdApplicationFrameHost* host = GetApplicationFrameHost();
		if (host == null)
		{
			return;
		}
		if (args.PropertyName == "Ribbon" && Autodesk.Windows.ComponentManager.Ribbon != null)
		{
			Autodesk.Windows.ComponentManager.Ribbon.OffsetTabs = GetOffsetControls(host);
		}
		else if (args.PropertyName == "QuickAccessToolBarLocation")
		{
			QuickAccessToolBarSource quickAccessToolBar = Autodesk.Windows.ComponentManager.QuickAccessToolBar;
			if (quickAccessToolBar != null)
			{
				bool show = Autodesk.Windows.ComponentManager.QuickAccessToolBarLocation == QuickAccessToolBarLocation.DefaultSpace && ((ToolBarSource)quickAccessToolBar).IsVisible;
				ShowQuickAccessToolBar(host, show);
				ku();
			}
		}
	}

	/// <summary>
	/// When showing, the tray control becomes the HwndSource's RootVisual only if no root is set
	/// yet, so an earlier root is kept. Both the tray's WPF Visibility and the native window state
	/// are then switched. Hiding uses Hidden rather than Collapsed, and ShowWindow gets 5 to show
	/// or 0 to hide.
	/// </summary>
	internal unsafe static void ImpShow(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bShow)
	{
		if (bShow)
		{
			// The HwndSource handle at offset 4 may have no target; in that case no root is
			// attached.
			HwndSource source = (HwndSource)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 4))).Target;
			if (source != null && source.RootVisual == null)
			{
				source.RootVisual = (ToolBarTrayControl)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
			}
		}
		// The tray handle at offset 0 may have no target; in that case only the window is shown or
		// hidden.
		object tray = GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (tray != null)
		{
			((UIElement)tray).Visibility = bShow ? Visibility.Visible : Visibility.Hidden;
		}
		HwndSource hwndSource = (HwndSource)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 4))).Target;
		HWND__* hwnd = (HWND__*)hwndSource.Handle.ToPointer();
		if (hwnd != null)
		{
			ShowWindow(hwnd, bShow ? 5 : 0);
		}
	}

	/// <summary>
	/// Returns false and changes nothing when the toolbar source handle at offset 8 has no target.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpIncludeShowMenuBarCommand(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bInclude)
	{
		object source = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		if (source != null)
		{
			((QuickAccessToolBarSource)source).IsShowMenuBarCommandVisible = bInclude;
			return true;
		}
		return false;
	}

	/// <summary>
	/// A negative width or a missing tray returns false with no change. A width below the source's
	/// MinimumWidth hides the toolbar and also returns false; for example, nWidth 50 with
	/// MinimumWidth 80 hides it. Otherwise the tray's MaxWidth is set and the method returns true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetMaxWidth(AdApplicationFrameHostImp* e, int nWidth)
	{
		if (GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target != null && nWidth >= 0)
		{
			QuickAccessToolBarSource source = (QuickAccessToolBarSource)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			double maxWidth = nWidth;
			if (maxWidth < ((ToolBarSource)source).MinimumWidth)
			{
				ImpShow(e, false);
				return false;
			}
			HWND__* hwnd = ImpGetWindow(e);
			// This brings back a window that an earlier call hid for being too narrow. It never
			// shows a toolbar that is switched off or placed somewhere other than DefaultSpace.
			if (hwnd != null && IsWindowVisible(hwnd) == 0 && Autodesk.Windows.ComponentManager.QuickAccessToolBarLocation == QuickAccessToolBarLocation.DefaultSpace && ((ToolBarSource)Autodesk.Windows.ComponentManager.QuickAccessToolBar).IsVisible)
			{
				ImpShow(e, true);
			}
			((FrameworkElement)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target).MaxWidth = maxWidth;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Moves and sizes the host window to the given position (x at offset 0, y at 4) and size (cx
	/// at 0, cy at 4), with no insert-after window and flags 0. The same x and y then go to the
	/// tray's UpdateDiagonalBrush. Returns false only when the window handle is null.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpSetPosition(AdApplicationFrameHostImp* e, tagPOINT* position, tagSIZE* size)
	{
		HwndSource source = (HwndSource)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 4))).Target;
		HWND__* hwnd = (HWND__*)source.Handle.ToPointer();
		if (hwnd != null)
		{
			SetWindowPos(hwnd, null, *(int*)position, *(int*)((byte*)position + 4), *(int*)size, *(int*)((byte*)size + 4), 0u);
			object tray = GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
			if (tray != null)
			{
				((ToolBarTrayControl)tray).UpdateDiagonalBrush(*(int*)position, *(int*)((byte*)position + 4));
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Visible means the source reports IsVisible and the location is DefaultSpace. Returns false
	/// when the source handle has no target.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpIsVisible(AdApplicationFrameHostImp* e)
	{
		bool result = false;
		object source = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		if (source != null)
		{
			result = ((ToolBarSource)source).IsVisible && Autodesk.Windows.ComponentManager.QuickAccessToolBarLocation == QuickAccessToolBarLocation.DefaultSpace;
		}
		return result;
	}

	/// <summary>
	/// Stores the raw service pointer at offset 24 without taking any reference.
	/// ImpTrackInfoCenterSize reads it when it first creates its handler.
	/// </summary>
	internal unsafe static void ImpSetApplicationFrameService(AdApplicationFrameHostImp* e, IAdApplicationFrameService* pAppFrameService)
	{
		*(IAdApplicationFrameService**)((byte*)e + 24) = pAppFrameService;
	}

	internal unsafe static IAdApplicationFrameService* ImpGetApplicationFrameService(AdApplicationFrameHostImp* e)
	{
		return *(IAdApplicationFrameService**)((byte*)e + 24);
	}

	/// <summary>
	/// The flag is stored even when no ribbon exists, so OnComponentManagerPropertyChanged can
	/// apply it to a ribbon assigned later.
	/// </summary>
	internal unsafe static void ImpSetOffsetControls(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bOffset)
	{
		*(bool*)((byte*)e + 28) = bOffset;
		if (Autodesk.Windows.ComponentManager.Ribbon != null)
		{
			Autodesk.Windows.ComponentManager.Ribbon.OffsetTabs = bOffset;
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpGetOffsetControls(AdApplicationFrameHostImp* e)
	{
		return *((byte*)e + 28) != 0;
	}

	/// <summary>
	/// Does nothing when the source handle at offset 8 has no target.
	/// </summary>
	internal unsafe static void ImpSetMenuBarVisible(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bIsVisible)
	{
		object source = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		if (source != null)
		{
			((QuickAccessToolBarSource)source).IsMenuBarVisible = bIsVisible;
		}
	}

	/// <summary>
	/// Unpacks each color with red in the low byte, green in the next byte and blue in the third,
	/// forcing full alpha; the top byte is ignored. For example, 0x00336699 gives R 0x99, G 0x66, B
	/// 0x33. The block pointer e is not used.
	/// </summary>
	internal unsafe static void ImpSetQuickAccessToolBarGradient(AdApplicationFrameHostImp* e, uint topColor, uint bottomColor)
	{
		System.Windows.Media.Color top = System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)topColor, (byte)((ushort)topColor >> 8), (byte)(topColor >> 16));
		System.Windows.Media.Color bottom = System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)bottomColor, (byte)((ushort)bottomColor >> 8), (byte)(bottomColor >> 16));
		Autodesk.Windows.ComponentManager.SetQuickAccessToolBarGradientBrush(top, bottom);
	}

	/// <summary>
	/// Uses the same color unpacking as ImpSetQuickAccessToolBarGradient and applies it to the info
	/// center brush.
	/// </summary>
	internal unsafe static void ImpSetInfoCenterGradient(AdApplicationFrameHostImp* e, uint topColor, uint bottomColor)
	{
		System.Windows.Media.Color top = System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)topColor, (byte)((ushort)topColor >> 8), (byte)(topColor >> 16));
		System.Windows.Media.Color bottom = System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)bottomColor, (byte)((ushort)bottomColor >> 8), (byte)(bottomColor >> 16));
		Autodesk.Windows.ComponentManager.SetInfoCenterGradientBrush(top, bottom);
	}

	/// <summary>
	/// Returns null while the component manager has no info center host.
	/// </summary>
	internal unsafe static HWND__* ImpGetInfoCenterWindow(AdApplicationFrameHostImp* e)
	{
		if (Autodesk.Windows.ComponentManager.InfoCenterToolBarHost == null)
		{
			return null;
		}
		return (HWND__*)Autodesk.Windows.ComponentManager.InfoCenterToolBarHost.Handle.ToPointer();
	}

	/// <summary>
	/// Creates the InfoCenterEventHandler on first use from the service pointer currently at offset
	/// 24, so the service should be set before tracking starts; later changes to that pointer do
	/// not reach an existing handler. The handle at offset 16 is then read again to get the handler
	/// and to attach or detach its size-changed event.
	/// </summary>
	internal unsafe static void ImpTrackInfoCenterSize(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bTrack)
	{
		GCHandle handlerHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 16)));
		if (handlerHandle.Target == null)
		{
			// GCHandle is a struct, but setting Target through this copy changes the shared
			// handle, so the next read sees the new handler.
			handlerHandle.Target = new InfoCenterEventHandler(*(IAdApplicationFrameService**)((byte*)e + 24));
		}
		InfoCenterEventHandler handler = (InfoCenterEventHandler)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 16))).Target;
		if (bTrack)
		{
			handler.AddSizeChangedEvent();
		}
		else
		{
			handler.RemoveSizeChangedEvent();
		}
	}

	/// <summary>
	/// Writes 0 first, so the output is defined even when no info center toolbar exists and false
	/// is returned.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpGetInfoCenterMaxWidth(AdApplicationFrameHostImp* e, double* width)
	{
		*width = 0.0;
		ToolBarControl infoCenterToolBar = Autodesk.Windows.ComponentManager.InfoCenterToolBar;
		if (infoCenterToolBar != null)
		{
			*width = infoCenterToolBar.MaxWidth;
			return true;
		}
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpGetInfoCenterMinWidth(AdApplicationFrameHostImp* e, double* width)
	{
		*width = 0.0;
		ToolBarControl infoCenterToolBar = Autodesk.Windows.ComponentManager.InfoCenterToolBar;
		if (infoCenterToolBar != null)
		{
			*width = infoCenterToolBar.MinWidth;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Reports the IsEnabled state of the last item in the info center toolbar source as the
	/// expanded flag. Returns false and leaves bExpanded untouched when there is no toolbar or no
	/// source.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpIsInfoCenterExpanded(AdApplicationFrameHostImp* e, bool* bExpanded)
	{
		ToolBarControl infoCenterToolBar = Autodesk.Windows.ComponentManager.InfoCenterToolBar;
		ToolBarSource toolBarSource = (infoCenterToolBar != null) ? infoCenterToolBar.Source : null;
		if (toolBarSource == null)
		{
			return false;
		}
		Collection<RibbonItem> items = (Collection<RibbonItem>)toolBarSource.Items;
		RibbonItem ribbonItem = items[items.Count - 1];
		*bExpanded = ribbonItem.IsEnabled;
		return true;
	}

	/// <summary>
	/// These setters ignore the block pointer and write directly to static ComponentManager
	/// properties.
	/// </summary>
	internal unsafe static void ImpSetApplicationButtonVisible(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bVisible)
	{
		Autodesk.Windows.ComponentManager.IsApplicationButtonVisible = bVisible;
	}

	internal unsafe static void ImpSetApplicationButtonEnabled(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
		Autodesk.Windows.ComponentManager.IsApplicationButtonEnabled = bEnabled;
	}

	internal unsafe static void ImpSetApplicationFrameEnabled(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
		Autodesk.Windows.ComponentManager.IsApplicationFrameEnabled = bEnabled;
	}

	internal unsafe static void ImpSetVistaCompositionEnabled(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bEnabled)
	{
		Autodesk.Windows.ComponentManager.IsVistaCompositionEnabled = bEnabled;
	}

	/// <summary>
	/// This setter expects the source handle at offset 8 to have a target.
	/// </summary>
	internal unsafe static void ImpSetQuickAccessToolBarVisible(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bVisible)
	{
		((ToolBarSource)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target).IsVisible = bVisible;
	}

	internal unsafe static void ImpSetApplicationActive(AdApplicationFrameHostImp* e, [MarshalAs(UnmanagedType.U1)] bool bActive)
	{
		Autodesk.Windows.ComponentManager.IsApplicationActive = bActive;
	}

	/// <summary>
	/// Frees the GCHandle whose value is stored in the first word and zeroes that word. The same
	/// pattern repeats for each handle wrapper type below.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(n* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(o* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(p* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(q* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(r* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	/// <summary>
	/// Builds the single application menu on first use and caches it in bs. A failed construction
	/// frees the raw block and leaves bs null, and a null allocation also leaves bs null so a later
	/// call can retry.
	/// </summary>
	internal unsafe static AdApplicationMenu* GetApplicationMenu()
	{
		if (bs == null)
		{
			// The 4-byte menu wrapper holds only the implementation pointer.
			AdApplicationMenu* menu = (AdApplicationMenu*)@new(4u);
			AdApplicationMenu* result = null;
			bool constructed = false;
			try
			{
				if (menu != null)
				{
					result = ConstructApplicationMenu(menu);
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(menu);
				}
			}
			bs = result;
		}
		return bs;
	}

	/// <summary>
	/// Unsubscribes and frees the implementation, zeroes and frees the 4-byte wrapper, then clears
	/// bs so GetApplicationMenu can build a new menu.
	/// </summary>
	internal unsafe static void DestroyApplicationMenu()
	{
		AdApplicationMenu* menu = bs;
		if (bs != null)
		{
			AdApplicationMenuImp* imp = *(AdApplicationMenuImp**)bs;
			if (imp != null)
			{
				DestructApplicationMenuImp(imp);
				delete(imp);
			}
			*(int*)menu = 0;
			delete(menu);
		}
		bs = null;
	}

	/// <summary>
	/// Allocates an 8-byte implementation block and fills it through ConstructApplicationMenuImp.
	/// </summary>
	internal unsafe static AdApplicationMenu* ConstructApplicationMenu(AdApplicationMenu* e)
	{
		AdApplicationMenuImp* imp = (AdApplicationMenuImp*)@new(8u);
		AdApplicationMenuImp* result = null;
		bool constructed = false;
		try
		{
			if (imp != null)
			{
				result = ConstructApplicationMenuImp(imp);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(imp);
			}
		}
		*(AdApplicationMenuImp**)e = result;
		return e;
	}

	/// <summary>
	/// Performs the same teardown as DestroyApplicationMenu for a caller-owned wrapper. The wrapper
	/// memory stays allocated and bs is not touched.
	/// </summary>
	internal unsafe static void DestructApplicationMenu(AdApplicationMenu* e)
	{
		AdApplicationMenuImp* imp = *(AdApplicationMenuImp**)e;
		if (imp != null)
		{
			DestructApplicationMenuImp(imp);
			delete(imp);
		}
		*(int*)e = 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsApplicationMenuOpen(AdApplicationMenu* e)
	{
		return ImpIsApplicationMenuOpen(*(AdApplicationMenuImp**)e);
	}

	internal unsafe static void ShowApplicationMenu(AdApplicationMenu* e, [MarshalAs(UnmanagedType.U1)] bool bShow)
	{
		ImpShowApplicationMenu(*(AdApplicationMenuImp**)e, bShow);
	}

	internal unsafe static void GetApplicationMenuPosSize(AdApplicationMenu* e, tagPOINT* pos, tagSIZE* size)
	{
		nc(*(AdApplicationMenuImp**)e, pos, size);
	}

	/// <summary>
	/// Subscribes the menu events on the shared component manager. DestructApplicationMenuImp
	/// unsubscribes them, so constructing this again does not add handlers twice.
	/// </summary>
	internal unsafe static AdApplicationMenuImp* ConstructApplicationMenuImp(AdApplicationMenuImp* e)
	{
		*(int*)e = 0;
		Autodesk.Windows.ComponentManager.ApplicationMenu.Opening += new EventHandler<EventArgs>(mv);
		Autodesk.Windows.ComponentManager.ApplicationMenu.Closing += new EventHandler<EventArgs>(mw);
		Autodesk.Windows.ComponentManager.KeyTipsOpening += new EventHandler(OnKeyTipsOpening);
		return e;
	}

	/// <summary>
	/// Removes the handlers by creating new delegates for the same static methods; delegate
	/// equality lets -= find the ones added in ConstructApplicationMenuImp.
	/// </summary>
	internal unsafe static void DestructApplicationMenuImp(AdApplicationMenuImp* e)
	{
		Autodesk.Windows.ComponentManager.ApplicationMenu.Opening -= new EventHandler<EventArgs>(mv);
		Autodesk.Windows.ComponentManager.ApplicationMenu.Closing -= new EventHandler<EventArgs>(mw);
		Autodesk.Windows.ComponentManager.KeyTipsOpening -= new EventHandler(OnKeyTipsOpening);
	}

	/// <summary>
	/// Removing mx before adding it keeps at most one mx handler on the popup however often key
	/// tips open. The handler then unsubscribes itself, so it runs at most once until
	/// ConstructApplicationMenuImp adds it again.
	/// </summary>
	internal static void OnKeyTipsOpening(object sender, EventArgs args)
	{
		Autodesk.Windows.ComponentManager.Settings.ApplicationButtonKeyTipPopup.Opened -= new EventHandler(mx);
		Autodesk.Windows.ComponentManager.Settings.ApplicationButtonKeyTipPopup.Opened += new EventHandler(mx);
		Autodesk.Windows.ComponentManager.KeyTipsOpening -= new EventHandler(OnKeyTipsOpening);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ImpIsApplicationMenuOpen(AdApplicationMenuImp* e)
	{
		return Autodesk.Windows.ComponentManager.ApplicationMenu.IsOpen;
	}

	internal unsafe static void ImpShowApplicationMenu(AdApplicationMenuImp* e, [MarshalAs(UnmanagedType.U1)] bool bShow)
	{
		Autodesk.Windows.ComponentManager.ApplicationMenu.IsOpen = bShow;
	}

	internal unsafe static HICON__* GetIcon(System.Drawing.Icon icon)
	{
		return (HICON__*)icon.Handle.ToPointer();
	}

	/// <summary>
	/// Returns 1 for a null pointer or for a string whose first character is the terminator, and 0
	/// otherwise. The result is a flag, not a length.
	/// </summary>
	internal unsafe static int IsNullOrEmpty(char* pszStr)
	{
		return (pszStr != null && *pszStr != '\0') ? 0 : 1;
	}

	/// <summary>
	/// Uses the same 1-for-empty convention for a managed string.
	/// </summary>
	internal static int IsNullOrEmpty(string str)
	{
		return (str != null && str != string.Empty) ? 0 : 1;
	}

	/// <summary>
	/// Frees the GCHandle kept at offset 4 of the StringToWchar block and zeroes that slot. The
	/// word at offset 0 is left alone.
	/// </summary>
	internal unsafe static void ReleaseStringToWchar(StringToWchar* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 4))).Free();
		*(int*)((byte*)e + 4) = 0;
	}

	internal unsafe static string WcharToString(char* value)
	{
		return new string(value);
	}

	internal unsafe static CAdTaskDialogVerificationHandler* AdGetTaskDialogVerificationHandler()
	{
		return nm();
	}

	/// <summary>
	/// Builds the single settings dictionary in bz on first use, then points its GCHandle at the
	/// task dialog's shared HideableDialogSettingsDictionary, so DictImp calls on it work on that
	/// managed collection. ConstructHideableDialogSettingsDictionary allocated the handle with a
	/// null target.
	/// </summary>
	internal unsafe static CAdHideableDialogSettingsDictionary* GetHideableDialogSettingsDictionary()
	{
		if (bz == null)
		{
			// As with the menu, the 4-byte wrapper holds only the implementation pointer.
			CAdHideableDialogSettingsDictionary* dictionary = (CAdHideableDialogSettingsDictionary*)@new(4u);
			CAdHideableDialogSettingsDictionary* result = null;
			bool constructed = false;
			try
			{
				if (dictionary != null)
				{
					result = ConstructHideableDialogSettingsDictionary(dictionary);
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete(dictionary);
				}
			}
			bz = result;
			CAdImpHideableDialogSettingsDictionary* imp = *(CAdImpHideableDialogSettingsDictionary**)result;
			// The first word of the implementation block is the raw GCHandle value.
			GCHandle settingsHandle = GCHandle.FromIntPtr(new IntPtr(*(int*)imp));
			settingsHandle.Target = Autodesk.Windows.TaskDialog.HideableDialogSettingsDictionary;
		}
		return bz;
	}

	/// <summary>
	/// Copies the title into a managed string and always returns 1.
	/// </summary>
	internal unsafe static int SetDefaultWindowTitle(char* pszTitle)
	{
		Autodesk.Windows.TaskDialog.DefaultWindowTitle = new string(pszTitle);
		return 1;
	}

	/// <summary>
	/// Wraps the handle with Icon.FromHandle and always returns 1.
	/// </summary>
	internal unsafe static int SetDefaultWindowIcon(HICON__* hIcon)
	{
		Autodesk.Windows.TaskDialog.DefaultWindowIcon = System.Drawing.Icon.FromHandle(new IntPtr(hIcon));
		return 1;
	}

	/// <summary>
	/// CAdImpTaskDialog is a 148-byte block read at fixed offsets. The current button index lives
	/// at offset 144.
	/// </summary>
	internal unsafe static int ImpGetCurrentButtonIndex(CAdImpTaskDialog* e)
	{
		return *(int*)((byte*)e + 144);
	}

	internal unsafe static void ImpSetCurrentButtonIndex(CAdImpTaskDialog* e, int index)
	{
		*(int*)((byte*)e + 144) = index;
	}

	/// <summary>
	/// Walks nButtons entries of 8 bytes, freeing the text pointer at offset 4 of each one when it
	/// is non-null, then frees the array itself. A null array returns 0 and frees nothing;
	/// otherwise the result is 1. For 3 buttons the text slots are read at offsets 4, 12 and 20.
	/// </summary>
	internal unsafe static int ImpFreeButtons(CAdImpTaskDialog* e, _TASKDIALOG_BUTTON* pButtons, uint nButtons)
	{
		if (pButtons == null)
		{
			return 0;
		}
		byte* textSlot = (byte*)pButtons + 4;
		for (uint remaining = nButtons; remaining > 0u; remaining--)
		{
			void* buttonText = *(void**)textSlot;
			if (buttonText != null)
			{
				FreeMemory(buttonText);
			}
			textSlot += 8;
		}
		FreeMemory(pButtons);
		return 1;
	}

	/// <summary>
	/// Stores the flags at offset 16 exactly as given.
	/// </summary>
	internal unsafe static int ImpSetFlags(CAdImpTaskDialog* e, int val)
	{
		*(int*)((byte*)e + 16) = val;
		return 1;
	}

	/// <summary>
	/// The five text accessors read ATL CString buffers at offsets 104, 108, 112, 120 and 124.
	/// Offset 116, between them, holds the main icon handle.
	/// </summary>
	internal unsafe static char* ImpGetText1(CAdImpTaskDialog* e)
	{
		return GetCStringBuffer((ATL.v*)((byte*)e + 104));
	}

	internal unsafe static char* ImpGetText2(CAdImpTaskDialog* e)
	{
		return GetCStringBuffer((ATL.v*)((byte*)e + 108));
	}

	internal unsafe static char* ImpGetText3(CAdImpTaskDialog* e)
	{
		return GetCStringBuffer((ATL.v*)((byte*)e + 112));
	}

	internal unsafe static char* ImpGetText4(CAdImpTaskDialog* e)
	{
		return GetCStringBuffer((ATL.v*)((byte*)e + 120));
	}

	internal unsafe static char* ImpGetText5(CAdImpTaskDialog* e)
	{
		return GetCStringBuffer((ATL.v*)((byte*)e + 124));
	}

	/// <summary>
	/// The verification data is another CString, at offset 128.
	/// </summary>
	internal unsafe static char* ImpGetVerificationData(CAdImpTaskDialog* e)
	{
		return GetCStringBuffer((ATL.v*)((byte*)e + 128));
	}

	internal unsafe static int ImpGetVerificationChecked(CAdImpTaskDialog* e)
	{
		return *(int*)((byte*)e + 132);
	}

	internal unsafe static int ImpSetVerificationChecked(CAdImpTaskDialog* e, int bEnable)
	{
		*(int*)((byte*)e + 132) = bEnable;
		return 1;
	}

	/// <summary>
	/// Returns the cloned title pointer at offset 24, which is null when no title, or an empty one,
	/// was set.
	/// </summary>
	internal unsafe static char* ImpGetWindowTitle(CAdImpTaskDialog* e)
	{
		return *(char**)((byte*)e + 24);
	}

	/// <summary>
	/// ImpCloneString keeps a private copy, so the caller's buffer may be released after this
	/// returns.
	/// </summary>
	internal unsafe static int ImpSetWindowTitle(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 24));
		return 1;
	}

	internal unsafe static HICON__* ImpGetMainIcon(CAdImpTaskDialog* e)
	{
		return *(HICON__**)((byte*)e + 116);
	}

	internal unsafe static int ImpSetMainIcon(CAdImpTaskDialog* e, HICON__* hIcon)
	{
		*(HICON__**)((byte*)e + 116) = hIcon;
		return 1;
	}

	/// <summary>
	/// Each text setter below clones into its own slot: main instruction 32, content 36, expanded
	/// information 68, footer 84, verification text 64, expanded control text 72 and collapsed
	/// control text 76.
	/// </summary>
	internal unsafe static int ImpSetMainInstruction(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 32));
		return 1;
	}

	internal unsafe static int ImpSetContent(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 36));
		return 1;
	}

	internal unsafe static int ImpSetExpandedInformation(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 68));
		return 1;
	}

	internal unsafe static int ImpSetFooter(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 84));
		return 1;
	}

	internal unsafe static int ImpSetVerificationText(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 64));
		return 1;
	}

	internal unsafe static int ImpSetExpandedControlText(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 72));
		return 1;
	}

	internal unsafe static int ImpSetCollapsedControlText(CAdImpTaskDialog* e, char* pszVal)
	{
		ImpCloneString(e, pszVal, (char**)((byte*)e + 76));
		return 1;
	}

	internal unsafe static int ImpSetCommonButtons(CAdImpTaskDialog* e, int val)
	{
		*(int*)((byte*)e + 20) = val;
		return 1;
	}

	/// <summary>
	/// Frees the current buttons using the count stored at offset 40, clears the pointer at 44 so
	/// ImpCloneButtons has nothing to free, clones the new array, and only then records nButtons.
	/// Recording the count before the free would make the free walk the wrong number of entries.
	/// </summary>
	internal unsafe static int ImpSetButtons(CAdImpTaskDialog* e, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		ImpFreeButtons(e, *(_TASKDIALOG_BUTTON**)((byte*)e + 44), (uint)(*(int*)((byte*)e + 40)));
		*(_TASKDIALOG_BUTTON**)((byte*)e + 44) = null;
		ImpCloneButtons(e, pButtons, (_TASKDIALOG_BUTTON**)((byte*)e + 44), nButtons);
		*(int*)((byte*)e + 40) = nButtons;
		return 1;
	}

	/// <summary>
	/// Follows the same sequence as ImpSetButtons for the radio buttons, with the count at 52 and
	/// the array at 56.
	/// </summary>
	internal unsafe static int ImpSetRadioButtons(CAdImpTaskDialog* e, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		ImpFreeButtons(e, *(_TASKDIALOG_BUTTON**)((byte*)e + 56), (uint)(*(int*)((byte*)e + 52)));
		*(_TASKDIALOG_BUTTON**)((byte*)e + 56) = null;
		ImpCloneButtons(e, pButtons, (_TASKDIALOG_BUTTON**)((byte*)e + 56), nButtons);
		*(int*)((byte*)e + 52) = nButtons;
		return 1;
	}

	/// <summary>
	/// Stores the pointer itself rather than a copy, so the name or resource value must stay valid
	/// for as long as the dialog may use it.
	/// </summary>
	internal unsafe static int ImpSetMainIconResource(CAdImpTaskDialog* e, char* val)
	{
		*(char**)((byte*)e + 28) = val;
		return 1;
	}

	/// <summary>
	/// The module handle at offset 12 is shared by the main and footer icon setters. It is replaced
	/// only when a non-null handle is given, so a call without one keeps the last module set.
	/// </summary>
	internal unsafe static int ImpSetMainIconResource(CAdImpTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		*(char**)((byte*)e + 28) = val;
		if (hInstance != null)
		{
			*(HINSTANCE__**)((byte*)e + 12) = hInstance;
		}
		return 1;
	}

	internal unsafe static int ImpSetFooterIconResource(CAdImpTaskDialog* e, char* val)
	{
		*(char**)((byte*)e + 80) = val;
		return 1;
	}

	internal unsafe static int ImpSetFooterIconResource(CAdImpTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		*(char**)((byte*)e + 80) = val;
		if (hInstance != null)
		{
			*(HINSTANCE__**)((byte*)e + 12) = hInstance;
		}
		return 1;
	}

	internal unsafe static int ImpSetDefaultButton(CAdImpTaskDialog* e, int nId)
	{
		*(int*)((byte*)e + 48) = nId;
		return 1;
	}

	internal unsafe static int ImpSetDefaultRadioButton(CAdImpTaskDialog* e, int nId)
	{
		*(int*)((byte*)e + 60) = nId;
		return 1;
	}

	/// <summary>
	/// The unsigned width is stored bit for bit as an int.
	/// </summary>
	internal unsafe static int ImpSetWidth(CAdImpTaskDialog* e, uint nVal)
	{
		*(int*)((byte*)e + 96) = (int)nVal;
		return 1;
	}

	internal unsafe static int ImpSetTaskDialogId(CAdImpTaskDialog* e, uint nVal)
	{
		*(int*)((byte*)e + 140) = (int)nVal;
		return 1;
	}

	/// <summary>
	/// Callback data is an int, matching the 32-bit pointer layout used throughout this block.
	/// </summary>
	internal unsafe static int ImpSetCallbackData(CAdImpTaskDialog* e, int pCallbackData)
	{
		*(int*)((byte*)e + 92) = pCallbackData;
		return 1;
	}

	internal unsafe static int ImpShowTaskDialog(CAdImpTaskDialog* e, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult)
	{
		return pj(e, hParent, bVerificationFlagChecked, nRadioButtonResult);
	}

	/// <summary>
	/// Replaces *pszClone with a fresh copy of pszVal. Null or empty input leaves *pszClone null.
	/// For "abc" the length is 3 and four characters are needed including the terminator, so 8
	/// bytes are requested. A character count above 0x7FFFFFFF requests uint.MaxValue bytes instead
	/// of letting the doubling wrap.
	/// </summary>
	internal unsafe static int ImpCloneString(CAdImpTaskDialog* e, char* pszVal, char** pszClone)
	{
		// An earlier copy is released even when the new value is empty, so passing null clears the
		// field.
		if (*pszClone != null)
		{
			delete(*pszClone);
			*pszClone = null;
		}
		uint length = 0u;
		// The do-while starts after the first character, which this check has already shown to be
		// non-zero.
		if (pszVal != null && *pszVal != '\0')
		{
			char* end = pszVal;
			do
			{
				end++;
			}
			while (*end != '\0');
			length = (uint)(end - pszVal);
		}
		char* clone = null;
		if (length > 0u)
		{
			uint count = length + 1u;
			// Doubling converts the character count to bytes, since each char takes 2 bytes.
			uint byteCount = (count <= 2147483647u) ? (count << 1) : uint.MaxValue;
			clone = (char*)AllocateMemory(byteCount);
			// Copies exactly length characters into a buffer of length plus one; the explicit
			// terminator written below ends the clone.
			wcsncpy_s(clone, length + 1u, pszVal, length);
			clone[length] = '\0';
		}
		*pszClone = clone;
		return 1;
	}

	/// <summary>
	/// Allocates nButtons entries of 8 bytes each (id at offset 0, text pointer at 4) and
	/// deep-copies each text with ImpCloneString. A count above 0x1FFFFFFF requests uint.MaxValue
	/// bytes so the shift cannot wrap; 3 buttons request 24 bytes. Each text slot is zeroed before
	/// cloning, so ImpCloneString finds nothing to release.
	/// </summary>
	internal unsafe static int ImpCloneButtons(CAdImpTaskDialog* e, _TASKDIALOG_BUTTON* pSrcButtons, _TASKDIALOG_BUTTON** pClone, int nButtons)
	{
		// ImpSetButtons and ImpSetRadioButtons clear *pClone before calling, so on their path
		// nothing is freed here.
		if (*pClone != null)
		{
			ImpFreeButtons(e, *pClone, (uint)nButtons);
			*pClone = null;
		}
		uint byteCount = ((uint)nButtons <= 536870911u) ? (uint)(nButtons << 3) : uint.MaxValue;
		_TASKDIALOG_BUTTON* clone = (_TASKDIALOG_BUTTON*)AllocateMemory(byteCount);
		for (int i = 0; i < nButtons; i++)
		{
			int* source = (int*)((byte*)pSrcButtons + i * 8);
			int* target = (int*)((byte*)clone + i * 8);
			target[0] = source[0];
			target[1] = 0;
			// source[1] is the text pointer read as an int, which assumes 32-bit addresses.
			ImpCloneString(e, (char*)source[1], (char**)(target + 1));
		}
		*pClone = clone;
		return 1;
	}

	/// <summary>
	/// Copies each native button into a managed TaskDialogButton and leaves ButtonText unset when
	/// the text pointer is null. A null array adds nothing and still returns 1.
	/// </summary>
	internal unsafe static int ImpAddButtonsToCollection(CAdImpTaskDialog* e, _TASKDIALOG_BUTTON* pButtons, uint nButtons, TaskDialogButtonCollection buttons)
	{
		if (pButtons == null)
		{
			return 1;
		}
		byte* entry = (byte*)pButtons;
		for (uint remaining = nButtons; remaining > 0u; remaining--)
		{
			TaskDialogButton button = default(TaskDialogButton);
			button.ButtonId = *(int*)entry;
			char* text = *(char**)(entry + 4);
			if (text != null)
			{
				button.ButtonText = new string(text);
			}
			((Collection<TaskDialogButton>)buttons).Add(button);
			entry += 8;
		}
		return 1;
	}

	/// <summary>
	/// All ActiveImp methods share one rule: when the native dialog window handle at offset 4 is
	/// set, they send a window message; otherwise they call the managed ActiveTaskDialog held by
	/// the GCHandle at offset 8. Here the send result becomes 1 or 0.
	/// </summary>
	internal unsafe static int ActiveImpClickButton(CAdImpActiveTaskDialog* e, int nBtnId)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return (SendMessageW(hwnd, 1126u, (uint)nBtnId, 0) != 0) ? 1 : 0;
		}
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.ClickButton(nBtnId) ? 1 : 0;
	}

	internal unsafe static int ActiveImpSetMarqueeProgressBar(CAdImpActiveTaskDialog* e, [MarshalAs(UnmanagedType.U1)] bool bMarquee)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return (SendMessageW(hwnd, 1127u, bMarquee ? 1u : 0u, 0) != 0) ? 1 : 0;
		}
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetMarqueeProgressBar(bMarquee) ? 1 : 0;
	}

	/// <summary>
	/// The speed goes in the message's last argument, and the start flag is sent as 1 or 0.
	/// </summary>
	internal unsafe static void ActiveImpSetProgressBarMarquee(CAdImpActiveTaskDialog* e, [MarshalAs(UnmanagedType.U1)] bool startMarquee, uint speed)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1131u, startMarquee ? 1u : 0u, (int)speed);
		}
		else
		{
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.SetProgressBarMarquee(startMarquee, speed);
		}
	}

	/// <summary>
	/// The state value is passed through unchanged. The managed path casts it to ProgressBarState.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveImpSetProgressBarState(CAdImpActiveTaskDialog* e, int newState)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return SendMessageW(hwnd, 1128u, (uint)newState, 0) != 0;
		}
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetProgressBarState((ProgressBarState)newState);
	}

	/// <summary>
	/// The native path packs both bounds into one int, with max in the high 16 bits and min in the
	/// low 16; min 0 and max 100 give 0x00640000. The managed path casts both to short, so values
	/// outside the 16-bit range are truncated.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveImpSetProgressBarRange(CAdImpActiveTaskDialog* e, int minRange, int maxRange)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return SendMessageW(hwnd, 1129u, 0u, (maxRange << 16) | (minRange & 65535)) != 0;
		}
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetProgressBarRange((short)minRange, (short)maxRange);
	}

	/// <summary>
	/// The native path returns 1 or 0. The managed path returns SetProgressBarPosition's int result
	/// directly.
	/// </summary>
	internal unsafe static int ActiveImpSetProgressBarPosition(CAdImpActiveTaskDialog* e, int newPosition)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return (SendMessageW(hwnd, 1130u, (uint)newPosition, 0) != 0) ? 1 : 0;
		}
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetProgressBarPosition(newPosition);
	}

	/// <summary>
	/// Content text, expanded text, footer and main instruction share one message number and are
	/// told apart by the third argument, 0 to 3. The Update variants use a second shared message
	/// with the same selectors. The text pointer travels as an int.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveImpSetContentText(CAdImpActiveTaskDialog* e, char* content)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return SendMessageW(hwnd, 1132u, 0u, (int)content) != 0;
		}
		// On the managed path the text is first copied into a managed string.
		string text = new string(content);
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetContentText(text);
	}

	internal unsafe static void ActiveImpUpdateContentText(CAdImpActiveTaskDialog* e, char* content)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1138u, 0u, (int)content);
		}
		else
		{
			string text = new string(content);
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.UpdateContentText(text);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveImpSetExpandedText(CAdImpActiveTaskDialog* e, char* pszText)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return SendMessageW(hwnd, 1132u, 1u, (int)pszText) != 0;
		}
		string text = new string(pszText);
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetExpandedText(text);
	}

	internal unsafe static void ActiveImpUpdateExpandedText(CAdImpActiveTaskDialog* e, char* pszText)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1138u, 1u, (int)pszText);
		}
		else
		{
			string text = new string(pszText);
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.UpdateExpandedText(text);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveImpSetFooterText(CAdImpActiveTaskDialog* e, char* footer)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return SendMessageW(hwnd, 1132u, 2u, (int)footer) != 0;
		}
		string text = new string(footer);
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetFooterText(text);
	}

	internal unsafe static void ActiveImpUpdateFooterText(CAdImpActiveTaskDialog* e, char* footer)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1138u, 2u, (int)footer);
		}
		else
		{
			string text = new string(footer);
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.UpdateFooterText(text);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveImpSetMainInstruction(CAdImpActiveTaskDialog* e, char* mainInstruction)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			return SendMessageW(hwnd, 1132u, 3u, (int)mainInstruction) != 0;
		}
		string text = new string(mainInstruction);
		ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
		return dialog.SetMainInstruction(text);
	}

	internal unsafe static void ActiveImpUpdateMainInstruction(CAdImpActiveTaskDialog* e, char* mainInstruction)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1138u, 3u, (int)mainInstruction);
		}
		else
		{
			string text = new string(mainInstruction);
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.UpdateMainInstruction(text);
		}
	}

	internal unsafe static void ActiveImpClickRadioButton(CAdImpActiveTaskDialog* e, int buttonId)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1134u, (uint)buttonId, 0);
		}
		else
		{
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.ClickRadioButton(buttonId);
		}
	}

	/// <summary>
	/// The enable flag goes in the last argument as 1 or 0.
	/// </summary>
	internal unsafe static void ActiveImpEnableButton(CAdImpActiveTaskDialog* e, int buttonId, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1135u, (uint)buttonId, enable ? 1 : 0);
		}
		else
		{
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.EnableButton(buttonId, enable);
		}
	}

	internal unsafe static void ActiveImpEnableRadioButton(CAdImpActiveTaskDialog* e, int buttonId, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1136u, (uint)buttonId, enable ? 1 : 0);
		}
		else
		{
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.EnableRadioButton(buttonId, enable);
		}
	}

	internal unsafe static void ActiveImpClickVerification(CAdImpActiveTaskDialog* e, [MarshalAs(UnmanagedType.U1)] bool checkedState, [MarshalAs(UnmanagedType.U1)] bool setKeyboardFocusToCheckBox)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1137u, checkedState ? 1u : 0u, setKeyboardFocusToCheckBox ? 1 : 0);
		}
		else
		{
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.ClickVerification(checkedState, setKeyboardFocusToCheckBox);
		}
	}

	internal unsafe static void ActiveImpSetButtonElevationRequired(CAdImpActiveTaskDialog* e, int buttonId, [MarshalAs(UnmanagedType.U1)] bool elevationRequired)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1139u, (uint)buttonId, elevationRequired ? 1 : 0);
		}
		else
		{
			ActiveTaskDialog dialog = (ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target;
			dialog.SetButtonElevationRequiredState(buttonId, elevationRequired);
		}
	}

	/// <summary>
	/// The native path passes val straight through with selector 0; the footer variant uses 1. The
	/// managed path maps the four values produced by GetIcon back to TaskDialogIcon. Any other
	/// value is loaded as an icon resource from hInstance, and nothing changes when hInstance is
	/// null.
	/// </summary>
	internal unsafe static void ActiveImpUpdateMainIcon(CAdImpActiveTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1140u, 0u, (int)val);
			return;
		}
		TaskDialogIcon icon;
		switch ((int)val)
		{
		case 65533:
			icon = TaskDialogIcon.Information;
			break;
		case 65535:
			icon = TaskDialogIcon.Warning;
			break;
		case 65534:
			icon = TaskDialogIcon.Error;
			break;
		case 65532:
			icon = TaskDialogIcon.Shield;
			break;
		default:
			if (hInstance != null)
			{
				// GetIconFromResource returns null when LoadIconW fails, and that null is passed
				// on.
				System.Drawing.Icon resourceIcon = GetIconFromResource(val, hInstance);
				((ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target).UpdateMainIcon(resourceIcon);
			}
			return;
		}
		((ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target).UpdateMainIcon(icon);
	}

	/// <summary>
	/// Applies the same mapping as ActiveImpUpdateMainIcon to the footer icon.
	/// </summary>
	internal unsafe static void ActiveImpUpdateFooterIcon(CAdImpActiveTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		HWND__* hwnd = *(HWND__**)((byte*)e + 4);
		if (hwnd != null)
		{
			SendMessageW(hwnd, 1140u, 1u, (int)val);
			return;
		}
		TaskDialogIcon icon;
		switch ((int)val)
		{
		case 65533:
			icon = TaskDialogIcon.Information;
			break;
		case 65535:
			icon = TaskDialogIcon.Warning;
			break;
		case 65534:
			icon = TaskDialogIcon.Error;
			break;
		case 65532:
			icon = TaskDialogIcon.Shield;
			break;
		default:
			if (hInstance != null)
			{
				System.Drawing.Icon resourceIcon = GetIconFromResource(val, hInstance);
				((ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target).UpdateFooterIcon(resourceIcon);
			}
			return;
		}
		((ActiveTaskDialog)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 8))).Target).UpdateFooterIcon(icon);
	}

	/// <summary>
	/// Looks the id up in the managed dictionary behind the GCHandle in the first word. An unknown
	/// id returns false and changes nothing. The other DictImp setters use the same lookup.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpSetTitle(CAdImpHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		HideableDialogSettings settings = null;
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (!dictionary.TryGetValue(new string(pszId), out settings))
		{
			return false;
		}
		settings.Title = new string(pszValue);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpSetCategory(CAdImpHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		HideableDialogSettings settings = null;
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (!dictionary.TryGetValue(new string(pszId), out settings))
		{
			return false;
		}
		settings.Category = new string(pszValue);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpSetApplication(CAdImpHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		HideableDialogSettings settings = null;
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (!dictionary.TryGetValue(new string(pszId), out settings))
		{
			return false;
		}
		settings.Application = new string(pszValue);
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpSetPreview(CAdImpHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		HideableDialogSettings settings = null;
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (!dictionary.TryGetValue(new string(pszId), out settings))
		{
			return false;
		}
		settings.Preview = new string(pszValue);
		return true;
	}

	/// <summary>
	/// Returns 0 for an unknown id, so a stored Result of 0 cannot be told apart from a missing
	/// entry; DictImpContains settles that question.
	/// </summary>
	internal unsafe static int DictImpGetResult(CAdImpHideableDialogSettingsDictionary* e, char* pszId)
	{
		HideableDialogSettings settings = null;
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (!dictionary.TryGetValue(new string(pszId), out settings))
		{
			return 0;
		}
		return settings.Result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpSetResult(CAdImpHideableDialogSettingsDictionary* e, char* pszId, int nResult)
	{
		HideableDialogSettings settings = null;
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		if (!dictionary.TryGetValue(new string(pszId), out settings))
		{
			return false;
		}
		settings.Result = nResult;
		return true;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpContains(CAdImpHideableDialogSettingsDictionary* e, char* pszId)
	{
		string id = new string(pszId);
		Dictionary<string, HideableDialogSettings> dictionary = (Dictionary<string, HideableDialogSettings>)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
		return dictionary.ContainsKey(id);
	}

	/// <summary>
	/// Rejects a null or empty id. Each optional field is set only when its string is non-empty, so
	/// empty strings keep the defaults of a new HideableDialogSettings. The dictionary's own Add
	/// decides what happens with a duplicate id.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpAdd(CAdImpHideableDialogSettingsDictionary* e, char* pszId, char* pszTitle, char* pszCategory, char* pszAppName, char* pszPreview)
	{
		if (pszId == null || *pszId == '\0')
		{
			return false;
		}
		HideableDialogSettings settings = new HideableDialogSettings();
		settings.Id = new string(pszId);
		if (pszTitle != null && *pszTitle != '\0')
		{
			settings.Title = new string(pszTitle);
		}
		if (pszCategory != null && *pszCategory != '\0')
		{
			settings.Category = new string(pszCategory);
		}
		if (pszAppName != null && *pszAppName != '\0')
		{
			settings.Application = new string(pszAppName);
		}
		if (pszPreview != null && *pszPreview != '\0')
		{
			settings.Preview = new string(pszPreview);
		}
		((HideableDialogSettingsDictionary)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target).Add(settings);
		return true;
	}

	/// <summary>
	/// Builds a managed TaskDialog, lets pl fill it from the native dialog's implementation block,
	/// and adds it to the dictionary. Returns true unless something throws.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictImpAdd(CAdImpHideableDialogSettingsDictionary* e, CAdTaskDialog* taskDlg)
	{
		Autodesk.Windows.TaskDialog taskDialog = new Autodesk.Windows.TaskDialog();
		pl(*(CAdImpTaskDialog**)taskDlg, taskDialog);
		((HideableDialogSettingsDictionary)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target).Add(taskDialog);
		return true;
	}

	/// <summary>
	/// Inverse of the switch in ActiveImpUpdateMainIcon: each known icon becomes a small integer
	/// carried in a char* slot, which is compared but never dereferenced in this class. Any other
	/// icon gives null.
	/// </summary>
	internal unsafe static char* GetIcon(TaskDialogIcon val)
	{
		if (val == TaskDialogIcon.Information)
		{
			return (char*)65533;
		}
		if (val == TaskDialogIcon.Warning)
		{
			return (char*)65535;
		}
		if (val == TaskDialogIcon.Error)
		{
			return (char*)65534;
		}
		if (val == TaskDialogIcon.Shield)
		{
			return (char*)65532;
		}
		return null;
	}

	/// <summary>
	/// LoadIconW returns null when the resource is missing, and the method then returns null rather
	/// than wrapping a null handle.
	/// </summary>
	internal unsafe static System.Drawing.Icon GetIconFromResource(char* val, HINSTANCE__* hInstance)
	{
		HICON__* icon = LoadIconW(hInstance, val);
		if (icon == null)
		{
			return null;
		}
		return System.Drawing.Icon.FromHandle(new IntPtr(icon));
	}

	/// <summary>
	/// obj is a boxed int holding the native dialog address; unboxing it and casting recovers the
	/// pointer. An address of zero returns false.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool TaskDialogCallbackXp(ActiveTaskDialog dlg, TaskDialogCallbackArgs args, object obj)
	{
		CAdImpTaskDialog* taskDialog = (CAdImpTaskDialog*)(int)obj;
		if (taskDialog == null)
		{
			return false;
		}
		return pf(taskDialog, dlg, args);
	}

	/// <summary>
	/// lpRefData carries the native dialog address. Without it, the fixed error code is returned
	/// and pf is not called; otherwise pf's bool becomes 1 or 0.
	/// </summary>
	internal unsafe static int TaskDialogCallbackVista(HWND__* hwnd, uint msg, uint wParam, int lParam, int lpRefData)
	{
		if (lpRefData == 0)
		{
			return -2147467261;
		}
		return pf((CAdImpTaskDialog*)lpRefData, hwnd, msg, wParam, lParam) ? 1 : 0;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(u* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	/// <summary>
	/// Copies only the 32-bit word at offset 4 from t to e and leaves the rest of e untouched.
	/// </summary>
	internal unsafe static AdToolTip* AssignToolTip(AdToolTip* e, AdToolTip* t)
	{
		*(int*)((byte*)e + 4) = *(int*)((byte*)t + 4);
		return e;
	}

	internal unsafe static AdWthToolTip* AssignWthToolTip(AdWthToolTip* e, AdWthToolTip* t)
	{
		*(int*)((byte*)e + 4) = *(int*)((byte*)t + 4);
		return e;
	}

	/// <summary>
	/// The three context-help strings live at offsets 80, 108 and 136 of the block, and each setter
	/// copies into its slot through AssignWString.
	/// </summary>
	internal unsafe static void WthImpSetContextHelpFile(AdImpWthToolTip* e, std.af* strContextHelpFile)
	{
		AssignWString((std.af*)((byte*)e + 80), strContextHelpFile);
	}

	internal unsafe static void WthImpSetContextHelpIdLookupFile(AdImpWthToolTip* e, std.af* strContextHelpIdLookupFile)
	{
		AssignWString((std.af*)((byte*)e + 108), strContextHelpIdLookupFile);
	}

	internal unsafe static void WthImpSetContextHelpPrefix(AdImpWthToolTip* e, std.af* strContextHelpPrefix)
	{
		AssignWString((std.af*)((byte*)e + 136), strContextHelpPrefix);
	}

	internal unsafe static char* WthImpGetContextHelpFile(AdImpWthToolTip* e)
	{
		return WStringCStr((std.af*)((byte*)e + 80));
	}

	internal unsafe static char* WthImpGetContextHelpPrefix(AdImpWthToolTip* e)
	{
		return WStringCStr((std.af*)((byte*)e + 136));
	}

	/// <summary>
	/// A low word from 1 to 9 is handled separately: the high word is dropped, bit 31 is set and no
	/// prefix is applied, so 0x00050003 becomes 0x80000003. Otherwise, with a non-empty prefix, its
	/// first four characters are packed 8 bits apart and XORed with the id; "ABCD" packs to
	/// 0x41424344. Indices 0 to 3 are read, so a non-empty prefix needs at least four characters,
	/// and a character above 0xFF overlaps its neighbour's bits.
	/// </summary>
	internal unsafe static uint MakeContextHelpId(uint dwContextId, std.af* contextHelpPrefix)
	{
		ushort lowWord = (ushort)dwContextId;
		bool isReserved = false;
		// lowWord - 1 is computed as int, so a low word of 0 gives -1, which as a uint fails the
		// test. Only 1 through 9 pass.
		if ((uint)(lowWord - 1) <= 8u)
		{
			dwContextId = lowWord | 2147483648u;
			isReserved = true;
		}
		uint result = dwContextId;
		if (!isReserved && !IsWStringEmpty(contextHelpPrefix))
		{
			uint prefix = *(ushort*)WStringAt(contextHelpPrefix, 0u);
			prefix = (prefix << 8) | *(ushort*)WStringAt(contextHelpPrefix, 1u);
			prefix = (prefix << 8) | *(ushort*)WStringAt(contextHelpPrefix, 2u);
			prefix = (prefix << 8) | *(ushort*)WStringAt(contextHelpPrefix, 3u);
			result = prefix ^ dwContextId;
		}
		return result;
	}

	/// <summary>
	/// Checks that both iterators belong to the same container before comparing positions. It calls
	/// _invalid_parameter_noinfo when the first word is 0 or differs from the other's, unless it
	/// holds the special value tested first. Only the position words at offset 4 are compared.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorEquals(std.ak* e, std.ak* _Right)
	{
		uint container = *(uint*)e;
		if (container != 4294967292u && (container == 0u || container != *(uint*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((byte*)e + 4) == *(int*)((byte*)_Right + 4);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IteratorNotEquals(std.ak* e, std.ak* _Right)
	{
		uint container = *(uint*)e;
		if (container != 4294967292u && (container == 0u || container != *(uint*)_Right))
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((byte*)e + 4) != *(int*)((byte*)_Right + 4);
	}

	/// <summary>
	/// Orders keys by their first unsigned word, then by the second. For (1,9) and (2,0) the first
	/// word decides; for (1,3) and (1,5) the second word decides.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CompareTipKeys(TIP_KEY_COMP* e, TIP_MAP_KEY* key1, TIP_MAP_KEY* key2)
	{
		uint first = *(uint*)key1;
		uint second = *(uint*)key2;
		if (first != second)
		{
			return first < second;
		}
		return *(uint*)((byte*)key1 + 4) < *(uint*)((byte*)key2 + 4);
	}

	/// <summary>
	/// Only the wide string at offset 16 of the value is destroyed.
	/// </summary>
	internal unsafe static void DestroyTipMapPair(std.z* e)
	{
		TIP_MAP_VALUE* value = (TIP_MAP_VALUE*)((byte*)e + 8);
		DestroyWString((std.af*)((byte*)value + 16));
	}

	internal unsafe static void DestroyTipMapValue(TIP_MAP_VALUE* e)
	{
		DestroyWString((std.af*)((byte*)e + 16));
	}

	/// <summary>
	/// Closes the tooltip held by the handle at offset 24, passing true. Does nothing when no
	/// tooltip was created.
	/// </summary>
	internal unsafe static void ToolTipImpClose(AdImpToolTip* e)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((Autodesk.Internal.Windows.ToolTip)tip).Close(true);
		}
	}

	/// <summary>
	/// Reports success without creating anything. The ToolTipImpShow overloads create the tooltip
	/// later, through ss, when the handle at offset 24 is empty.
	/// </summary>
	internal unsafe static int ToolTipImpCreate(AdImpToolTip* e, HWND__* hParentWnd, uint dwStyle)
	{
		return 1;
	}

	/// <summary>
	/// Calls st first, then starts the timer manager held at offset 68 with the tool and the
	/// rectangle. Nothing starts when that handle has no target.
	/// </summary>
	internal unsafe static void ToolTipImpStartTimer(AdImpToolTip* e, object tool, tagRECT* rect)
	{
		st(e);
		object timer = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 68))).Target;
		if (timer != null)
		{
			((TimerMgr)timer).Start(tool, rect);
		}
	}

	internal unsafe static int ToolTipImpGetStatus(AdImpToolTip* e)
	{
		return *(int*)((byte*)e + 56);
	}

	/// <summary>
	/// A refresh is a Close followed by Show, which displays the current content again.
	/// </summary>
	internal unsafe static void ToolTipImpRefresh(AdImpToolTip* e)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((Autodesk.Internal.Windows.ToolTip)tip).Close();
			((Autodesk.Internal.Windows.ToolTip)tip).Show();
		}
	}

	/// <summary>
	/// Any non-zero bImmediately is passed to Close as true.
	/// </summary>
	internal unsafe static void ToolTipImpHide(AdImpToolTip* e, int bImmediately)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((Autodesk.Internal.Windows.ToolTip)tip).Close(bImmediately != 0);
		}
	}

	internal unsafe static void ToolTipImpActivate(AdImpToolTip* e, int bActivate)
	{
		*(int*)((byte*)e + 60) = bActivate;
	}

	/// <summary>
	/// Casts to the WPF ToolTip base to read IsOpen. Returns 0 when no tooltip exists.
	/// </summary>
	internal unsafe static int ToolTipImpIsOpen(AdImpToolTip* e)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			return ((System.Windows.Controls.ToolTip)tip).IsOpen ? 1 : 0;
		}
		return 0;
	}

	/// <summary>
	/// Creates the tooltip through ss on first use, then reads the handle again because ss may have
	/// filled it. If the handle is still empty, nothing is shown.
	/// </summary>
	internal unsafe static void ToolTipImpShow(AdImpToolTip* e, int x, int y)
	{
		if (GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target == null)
		{
			ss(e);
		}
		Autodesk.Internal.Windows.ToolTip tip = (Autodesk.Internal.Windows.ToolTip)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			tip.Show(x, y);
		}
	}

	/// <summary>
	/// Content becomes a managed copy of strContent before Show.
	/// </summary>
	internal unsafe static void ToolTipImpShow(AdImpToolTip* e, char* strContent)
	{
		if (GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target == null)
		{
			ss(e);
		}
		Autodesk.Internal.Windows.ToolTip tip = (Autodesk.Internal.Windows.ToolTip)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((System.Windows.Controls.ContentControl)tip).Content = new string(strContent);
			tip.Show();
		}
	}

	internal unsafe static void ToolTipImpShow(AdImpToolTip* e, int x, int y, char* strContent)
	{
		if (GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target == null)
		{
			ss(e);
		}
		Autodesk.Internal.Windows.ToolTip tip = (Autodesk.Internal.Windows.ToolTip)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((System.Windows.Controls.ContentControl)tip).Content = new string(strContent);
			tip.Show(x, y);
		}
	}

	/// <summary>
	/// Returns the previous MaxWidth truncated to int, or 0 with no change when no tooltip exists.
	/// The new width is applied as a double.
	/// </summary>
	internal unsafe static int ToolTipImpSetMaxWidth(AdImpToolTip* e, int iWidth)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			int previousWidth = (int)((FrameworkElement)tip).MaxWidth;
			((FrameworkElement)tip).MaxWidth = iWidth;
			return previousWidth;
		}
		return 0;
	}

	internal unsafe static int ToolTipImpGetMaxWidth(AdImpToolTip* e)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			return (int)((FrameworkElement)tip).MaxWidth;
		}
		return 0;
	}

	internal unsafe static int ToolTipImpGetAlwaysTip(AdImpToolTip* e)
	{
		return *(int*)((byte*)e + 64);
	}

	internal unsafe static void ToolTipImpSetAlwaysTip(AdImpToolTip* e, int bAlwaysTip)
	{
		*(int*)((byte*)e + 64) = bAlwaysTip;
	}

	/// <summary>
	/// Global flag read by GetToolTipsEnabled and written by SetToolTipsEnabled and
	/// AdSetToolTipsEnabled. It is stored exactly as given.
	/// </summary>
	internal static int GetToolTipsEnabled()
	{
		return gd;
	}

	internal static void SetToolTipsEnabled(int bToolTipsFlag)
	{
		gd = bToolTipsFlag;
	}

	/// <summary>
	/// Unpacks colors as ImpSetQuickAccessToolBarGradient does: red in the low byte, blue in the
	/// third, alpha forced to 255.
	/// </summary>
	internal unsafe static void ToolTipImpSetBackgroundColors(AdImpToolTip* e, uint clrStart, uint clrEnd)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			System.Windows.Media.Color startColor = System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)clrStart, (byte)((ushort)clrStart >> 8), (byte)(clrStart >> 16));
			System.Windows.Media.Color endColor = System.Windows.Media.Color.FromArgb(byte.MaxValue, (byte)clrEnd, (byte)((ushort)clrEnd >> 8), (byte)(clrEnd >> 16));
			((Autodesk.Internal.Windows.ToolTip)tip).BackgroundStartColor = startColor;
			((Autodesk.Internal.Windows.ToolTip)tip).BackgroundEndColor = endColor;
		}
	}

	/// <summary>
	/// Packs each color back as red | green &lt;&lt; 8 | blue &lt;&lt; 16 with a top byte of 0,
	/// dropping alpha; R 0x99, G 0x66, B 0x33 gives 0x00336699. Both outputs are left untouched
	/// when no tooltip exists.
	/// </summary>
	internal unsafe static void ToolTipImpGetBackgroundColors(AdImpToolTip* e, uint* clrStart, uint* clrEnd)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			System.Windows.Media.Color startColor = ((Autodesk.Internal.Windows.ToolTip)tip).BackgroundStartColor;
			*clrStart = (uint)(startColor.R | (startColor.G << 8) | (startColor.B << 16));
			System.Windows.Media.Color endColor = ((Autodesk.Internal.Windows.ToolTip)tip).BackgroundEndColor;
			*clrEnd = (uint)(endColor.R | (endColor.G << 8) | (endColor.B << 16));
		}
	}

	/// <summary>
	/// The unsigned time is cast to int, so values above int.MaxValue become negative.
	/// </summary>
	internal unsafe static void ToolTipImpSetFadeInTime(AdImpToolTip* e, uint iTime)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((Autodesk.Internal.Windows.ToolTip)tip).FadeInTime = (int)iTime;
		}
	}

	internal unsafe static void ToolTipImpSetFadeOutTime(AdImpToolTip* e, uint iTime)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((Autodesk.Internal.Windows.ToolTip)tip).FadeoutTime = (int)iTime;
		}
	}

	/// <summary>
	/// A per-tooltip delay of 0 at offset 72 means the global delay gc, set by SetToolTipDelay, is
	/// used.
	/// </summary>
	internal unsafe static uint ToolTipImpGetDelay(AdImpToolTip* e)
	{
		uint delay = *(uint*)((byte*)e + 72);
		return (delay != 0u) ? delay : gc;
	}

	/// <summary>
	/// When no tooltip exists yet, the value is stored in a newly allocated byte whose pointer goes
	/// to offset 76 instead of being applied.
	/// </summary>
	internal unsafe static void ToolTipImpSetHelpEnabled(AdImpToolTip* e, [MarshalAs(UnmanagedType.U1)] bool value)
	{
		object tip = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip == null)
		{
			void* pendingValue = @new(1u);
			*(void**)((byte*)e + 76) = pendingValue;
			*(bool*)pendingValue = value;
		}
		else
		{
			((Autodesk.Internal.Windows.ToolTip)tip).IsHelpEnabled = value;
		}
	}

	/// <summary>
	/// A tooltip counts as created only when both the tooltip handle at 24 and the timer manager
	/// handle at 68 have targets.
	/// </summary>
	internal unsafe static int ToolTipImpIsCreated(AdImpToolTip* e)
	{
		if (GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target != null && GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 68))).Target != null)
		{
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Empty strContent gives null content; otherwise the content is a managed copy of the string.
	/// e and hwnd are not used.
	/// </summary>
	internal unsafe static object ToolTipImpCreateContent(AdImpToolTip* e, std.af* strContent, HWND__* hwnd)
	{
		if (IsWStringEmpty(strContent))
		{
			return null;
		}
		return new string(WStringCStr(strContent));
	}

	/// <summary>
	/// Clearing Content first makes the next assignment a real change, even when the same object is
	/// passed again.
	/// </summary>
	internal unsafe static void ToolTipImpShow(AdImpToolTip* e, object content)
	{
		if (GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target == null)
		{
			ss(e);
		}
		Autodesk.Internal.Windows.ToolTip tip = (Autodesk.Internal.Windows.ToolTip)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)e + 24))).Target;
		if (tip != null)
		{
			((System.Windows.Controls.ContentControl)tip).Content = null;
			((System.Windows.Controls.ContentControl)tip).Content = content;
			tip.Show();
		}
	}

	internal static uint GetToolTipDelay()
	{
		return gc;
	}

	internal static void SetToolTipDelay(uint nDelay)
	{
		gc = nDelay;
	}

	/// <summary>
	/// Fills the two words that the iterator comparisons read: the map pointer as the container at
	/// offset 0, and the head node from offset 24 of the map as the position at offset 4.
	/// </summary>
	internal unsafe static std.ap.iterator* TipMapEnd(std.ap* e, std.ap.iterator* t)
	{
		*(int*)((byte*)t + 4) = *(int*)((byte*)e + 24);
		*(int*)t = *(int*)e;
		return t;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(at* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	/// <summary>
	/// Points the existing handle at t; the handle must already be allocated in the first word.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static at* SetHandleTarget(at* e, Autodesk.Internal.Windows.ToolTip t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)e));
		handle.Target = t;
		return e;
	}

	internal unsafe static Autodesk.Internal.Windows.ToolTip GetToolTip(at* e)
	{
		return (Autodesk.Internal.Windows.ToolTip)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(au* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static au* SetHandleTarget(au* e, TimerMgr t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)e));
		handle.Target = t;
		return e;
	}

	internal unsafe static TimerMgr GetTimerManager(au* e)
	{
		return (TimerMgr)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
	}

	/// <summary>
	/// Unlike IteratorEquals there is no special container value: a zero container or a mismatch
	/// always calls _invalid_parameter_noinfo before the node words are compared.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ConstIteratorEquals(std.ap.const_iterator* e, std.ap.const_iterator* _Right)
	{
		uint container = *(uint*)e;
		if (container == 0u || container != *(uint*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((byte*)e + 4) == *(int*)((byte*)_Right + 4);
	}

	internal unsafe static void DestroyTipMapPair(std.av* e)
	{
		TIP_MAP_VALUE* value = (TIP_MAP_VALUE*)((byte*)e + 8);
		DestroyWString((std.af*)((byte*)value + 16));
	}

	/// <summary>
	/// Frees the node held in the first word without destroying its value.
	/// </summary>
	internal unsafe static void DestroyNodeHolder(std.aw* e)
	{
		delete(*(void**)e);
	}

	/// <summary>
	/// The tree helpers use this node layout: left child at 0, parent at 4, right child at 8, the
	/// key/value pair at 12, the color byte at 65 and the nil flag at 66. These accessors return
	/// pointers into the node, not the values themselves.
	/// </summary>
	internal unsafe static sbyte* NodeColor(std.ax._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 65);
	}

	internal unsafe static sbyte* NodeIsNil(std.ax._Node* _Pnode)
	{
		return (sbyte*)((byte*)_Pnode + 66);
	}

	internal unsafe static std.ax._Node** NodeLeft(std.ax._Node* _Pnode)
	{
		return (std.ax._Node**)_Pnode;
	}

	internal unsafe static std.ax._Node** NodeParent(std.ax._Node* _Pnode)
	{
		return (std.ax._Node**)((byte*)_Pnode + 4);
	}

	internal unsafe static std.ax._Node** NodeRight(std.ax._Node* _Pnode)
	{
		return (std.ax._Node**)((byte*)_Pnode + 8);
	}

	/// <summary>
	/// Frees a subtree while recursing only to the right. Each step recurses into the right child,
	/// destroys the node's wide string, frees the node, and then continues with the saved left
	/// child. The loop stops at a node whose nil flag is set, so the sentinel head is never freed.
	/// </summary>
	internal unsafe static void EraseTipMapSubtree(std.ap* e, std.ax._Node* _Rootnode)
	{
		while (*((sbyte*)_Rootnode + 66) == 0)
		{
			EraseTipMapSubtree(e, *(std.ax._Node**)((byte*)_Rootnode + 8));
			// The left link is read before delete because the node's memory is gone afterwards.
			std.ax._Node* left = *(std.ax._Node**)_Rootnode;
			std.av* pair = (std.av*)((byte*)_Rootnode + 12);
			TIP_MAP_VALUE* value = (TIP_MAP_VALUE*)((byte*)pair + 8);
			DestroyWString((std.af*)((byte*)value + 16));
			delete(_Rootnode);
			_Rootnode = left;
		}
	}

	/// <summary>
	/// The head node's address sits at offset 24 of the map, and the head's parent slot at offset 4
	/// serves as the root pointer.
	/// </summary>
	internal unsafe static std.ax._Node** TipMapRoot(std.ap* e)
	{
		return (std.ax._Node**)(*(byte**)((byte*)e + 24) + 4);
	}

	/// <summary>
	/// count is ignored; delete frees the single node.
	/// </summary>
	internal unsafe static void DeallocateNode(std.ay* e, std.ax._Node* _Ptr, uint count)
	{
		delete(_Ptr);
	}

	internal unsafe static void DestroyNodeValue(std.ay* e, std.ax._Node* _Ptr)
	{
		std.av* pair = (std.av*)((byte*)_Ptr + 12);
		TIP_MAP_VALUE* value = (TIP_MAP_VALUE*)((byte*)pair + 8);
		DestroyWString((std.af*)((byte*)value + 16));
	}

	internal unsafe static TIP_MAP_KEY* GetTipMapKey(std.av* _Val)
	{
		return (TIP_MAP_KEY*)_Val;
	}

	/// <summary>
	/// Swapping a byte with itself is skipped, so equal pointers leave the value unchanged.
	/// </summary>
	internal unsafe static void SwapBytes(sbyte* _Left, sbyte* _Right)
	{
		if (_Left != _Right)
		{
			sbyte temp = *_Left;
			*_Left = *_Right;
			*_Right = temp;
		}
	}

	internal unsafe static void delete(void* e, void* t)
	{
	}

	/// <summary>
	/// The message text is a std string at offset 12 of the logic_error object.
	/// </summary>
	internal unsafe static sbyte* LogicErrorWhat(std.logic_error* e)
	{
		return StringCStr((std.bd*)((byte*)e + 12));
	}

	internal unsafe static CAdHideableDialogSettingsDictionary* AdGetHideableDialogSettingsDictionary()
	{
		return GetHideableDialogSettingsDictionary();
	}

	internal unsafe static int AdSetTaskDialogDefaultWindowTitle(char* pszTitle)
	{
		return SetDefaultWindowTitle(pszTitle);
	}

	/// <summary>
	/// With a null module, LoadIconW searches the system's predefined icons. A failed load returns
	/// 0 and leaves the default icon unchanged.
	/// </summary>
	internal unsafe static int AdSetTaskDialogDefaultWindowIcon(char* lpIconName)
	{
		HICON__* icon = LoadIconW(null, lpIconName);
		if (icon == null)
		{
			return 0;
		}
		return SetDefaultWindowIcon(icon);
	}

	internal unsafe static int AdSetTaskDialogDefaultWindowIcon(char* lpIconName, HINSTANCE__* hInstance)
	{
		HICON__* icon = LoadIconW(hInstance, lpIconName);
		if (icon == null)
		{
			return 0;
		}
		return SetDefaultWindowIcon(icon);
	}

	internal unsafe static int AdSetTaskDialogDefaultWindowIcon(HICON__* hIcon)
	{
		return SetDefaultWindowIcon(hIcon);
	}

	/// <summary>
	/// Allocates the 148-byte block and passes it to nn together with the wrapper e. If nn throws,
	/// the raw block is freed and the exception continues; a null allocation leaves the wrapper
	/// pointing at null.
	/// </summary>
	internal unsafe static CAdTaskDialog* ConstructTaskDialog(CAdTaskDialog* e)
	{
		CAdImpTaskDialog* imp = (CAdImpTaskDialog*)@new(148u);
		CAdImpTaskDialog* result = null;
		bool constructed = false;
		try
		{
			if (imp != null)
			{
				result = nn(imp, e);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(imp);
			}
		}
		*(CAdImpTaskDialog**)e = result;
		return e;
	}

	/// <summary>
	/// Does nothing when the wrapper is already empty. Otherwise no tears the block down before it
	/// is freed and the wrapper pointer is zeroed, so a second call does nothing.
	/// </summary>
	internal unsafe static void DestroyTaskDialog(CAdTaskDialog* e)
	{
		CAdImpTaskDialog* imp = *(CAdImpTaskDialog**)e;
		if (imp != null)
		{
			no(imp);
			delete(imp);
			*(int*)e = 0;
		}
	}

	internal unsafe static int GetCurrentButtonIndex(CAdTaskDialog* e)
	{
		return ImpGetCurrentButtonIndex(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static void SetCurrentButtonIndex(CAdTaskDialog* e, int index)
	{
		ImpSetCurrentButtonIndex(*(CAdImpTaskDialog**)e, index);
	}

	internal unsafe static int GetTaskDialogState(CAdTaskDialog* e)
	{
		return nr(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int LoadFromXaml(CAdTaskDialog* e, char* pszXamlFile, char* pszDictKey, TASKDIALOG_KEYVALUE* pKeyValues, int nKeyValues)
	{
		return ns(*(CAdImpTaskDialog**)e, pszXamlFile, pszDictKey, pKeyValues, nKeyValues);
	}

	internal unsafe static int SetFlags(CAdTaskDialog* e, int val)
	{
		return ImpSetFlags(*(CAdImpTaskDialog**)e, val);
	}

	internal unsafe static char* GetText1(CAdTaskDialog* e)
	{
		return ImpGetText1(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetText1(CAdTaskDialog* e, char* pszVal)
	{
		return nw(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static char* GetText2(CAdTaskDialog* e)
	{
		return ImpGetText2(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetText2(CAdTaskDialog* e, char* pszVal)
	{
		return ny(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static char* GetText3(CAdTaskDialog* e)
	{
		return ImpGetText3(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetText3(CAdTaskDialog* e, char* pszVal)
	{
		return oa(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static char* GetText4(CAdTaskDialog* e)
	{
		return ImpGetText4(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetText4(CAdTaskDialog* e, char* pszVal)
	{
		return oc(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static char* GetText5(CAdTaskDialog* e)
	{
		return ImpGetText5(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetText5(CAdTaskDialog* e, char* pszVal)
	{
		return oe(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static char* GetVerificationData(CAdTaskDialog* e)
	{
		return ImpGetVerificationData(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetVerificationData(CAdTaskDialog* e, char* pszVerificationData)
	{
		return og(*(CAdImpTaskDialog**)e, pszVerificationData);
	}

	internal unsafe static int GetVerificationChecked(CAdTaskDialog* e)
	{
		return ImpGetVerificationChecked(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetVerificationChecked(CAdTaskDialog* e, int bVerification)
	{
		return ImpSetVerificationChecked(*(CAdImpTaskDialog**)e, bVerification);
	}

	internal unsafe static char* GetWindowTitle(CAdTaskDialog* e)
	{
		return ImpGetWindowTitle(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int SetWindowTitle(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetWindowTitle(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static HICON__* GetMainIcon(CAdTaskDialog* e)
	{
		return ImpGetMainIcon(*(CAdImpTaskDialog**)e);
	}

	/// <summary>
	/// A failed icon load returns 0 and keeps the previously set icon.
	/// </summary>
	internal unsafe static int SetMainIcon(CAdTaskDialog* e, char* lpIconName)
	{
		HICON__* icon = LoadIconW(null, lpIconName);
		if (icon == null)
		{
			return 0;
		}
		return ImpSetMainIcon(*(CAdImpTaskDialog**)e, icon);
	}

	internal unsafe static int SetMainIcon(CAdTaskDialog* e, char* lpIconName, HINSTANCE__* hInstance)
	{
		HICON__* icon = LoadIconW(hInstance, lpIconName);
		if (icon == null)
		{
			return 0;
		}
		return ImpSetMainIcon(*(CAdImpTaskDialog**)e, icon);
	}

	internal unsafe static int SetMainIcon(CAdTaskDialog* e, HICON__* hIcon)
	{
		return ImpSetMainIcon(*(CAdImpTaskDialog**)e, hIcon);
	}

	internal unsafe static int SetMainInstruction(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetMainInstruction(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetContent(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetContent(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetExpandedInformation(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetExpandedInformation(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetFooter(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetFooter(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetVerificationText(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetVerificationText(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetExpandedControlText(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetExpandedControlText(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetCollapsedControlText(CAdTaskDialog* e, char* pszVal)
	{
		return ImpSetCollapsedControlText(*(CAdImpTaskDialog**)e, pszVal);
	}

	internal unsafe static int SetCommonButtons(CAdTaskDialog* e, int val)
	{
		return ImpSetCommonButtons(*(CAdImpTaskDialog**)e, val);
	}

	internal unsafe static int SetButtons(CAdTaskDialog* e, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		return ImpSetButtons(*(CAdImpTaskDialog**)e, pButtons, nButtons);
	}

	internal unsafe static int SetRadioButtons(CAdTaskDialog* e, _TASKDIALOG_BUTTON* pButtons, int nButtons)
	{
		return ImpSetRadioButtons(*(CAdImpTaskDialog**)e, pButtons, nButtons);
	}

	internal unsafe static int SetMainIconResource(CAdTaskDialog* e, char* val)
	{
		return ImpSetMainIconResource(*(CAdImpTaskDialog**)e, val);
	}

	internal unsafe static int SetMainIconResource(CAdTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		return ImpSetMainIconResource(*(CAdImpTaskDialog**)e, val, hInstance);
	}

	internal unsafe static int SetFooterIconResource(CAdTaskDialog* e, char* val)
	{
		return ImpSetFooterIconResource(*(CAdImpTaskDialog**)e, val);
	}

	internal unsafe static int SetFooterIconResource(CAdTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		return ImpSetFooterIconResource(*(CAdImpTaskDialog**)e, val, hInstance);
	}

	internal unsafe static int SetDefaultButton(CAdTaskDialog* e, int nId)
	{
		return ImpSetDefaultButton(*(CAdImpTaskDialog**)e, nId);
	}

	internal unsafe static int SetDefaultRadioButton(CAdTaskDialog* e, int nId)
	{
		return ImpSetDefaultRadioButton(*(CAdImpTaskDialog**)e, nId);
	}

	internal unsafe static int SetWidth(CAdTaskDialog* e, uint nVal)
	{
		return ImpSetWidth(*(CAdImpTaskDialog**)e, nVal);
	}

	internal unsafe static int SetTaskDialogId(CAdTaskDialog* e, uint nVal)
	{
		return ImpSetTaskDialogId(*(CAdImpTaskDialog**)e, nVal);
	}

	internal unsafe static int SetCallbackData(CAdTaskDialog* e, int pCallbackData)
	{
		return ImpSetCallbackData(*(CAdImpTaskDialog**)e, pCallbackData);
	}

	/// <summary>
	/// The Show overloads without output pointers go through pi. The four-argument form uses
	/// ImpShowTaskDialog, which calls pj.
	/// </summary>
	internal unsafe static int Show(CAdTaskDialog* e)
	{
		return pi(*(CAdImpTaskDialog**)e);
	}

	internal unsafe static int Show(CAdTaskDialog* e, HWND__* hParent)
	{
		return pi(*(CAdImpTaskDialog**)e, hParent);
	}

	internal unsafe static int Show(CAdTaskDialog* e, HWND__* hParent, bool* bVerificationFlagChecked, int* nRadioButtonResult)
	{
		return ImpShowTaskDialog(*(CAdImpTaskDialog**)e, hParent, bVerificationFlagChecked, nRadioButtonResult);
	}

	internal unsafe static char* GetActiveTaskDialogData(CAdTaskDialog* e)
	{
		return po(*(CAdImpTaskDialog**)e);
	}

	/// <summary>
	/// Allocates the 12-byte live dialog block, whose window handle sits at offset 4 and whose
	/// managed dialog handle sits at 8, and fills it through pp.
	/// </summary>
	internal unsafe static CAdActiveTaskDialog* ConstructActiveTaskDialog(CAdActiveTaskDialog* e)
	{
		CAdImpActiveTaskDialog* imp = (CAdImpActiveTaskDialog*)@new(12u);
		CAdImpActiveTaskDialog* result = null;
		bool constructed = false;
		try
		{
			if (imp != null)
			{
				result = pp(imp, e);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(imp);
			}
		}
		*(CAdImpActiveTaskDialog**)e = result;
		return e;
	}

	/// <summary>
	/// Frees the managed dialog handle at offset 8 before freeing the block, so the handle no
	/// longer keeps the ActiveTaskDialog reachable. The wrapper pointer is then zeroed.
	/// </summary>
	internal unsafe static void DestroyActiveTaskDialog(CAdActiveTaskDialog* e)
	{
		CAdImpActiveTaskDialog* imp = *(CAdImpActiveTaskDialog**)e;
		if (imp != null)
		{
			u* dialogHandle = (u*)((byte*)imp + 8);
			GCHandle.FromIntPtr(new IntPtr(*(int*)dialogHandle)).Free();
			*(int*)dialogHandle = 0;
			delete(imp);
			*(int*)e = 0;
		}
	}

	/// <summary>
	/// The Active methods from here on pass the wrapper's implementation pointer to the matching
	/// ActiveImp method.
	/// </summary>
	internal unsafe static int ActiveClickButton(CAdActiveTaskDialog* e, int nBtnId)
	{
		return ActiveImpClickButton(*(CAdImpActiveTaskDialog**)e, nBtnId);
	}

	internal unsafe static int ActiveSetMarqueeProgressBar(CAdActiveTaskDialog* e, [MarshalAs(UnmanagedType.U1)] bool bMarquee)
	{
		return ActiveImpSetMarqueeProgressBar(*(CAdImpActiveTaskDialog**)e, bMarquee);
	}

	internal unsafe static void ActiveSetProgressBarMarquee(CAdActiveTaskDialog* e, [MarshalAs(UnmanagedType.U1)] bool startMarquee, uint speed)
	{
		ActiveImpSetProgressBarMarquee(*(CAdImpActiveTaskDialog**)e, startMarquee, speed);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveSetProgressBarState(CAdActiveTaskDialog* e, int newState)
	{
		return ActiveImpSetProgressBarState(*(CAdImpActiveTaskDialog**)e, newState);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveSetProgressBarRange(CAdActiveTaskDialog* e, int minRange, int maxRange)
	{
		return ActiveImpSetProgressBarRange(*(CAdImpActiveTaskDialog**)e, minRange, maxRange);
	}

	internal unsafe static int ActiveSetProgressBarPosition(CAdActiveTaskDialog* e, int newPosition)
	{
		return ActiveImpSetProgressBarPosition(*(CAdImpActiveTaskDialog**)e, newPosition);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveSetContentText(CAdActiveTaskDialog* e, char* content)
	{
		return ActiveImpSetContentText(*(CAdImpActiveTaskDialog**)e, content);
	}

	internal unsafe static void ActiveUpdateContentText(CAdActiveTaskDialog* e, char* content)
	{
		ActiveImpUpdateContentText(*(CAdImpActiveTaskDialog**)e, content);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveSetExpandedText(CAdActiveTaskDialog* e, char* pszText)
	{
		return ActiveImpSetExpandedText(*(CAdImpActiveTaskDialog**)e, pszText);
	}

	internal unsafe static void ActiveUpdateExpandedText(CAdActiveTaskDialog* e, char* pszText)
	{
		ActiveImpUpdateExpandedText(*(CAdImpActiveTaskDialog**)e, pszText);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveSetFooterText(CAdActiveTaskDialog* e, char* footer)
	{
		return ActiveImpSetFooterText(*(CAdImpActiveTaskDialog**)e, footer);
	}

	internal unsafe static void ActiveUpdateFooterText(CAdActiveTaskDialog* e, char* footer)
	{
		ActiveImpUpdateFooterText(*(CAdImpActiveTaskDialog**)e, footer);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ActiveSetMainInstruction(CAdActiveTaskDialog* e, char* mainInstruction)
	{
		return ActiveImpSetMainInstruction(*(CAdImpActiveTaskDialog**)e, mainInstruction);
	}

	internal unsafe static void ActiveUpdateMainInstruction(CAdActiveTaskDialog* e, char* mainInstruction)
	{
		ActiveImpUpdateMainInstruction(*(CAdImpActiveTaskDialog**)e, mainInstruction);
	}

	internal unsafe static void ActiveClickRadioButton(CAdActiveTaskDialog* e, int buttonId)
	{
		ActiveImpClickRadioButton(*(CAdImpActiveTaskDialog**)e, buttonId);
	}

	internal unsafe static void ActiveEnableButton(CAdActiveTaskDialog* e, int buttonId, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		ActiveImpEnableButton(*(CAdImpActiveTaskDialog**)e, buttonId, enable);
	}

	internal unsafe static void ActiveEnableRadioButton(CAdActiveTaskDialog* e, int buttonId, [MarshalAs(UnmanagedType.U1)] bool enable)
	{
		ActiveImpEnableRadioButton(*(CAdImpActiveTaskDialog**)e, buttonId, enable);
	}

	internal unsafe static void ActiveClickVerification(CAdActiveTaskDialog* e, [MarshalAs(UnmanagedType.U1)] bool checkedState, [MarshalAs(UnmanagedType.U1)] bool setKeyboardFocusToCheckBox)
	{
		ActiveImpClickVerification(*(CAdImpActiveTaskDialog**)e, checkedState, setKeyboardFocusToCheckBox);
	}

	internal unsafe static void ActiveSetButtonElevationRequired(CAdActiveTaskDialog* e, int buttonId, [MarshalAs(UnmanagedType.U1)] bool elevationRequired)
	{
		ActiveImpSetButtonElevationRequired(*(CAdImpActiveTaskDialog**)e, buttonId, elevationRequired);
	}

	internal unsafe static void ActiveUpdateMainIcon(CAdActiveTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		ActiveImpUpdateMainIcon(*(CAdImpActiveTaskDialog**)e, val, hInstance);
	}

	internal unsafe static void ActiveUpdateFooterIcon(CAdActiveTaskDialog* e, char* val, HINSTANCE__* hInstance)
	{
		ActiveImpUpdateFooterIcon(*(CAdImpActiveTaskDialog**)e, val, hInstance);
	}

	/// <summary>
	/// The 4-byte block holds one GCHandle allocated with a null target.
	/// GetHideableDialogSettingsDictionary later points it at the shared managed dictionary.
	/// </summary>
	internal unsafe static CAdHideableDialogSettingsDictionary* ConstructHideableDialogSettingsDictionary(CAdHideableDialogSettingsDictionary* e)
	{
		CAdImpHideableDialogSettingsDictionary* imp = (CAdImpHideableDialogSettingsDictionary*)@new(4u);
		CAdImpHideableDialogSettingsDictionary* result = null;
		bool constructed = false;
		try
		{
			if (imp != null)
			{
				IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
				*(void**)imp = handle.ToPointer();
				result = imp;
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete(imp);
			}
		}
		*(CAdImpHideableDialogSettingsDictionary**)e = result;
		return e;
	}

	/// <summary>
	/// The getters go through qm, qo, qq and qs, while the setters use the DictImp methods defined
	/// above.
	/// </summary>
	internal unsafe static char* DictGetTitle(CAdHideableDialogSettingsDictionary* e, char* pszId)
	{
		return qm(*(CAdImpHideableDialogSettingsDictionary**)e, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictSetTitle(CAdHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		return DictImpSetTitle(*(CAdImpHideableDialogSettingsDictionary**)e, pszId, pszValue);
	}

	internal unsafe static char* DictGetCategory(CAdHideableDialogSettingsDictionary* e, char* pszId)
	{
		return qo(*(CAdImpHideableDialogSettingsDictionary**)e, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictSetCategory(CAdHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		return DictImpSetCategory(*(CAdImpHideableDialogSettingsDictionary**)e, pszId, pszValue);
	}

	internal unsafe static char* DictGetApplication(CAdHideableDialogSettingsDictionary* e, char* pszId)
	{
		return qq(*(CAdImpHideableDialogSettingsDictionary**)e, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictSetApplication(CAdHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		return DictImpSetApplication(*(CAdImpHideableDialogSettingsDictionary**)e, pszId, pszValue);
	}

	internal unsafe static char* DictGetPreview(CAdHideableDialogSettingsDictionary* e, char* pszId)
	{
		return qs(*(CAdImpHideableDialogSettingsDictionary**)e, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictSetPreview(CAdHideableDialogSettingsDictionary* e, char* pszId, char* pszValue)
	{
		return DictImpSetPreview(*(CAdImpHideableDialogSettingsDictionary**)e, pszId, pszValue);
	}

	internal unsafe static int DictGetResult(CAdHideableDialogSettingsDictionary* e, char* pszId)
	{
		return DictImpGetResult(*(CAdImpHideableDialogSettingsDictionary**)e, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictSetResult(CAdHideableDialogSettingsDictionary* e, char* pszId, int nResult)
	{
		return DictImpSetResult(*(CAdImpHideableDialogSettingsDictionary**)e, pszId, nResult);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictContains(CAdHideableDialogSettingsDictionary* e, char* pszId)
	{
		return DictImpContains(*(CAdImpHideableDialogSettingsDictionary**)e, pszId);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictAdd(CAdHideableDialogSettingsDictionary* e, char* pszId, char* pszTitle, char* pszCategory, char* pszAppName, char* pszPreview)
	{
		return DictImpAdd(*(CAdImpHideableDialogSettingsDictionary**)e, pszId, pszTitle, pszCategory, pszAppName, pszPreview);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool DictAdd(CAdHideableDialogSettingsDictionary* e, CAdTaskDialog* taskDlg)
	{
		return DictImpAdd(*(CAdImpHideableDialogSettingsDictionary**)e, taskDlg);
	}

	internal static void AdSetToolTipsEnabled(int bToolTipsFlag)
	{
		SetToolTipsEnabled(bToolTipsFlag);
	}

	internal static uint AdGetToolTipDelay()
	{
		return GetToolTipDelay();
	}

	internal static void AdSetToolTipDelay(uint nDelay)
	{
		SetToolTipDelay(nDelay);
	}

	/// <summary>
	/// Returns true when the DLL-entry reason is still uint.MaxValue or when the vcclrit reason has
	/// been set. Otherwise it returns false for a DLL-entry reason of 0 or 1 and true for any other
	/// reason.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Keeps a boxed constant alive and returns 0; cookie is not used.
	/// </summary>
	internal unsafe static int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when aan reports true and im is false, or when aao reports true, ip is false and the
	/// native startup state is still __uninitialized.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		return (aan() && !im) || (aao() && !ip && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	/// <summary>
	/// Each Reset method returns one field to its starting value: 0, false or Undefined.
	/// </summary>
	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetInitializedVtables()
	{
		initializedVtables = b.Progress.State.Undefined;
	}

	internal static void ResetInitializedPerProcess()
	{
		initializedPerProcess = b.Progress.State.Undefined;
	}

	internal static void ResetInitializedPerAppDomain()
	{
		initializedPerAppDomain = b.Progress.State.Undefined;
	}

	internal static void ResetInitializedNative()
	{
		initializedNative = b.Progress.State.Undefined;
	}

	/// <summary>
	/// Stores the stage message that GetHandleString returns for this object while aaq runs.
	/// </summary>
	internal unsafe static void InitializeDefaultAppDomain(b.LanguageSupport* e)
	{
		SetHandleTarget((bf*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		aaq();
	}

	/// <summary>
	/// Stores this stage's message before the unload handler is registered, the same way
	/// InitializeDefaultAppDomain does.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(b.LanguageSupport* e)
	{
		SetHandleTarget((bf*)e, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	/// <summary>
	/// Runs the app-domain exit callbacks. Cleanup calls it after dropping its reference.
	/// </summary>
	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// cookie is not used. Runs _exit_callback and clears im. Only when iu is set does it also run
	/// _cexit and return the native startup state to __uninitialized. ip is cleared in every case
	/// and 0 is returned.
	/// </summary>
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		im = false;
		if (iu)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			iu = false;
		}
		ip = false;
		return 0;
	}

	/// <summary>
	/// Runs at most once: it needs initialized to be non-zero, and only the caller that changes
	/// uninitialized from 0 to 1 proceeds. It then drops one reference from iq, runs the app-domain
	/// exit callbacks, and calls abh only when this was the last reference.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			bool isLastReference = Interlocked.Decrement(ref iq) == 0;
			_app_exit_callback();
			if (isLastReference)
			{
				abh();
			}
		}
	}

	/// <summary>
	/// Undoes the reference taken by Initialize after a failed load. If the undo itself throws,
	/// both exceptions are reported together through ThrowNestedModuleLoadException.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void Cleanup(b.LanguageSupport* e, Exception innerException)
	{
		try
		{
			bool isLastReference = Interlocked.Decrement(ref iq) == 0;
			UninitializeAppDomain();
			if (isLastReference)
			{
				abh();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
	}

	/// <summary>
	/// Takes one reference on iq and runs abe. The increment sits in the finally block of a
	/// constrained region, so a thread abort cannot land between the increment and setting
	/// referenceAdded. Any failure is rethrown as a module load exception carrying the stage
	/// message stored in the handle.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Initialize(b.LanguageSupport* e)
	{
		bool referenceAdded = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Default message; later stages can replace it through SetHandleTarget.
			SetHandleTarget((bf*)e, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref iq);
				referenceAdded = true;
			}
			abe(e);
		}
		catch (Exception ex)
		{
			// When the reference was never taken, Cleanup is skipped so iq is not decremented for
			// it.
			if (referenceAdded)
			{
				Cleanup(e, ex);
			}
			ThrowModuleLoadException(GetHandleString((bf*)e), ex);
		}
	}

	/// <summary>
	/// The first word of the language-support object holds a GCHandle used only for the current
	/// stage message. It is allocated here and freed by DestructLanguageSupport.
	/// </summary>
	internal unsafe static b.LanguageSupport* ConstructLanguageSupport(b.LanguageSupport* e)
	{
		AllocateHandle((bf*)e);
		return e;
	}

	internal unsafe static void DestructLanguageSupport(b.LanguageSupport* e)
	{
		ReleaseHandle((bf*)e);
	}

	[DebuggerStepThrough]
	internal unsafe static bf* AllocateHandle(bf* e)
	{
		// GCHandle.Alloc(null) creates a normal handle with no target, ready for SetHandleTarget.
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(void**)e = handle.ToPointer();
		return e;
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseHandle(bf* e)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Free();
		*(int*)e = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static bf* SetHandleTarget(bf* e, string t)
	{
		GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)e));
		handle.Target = t;
		return e;
	}

	/// <summary>
	/// Returns the message currently stored, which Initialize passes to ThrowModuleLoadException.
	/// </summary>
	internal unsafe static string GetHandleString(bf* e)
	{
		return (string)GCHandle.FromIntPtr(new IntPtr(*(int*)e)).Target;
	}

	/// <summary>
	/// Returns a boxed GCHandle built from lockHandle, or null when none is stored.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(lockHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockInitialized()
	{
		return abt() != null;
	}

	/// <summary>
	/// Creates the lock object on the first reference and resets the count to 0 before incrementing
	/// it, so after n calls lockCount is n.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void AddLockReference()
	{
		if (!IsLockInitialized())
		{
			// lockHandle is cleared first. abs then records the new object, and IsLockInitialized
			// reads it back through abt.
			object lockObject = new object();
			lockHandle = null;
			abs(lockObject);
			lockCount = 0;
		}
		lockCount++;
	}

	/// <summary>
	/// When the lock is not initialized, nothing is entered and false is returned. ReleaseLock
	/// should be called only after a true result.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLock()
	{
		bool acquired = false;
		if (IsLockInitialized())
		{
			Monitor.Enter(abt());
			acquired = true;
		}
		return acquired;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool ReleaseLock()
	{
		bool released = false;
		if (IsLockInitialized())
		{
			Monitor.Exit(abt());
			released = true;
		}
		return released;
	}

	/// <summary>
	/// Adds a reference, then reports whether the lock object now exists.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		AddLockReference();
		return IsLockInitialized();
	}

	/// <summary>
	/// Calls abu when the count reaches 0. Each InitializeLock call needs exactly one matching call
	/// here.
	/// </summary>
	[DebuggerStepThrough]
	internal static void RemoveLockReference()
	{
		lockCount--;
		if (lockCount == 0)
		{
			abu();
		}
	}

	/// <summary>
	/// Allocates 128 bytes for the process exit list, room for 32 four-byte entries. The encoded
	/// start goes into both iz and ja, so the list begins empty with capacity iy of 32. Returns 0
	/// without allocating when the lock cannot be initialized.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			// Only the encoded pointer is kept, so _decode_pointer must be applied before the
			// block is used.
			iz = (delegate*<void>*)_encode_pointer(block.ToPointer());
			ja = iz;
			iy = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Sets up the app-domain list the same way, but returns 1 even when InitializeLock fails; in
	/// that case the list fields are left unchanged.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			IntPtr block = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(block.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// b.ThisModule is a type declared in this module, so its Module gives this module's handle.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(b.ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the value passed in as a metadata token, resolves it to a method in this module, and
	/// returns that method's native function pointer. The int cast keeps only the low 32 bits of
	/// the value.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
