/*
 * Start-up environment of the export and import launchers (written for the build; defined nowhere
 * else): besides the product and its folders it holds the migration log, the exchange data file's
 * path, the Migrator that finds the installed product and the vertical-product hook.
 */
using System.IO;
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ImportExportSettingsStartupEnvironment : StartupEnvironment
    {
        public FileLogger Logger { get; set; }
        public Migrator Migrator { get; private set; }
        public VerticalMigratorManager VertManager { get; private set; }

        /// <summary>The exchange data file, in the migration folder.</summary>
        public string DataFile
        {
            get { return Path.Combine(MigrationFolder, "MigrationDataFile.xml"); }
        }

        public ImportExportSettingsStartupEnvironment()
        {
            Migrator = new Migrator();
            VertManager = VerticalMigratorManager.GetManager();
        }

        public override void BuildEnvironment()
        {
            base.BuildEnvironment();
            Logger = new MigrationLogger(MigrationFolder);
        }
    }
}
