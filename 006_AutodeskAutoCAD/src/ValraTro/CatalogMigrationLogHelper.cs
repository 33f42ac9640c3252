/*
 * Log helper of the catalog migrators (written for the build; defined nowhere else): LogHelper's
 * messages plus logged exceptions.
 */
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    public class CatalogMigrationLogHelper : LogHelper
    {
        public CatalogMigrationLogHelper(IFileLog logger)
            : base(logger)
        {
        }

        public void LogException(string message, params object[] args)
        {
            Logger.LogXMLElement(LogOperation.Error, LogCategory.Exception, FormatString(message, args));
        }
    }
}
