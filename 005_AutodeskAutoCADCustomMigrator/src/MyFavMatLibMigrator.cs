/*
 * Moves the favorites material library to the newer release. Migrate looks up the source path
 * under the old release's registry root and the default target path for the new one. It logs both
 * and stores them in the result, even when nothing is migrated. Only when the source file exists
 * does it copy it with overwrite and point the target registry at the copy.
 */
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Handles the migration operation for myfavorites materail library.
    /// </summary>
    public class MyFavMatLibMigrator : MatLibMigrator
    {
        // Determine whether its possible to migrate the matlib
        public static bool IsMigratable(string productRegRoot)
        {
            string matLib = MatLibUtil.GetMyFavMatLib(productRegRoot);
            if (string.IsNullOrEmpty(matLib) || !File.Exists(matLib))
                return false;

            return true;
        }

        public MyFavMatLibMigrator(string srcProductRegRoot, string dstProductRegRoot, IFileLog logger)
            : base(srcProductRegRoot, dstProductRegRoot, logger)
        {
        }

        /// <summary>
        /// Copy myfavorites materail library from previous release to current release.
        /// </summary>
        public MatLibMigrationResult Migrate()
        {
            MatLibMigrationResult result = new MatLibMigrationResult();

            // Migrate MyFavMatLib
            string srcMyfavMatLib = MatLibUtil.GetMyFavMatLib(SrcProductRegRoot);
            string dstMyfavMatLib = MatLibUtil.GetDefaultMyFavoriteMatLib(TargetProductRegRoot);
            LogHelper.LogMessage("Source favorite material libarary: {0}.", srcMyfavMatLib);
            LogHelper.LogMessage("Target favorite material libarary: {0}.", dstMyfavMatLib);
            result.SourceLib = srcMyfavMatLib;
            result.TargetLib = dstMyfavMatLib;

            if (IsMigratable(SrcProductRegRoot))
            {
                // Copy to target release
                CachedFileCopier.Copy(srcMyfavMatLib, dstMyfavMatLib, true);

                // Verify result, throw exception if operation failed
                MigUtil.Verify(MatLibUtil.SetMyFavoriteMatLibInRegistry(TargetProductRegRoot, dstMyfavMatLib));

                // Reached only when the copy and the verification did not throw.
                result.IsMigrated = true;
            }

            return result;
        }
    }
}
