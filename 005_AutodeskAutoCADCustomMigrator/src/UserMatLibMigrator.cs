/*
 * Passes the registry roots and the logger to MatLibMigrator and adds no migration logic of its
 * own.
 */
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Handles the migration operation for user added material library and the profile which it resides in.
    /// </summary>
    public class UserMatLibMigrator : MatLibMigrator
    {
        public UserMatLibMigrator(string srcProductRegRoot, string dstProductRegRoot, IFileLog logger)
            : base(srcProductRegRoot, dstProductRegRoot, logger)
        {
        }
    }
}
