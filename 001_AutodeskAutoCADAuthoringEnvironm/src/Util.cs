// The part's small helpers: profile registry path, null test, tolerant compare, registry value names,
// and the list view sorter of AddParameterDialog. Written from their callers.
using System;
using System.Collections;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    internal static class Util
    {
        /// <summary>Registry path of the current profile under the product's user root: ...\Profiles\&lt;CPROFILE&gt;.</summary>
        public static string GetProfileKey()
        {
            string key = HostApplicationServices.Current.UserRegistryProductRootKey;
            key += "\\Profiles\\";
            key += (string)Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CPROFILE");
            return key;
        }

        /// <summary>True for null and DBNull.</summary>
        public static bool IsNull(object value)
        {
            return value == null || value == DBNull.Value;
        }

        /// <summary>Equal within 1e-10, relative to the larger magnitude when that exceeds 1.</summary>
        public static bool FuzzEqual(double a, double b)
        {
            double scale = Math.Max(1.0, Math.Max(Math.Abs(a), Math.Abs(b)));
            return Math.Abs(a - b) <= 1e-10 * scale;
        }
    }

    /// <summary>Names of the registry keys and values the dialogs keep their settings under.</summary>
    internal static class RegistryKeys
    {
        public static string Dialogs = "Dialogs";
        public static string DialogRectangle = "DialogRectangle";
        public static string ColumnWidths = "ColumnWidths";
    }

    /// <summary>Orders list view items by the text of one column; starts on no column so the first click sorts ascending.</summary>
    internal class ListViewItemComparer : IComparer
    {
        public int ColumnIndex { get; set; } = -1;
        public SortOrder SortOrder { get; set; } = SortOrder.None;

        public int Compare(object x, object y)
        {
            ListViewItem a = (ListViewItem)x;
            ListViewItem b = (ListViewItem)y;
            int col = ColumnIndex < 0 ? 0 : ColumnIndex;
            string sa = col < a.SubItems.Count ? a.SubItems[col].Text : string.Empty;
            string sb = col < b.SubItems.Count ? b.SubItems[col].Text : string.Empty;
            int result = string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase);
            return SortOrder == SortOrder.Descending ? -result : result;
        }
    }
}
