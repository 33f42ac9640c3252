// Low-level helpers of LookupGrid, written from their callers: the screen device-context calls used
// to draw a dragged column header, and row-height access of the DataGrid.
using System;
using System.Drawing;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>
    /// gdi32 calls on Windows. Elsewhere (Mono) gdi32 does not exist: CreateDC hands out the screen's
    /// graphics handle, which Graphics.FromHdc accepts there, and BitBlt draws nothing, so a column
    /// drag still moves the column, only without its floating image.
    /// </summary>
    internal static class WinGDI
    {
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private static Graphics sScreen;

        public static IntPtr CreateDC(string driver, string device, string output, IntPtr initData)
        {
            if (IsWindows)
            {
                return NativeCreateDC(driver, device, output, initData);
            }
            sScreen = Graphics.FromHwnd(IntPtr.Zero);
            return sScreen.GetHdc();
        }

        public static bool DeleteDC(IntPtr hdc)
        {
            if (IsWindows)
            {
                return NativeDeleteDC(hdc);
            }
            if (sScreen != null)
            {
                sScreen.ReleaseHdc(hdc);
                sScreen.Dispose();
                sScreen = null;
            }
            return true;
        }

        public static bool BitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop)
        {
            return IsWindows && NativeBitBlt(hdcDest, x, y, width, height, hdcSrc, xSrc, ySrc, rop);
        }

        [DllImport("gdi32.dll", EntryPoint = "CreateDC", CharSet = CharSet.Auto)]
        private static extern IntPtr NativeCreateDC(string driver, string device, string output, IntPtr initData);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC")]
        private static extern bool NativeDeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt")]
        private static extern bool NativeBitBlt(IntPtr hdcDest, int x, int y, int width, int height, IntPtr hdcSrc, int xSrc, int ySrc, int rop);
    }

    /// <summary>
    /// Reads and writes the height of one DataGrid row. The grid keeps its row objects internally
    /// (the DataGridRows property, whose rows have a Height), so this reaches them by reflection.
    /// </summary>
    internal class RowHeightSetter
    {
        private static readonly PropertyInfo sRows = typeof(DataGrid).GetProperty("DataGridRows", BindingFlags.Instance | BindingFlags.NonPublic);
        private readonly DataGrid mGrid;

        public RowHeightSetter(DataGrid grid)
        {
            mGrid = grid;
        }

        public int this[int row]
        {
            get
            {
                object r = GetRow(row);
                return r == null ? mGrid.PreferredRowHeight : (int)HeightOf(r).GetValue(r, null);
            }
            set
            {
                object r = GetRow(row);
                if (r != null)
                {
                    HeightOf(r).SetValue(r, value, null);
                    mGrid.Invalidate();
                }
            }
        }

        private object GetRow(int row)
        {
            Array rows = sRows == null ? null : sRows.GetValue(mGrid, null) as Array;
            return rows != null && row >= 0 && row < rows.Length ? rows.GetValue(row) : null;
        }

        private static PropertyInfo HeightOf(object row)
        {
            return row.GetType().GetProperty("Height", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }
    }
}
