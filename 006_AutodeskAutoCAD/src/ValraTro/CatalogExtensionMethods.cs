/*
 * Helpers for the catalog code: canonical ID text for GUID-keyed tables, a test for catalog items
 * that hold other items, and path clean-up and expansion.
 */
using System;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    public static class CatalogExtensionMethods
    {
        public static string ToLowerString(this Guid guid)
        {
            // CatalogHelper builds and queries its ID tables with this text, so keys on both sides
            // must come from here to match.
            return guid.ToString().ToLower();
        }

        public static bool IsContainer(this CatalogItem item)
        {
            return item is Catalog
                || item is Category
                || item is Package
                || item is Palette;
        }

        public static string PurgePath(this string strPath)
        {
            // Only one trailing backslash is removed: "C:\a\\" becomes "C:\a\".
            if (strPath.EndsWith(@"\"))
            {
                return strPath.Substring(0, strPath.Length - 1);
            }
            return strPath;
        }

        public static string Expand(this string strPath, ProductInfo pi)
        {
            return pi.EnvVars.Expand(strPath);
        }
    }
}
