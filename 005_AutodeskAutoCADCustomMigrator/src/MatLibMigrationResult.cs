/*
 * A plain result record. IsMigrated starts false, and MyFavMatLibMigrator sets it true only after
 * both the copy and the registry update complete.
 */
namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Represents the result of a material library migration operation: the source and target library
    /// and whether the file migration operation succeeded
    /// </summary>
    public class MatLibMigrationResult
    {
        public bool IsMigrated { get; set; }

        public string SourceLib { get; set; }

        public string TargetLib { get; set; }

        public MatLibMigrationResult()
        {
            IsMigrated = false;
        }
    }
}
