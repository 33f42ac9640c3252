/*
 * Declares fixed-size value types that let managed code hold native C++ objects by value as opaque
 * blocks of bytes. NativeCppClass marks each type as unmanaged, and the StructLayout Size sets the
 * bytes it occupies. The single private field is never read; its type gives 4- or 8-byte
 * alignment. UnsafeValueType marks a type as holding an unmanaged buffer that could overflow, so
 * the runtime adds overrun checks when such a value sits on the stack.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


[StructLayout(LayoutKind.Sequential, Size = 20)]
[NativeCppClass]
struct NativeLayout20
{
    private Int32 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass]
struct NativeLayout36
{
    private Int32 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 33)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout33
{
    private Int64 _data;
}

/// <summary>
/// NativeLayout44Alt and NativeLayout44 have the same size but differ in field type, and so in
/// alignment, and in UnsafeValueType, so they are not interchangeable.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
struct NativeLayout44Alt
{
    private Int32 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 41)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout41
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 115)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout115
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
struct NativeLayout28
{
    private Int32 _data;
}


[StructLayout(LayoutKind.Sequential, Size = 68)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout68
{
    private Int64 _data;
}
[StructLayout(LayoutKind.Sequential, Size = 69)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout69
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout44
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 46)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout46
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout48
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout47
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 49)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout49
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 51)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout51
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 50)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout50
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 74)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout74
{
    private Int64 _data;
}

[StructLayout(LayoutKind.Sequential, Size = 75)]
[NativeCppClass]
[UnsafeValueType]
struct NativeLayout75
{
    private Int64 _data;
}
