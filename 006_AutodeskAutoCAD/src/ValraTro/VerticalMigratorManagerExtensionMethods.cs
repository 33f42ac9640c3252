//AutoCAD Namespaces
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    internal static class VerticalMigratorManagerExtensionMethods
    {
        /// <summary>
        /// Calls the vertical's SupportToolPaletteMigration by name. Returns false when the call
        /// reports failure, otherwise the returned object cast to bool, which throws if that object
        /// is not a bool.
        /// </summary>
        public static bool SupportToolPaletteMigration(this VerticalMigratorManager verMgr)
        {
            object result = false;
            if (!verMgr.CallVerticalMigration("SupportToolPaletteMigration", null, ref result))
            {
                return false;
            }
            return (bool)result;
        }

        /// <summary>
        /// Passes the logger as the only argument. The call's success flag is ignored, so null
        /// comes back both on failure and when the result is not a ToolPaletteMigrator.
        /// </summary>
        public static ToolPaletteMigrator GetToolPaletteMigrator(this VerticalMigratorManager verMgr, IFileLog logger)
        {
            object result = null;
            object[] args = new object[] { logger };
            verMgr.CallVerticalMigration("GetToolPaletteMigrator", args, ref result);
            return result as ToolPaletteMigrator;
        }

        public static bool SupportContentCatalogMigration(this VerticalMigratorManager verMgr)
        {
            object result = false;
            if (!verMgr.CallVerticalMigration("SupportContentCatalogMigration", null, ref result))
            {
                return false;
            }
            return (bool)result;
        }

        /// <summary>
        /// Same pattern, keyed by GetContentCatalogMigrator; its result is also returned as a
        /// ToolPaletteMigrator.
        /// </summary>
        public static ToolPaletteMigrator GetContentCatalogMigrator(this VerticalMigratorManager verMgr, IFileLog logger)
        {
            object result = null;
            object[] args = new object[] { logger };
            verMgr.CallVerticalMigration("GetContentCatalogMigrator", args, ref result);
            return result as ToolPaletteMigrator;
        }
    }
}
