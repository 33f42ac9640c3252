/*
 * Starts GDI+ through P/Invoke and later shuts it down with the token that GdiplusStartup
 * returned. InitializeGdiplus stores that token in m_gdiToken. FinalizeGdiplus, and Dispose
 * through it, release the token once and reset it to zero, so repeated disposal is harmless. Call
 * InitializeGdiplus at most once before each shutdown, since a second call replaces the stored
 * token.
 */
using System;
using System.Runtime.InteropServices;

namespace Autodesk.AutoCAD.ValraTro
{
    public class GdiplusInitializer : IDisposable
    {
        #region Plinvoke interface
        [DllImport("gdiplus.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int GdiplusStartup(out IntPtr token, ref GdiplusStartupInput input, out GdiplusStartupOutput output);

        [DllImport("gdiplus.dll", SetLastError = true)]
        private static extern void GdiplusShutdown(IntPtr token);
        #endregion

        #region Structures
        /// <summary>
        /// Field order follows the native startup input layout; the two flags marshal as 4-byte
        /// Win32 BOOLs.
        /// </summary>
        private struct GdiplusStartupInput
        {
            public int GdiplusVersion;
            public IntPtr DebugEventCallback;
            [MarshalAs(UnmanagedType.Bool)]
            public bool SuppressBackgroundThread;
            [MarshalAs(UnmanagedType.Bool)]
            public bool SuppressExternalCodecs;

            public static GdiplusStartupInput Create()
            {
                GdiplusStartupInput input = new GdiplusStartupInput();
                input.GdiplusVersion = 1;
                input.DebugEventCallback = IntPtr.Zero;
                // Leaving the background thread unsuppressed lets GDI+ run its own thread, so the
                // hook and unhook outputs need not be called.
                input.SuppressBackgroundThread = false;
                input.SuppressExternalCodecs = false;
                return input;
            }
        }

        /// <summary>
        /// Filled by GdiplusStartup; its hook and unhook pointers are not used here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class GdiplusStartupOutput
        {
            public IntPtr hook = IntPtr.Zero;
            public IntPtr unhook = IntPtr.Zero;
        }
        #endregion

        #region Enumerations
        /// <summary>
        /// Mirrors the GDI+ Status return codes so the int result can be compared by name; only Ok
        /// is checked.
        /// </summary>
        [Flags]
        private enum Status
        {
            Ok = 0,
            GenericError = 1,
            InvalidParameter = 2,
            OutOfMemory = 3,
            ObjectBusy = 4,
            InsufficientBuffer = 5,
            NotImplemented = 6,
            Win32Error = 7,
            WrongState = 8,
            Aborted = 9,
            FileNotFound = 10,
            ValueOverflow = 11,
            AccessDenied = 12,
            UnknownImageFormat = 13,
            FontFamilyNotFound = 14,
            FontStyleNotFound = 15,
            NotTrueTypeFont = 16,
            UnsupportedGdiplusVersion = 17,
            GdiplusNotInitialized = 18,
            PropertyNotFound = 19,
            PropertyNotSupported = 20,
            ProfileNotFound = 21
        };
        #endregion

        #region Members

        /// <summary>
        /// Token from GdiplusStartup; zero means this object has not started GDI+.
        /// </summary>
        IntPtr m_gdiToken = IntPtr.Zero;

        #endregion

        #region Methods

        public bool InitializeGdiplus()
        {
            GdiplusStartupInput input = GdiplusStartupInput.Create();
            GdiplusStartupOutput output = null;

            // Any status other than Ok gives false.
            Status status = (Status)GdiplusStartup(out m_gdiToken, ref input, out output);

            if (status == Status.Ok)
            {
                return true;
            }
            return false;
        }

        public void FinalizeGdiplus()
        {
            // The zero check makes shutdown run at most once per startup.
            if (IntPtr.Zero != m_gdiToken)
            {
                GdiplusShutdown(m_gdiToken);
                m_gdiToken = IntPtr.Zero;
            }
        }

        public void Dispose()
        {
            this.FinalizeGdiplus();
        }
        #endregion
    }
}
