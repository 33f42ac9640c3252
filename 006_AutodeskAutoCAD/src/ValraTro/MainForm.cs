/*
 * The migration window (written for the build; defined nowhere else). It lists the earlier releases of
 * the product that this user has run; Migrate takes the chosen one's settings over: its profiles (by the
 * rules file), its customized linetype, hatch pattern and command alias files (merged into the files of
 * the same name), its favourite material library and its tool palettes, then marks the product migrated.
 * The catalog migrators reach the running migration through _theForm.Migrator.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    public class MainForm : Form
    {
        public static MainForm _theForm;

        public Migrator Migrator { get; private set; }

        private readonly MigrationStartupEnvironment environment;
        private readonly bool skipAcadCheck;
        private readonly ListBox releases;
        private readonly Button migrate;

        public MainForm(MigrationStartupEnvironment env, bool bSkipAcadCheck)
        {
            _theForm = this;
            environment = env;
            skipAcadCheck = bSkipAcadCheck;
            Migrator = new Migrator();

            Text = LocalResources.GetString("MIGRATE_TITLE");
            ClientSize = new Size(380, 220);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            var label = new Label { Location = new Point(12, 12), Size = new Size(356, 20) };
            releases = new ListBox { Name = "releases", Location = new Point(12, 36), Size = new Size(356, 130) };
            migrate = new Button { Name = "migrate", Text = LocalResources.GetString("MIGRATE_BUTTON"), Location = new Point(196, 180) };
            var cancel = new Button { Name = "cancel", Text = LocalResources.GetString("CANCEL"), DialogResult = DialogResult.Cancel, Location = new Point(284, 180) };
            migrate.Click += (s, e) => { MigrateFrom((ProductInfo)releases.SelectedItem); Close(); };
            cancel.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { label, releases, migrate, cancel });
            AcceptButton = migrate;
            CancelButton = cancel;

            ArrayList found = Migrator.GetInstalledAppList(env.ProductRegRootKey) ?? new ArrayList();
            foreach (ProductInfo release in found)
                releases.Items.Add(release);
            label.Text = LocalResources.GetString(found.Count > 0 ? "MIGRATE_SELECT" : "MIGRATE_NONE_FOUND");
            migrate.Enabled = found.Count > 0;
            if (found.Count > 0)
                releases.SelectedIndex = 0;
        }

        /// <summary>Takes the settings of the earlier release over into this product and marks it migrated.</summary>
        public void MigrateFrom(ProductInfo source)
        {
            Migrator.SourceProdInfo = source;
            ProductInfo target = Migrator.destProductInfo();
            FileLogger logger = environment.Logger;
            logger.LogXMLInitialize();
            try
            {
                var profileMigrator = new ProfileMigrator(ProductSpecificFilePaths.Instance.GetProductSpecificFilePath("ValraTro.xml"));
                if (!profileMigrator.Migrate(source, target, environment.ProductRegRootKey, logger))
                    return;
                Step(logger, () => MigrateSupportFiles(source, target, logger));
                Step(logger, () => new MyFavMatLibMigrator(source.m_regRootKey, target.m_regRootKey, logger).Migrate());
                Step(logger, () => MigrateToolPalettes(profileMigrator, logger));
                Migrator.SetHasMigrated(Migrator, (int)MigrationCodes.Migrate);
            }
            finally
            {
                logger.LogXMLFinalize();
            }
        }

        /// <summary>A failed step is logged; the other steps still run.</summary>
        private static void Step(FileLogger logger, Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                string message = string.Format(LocalResources.GetString("ERROR_UNKNOWN"), e.Message);
                logger.LogXMLElement(LogOperation.Error, LogCategory.Exception, message);
                logger.Log2File(message);
                Migrator.m_bErrors = true;
            }
        }

        /// <summary>Merges the source's .lin, .pat and .pgp files into the target's files of the same name (copies those it lacks).</summary>
        private static void MigrateSupportFiles(ProductInfo source, ProductInfo target, FileLogger logger)
        {
            string sourceSupport = Path.Combine(MigUtil.GetRoamableRootFolder(source.m_regRootKey), "Support");
            string targetSupport = Path.Combine(MigUtil.GetRoamableRootFolder(target.m_regRootKey), "Support");
            if (!Directory.Exists(sourceSupport))
                return;
            var migrators = new FileMigrator[] { new LINFileMigrator(), new PATFileMigrator(), new PGPFileMigrator() };
            var patterns = new[] { "*.lin", "*.pat", "*.pgp" };
            for (int i = 0; i < patterns.Length; i++)
            {
                foreach (string file in Directory.GetFiles(sourceSupport, patterns[i]))
                {
                    string targetFile = Path.Combine(targetSupport, Path.GetFileName(file));
                    if (File.Exists(targetFile))
                        migrators[i].MigrateFile(file, targetFile);
                    else
                        CachedFileCopier.Copy(file, targetFile);
                    string message = string.Format(LocalResources.GetString("COPY_SUMMARY"), file, targetFile);
                    logger.LogXMLElement(LogOperation.Copy, LogCategory.FileCopy, message);
                    logger.Log2File(message);
                }
            }
        }

        /// <summary>Migrates the tool palettes of every source profile that the target now has.</summary>
        private void MigrateToolPalettes(ProfileMigrator profileMigrator, FileLogger logger)
        {
            ProductInfo target = Migrator.destProductInfo();
            CatalogMigrator.SetVersionInfo((int)Math.Floor(target.m_dVersion), (int)Math.Round((target.m_dVersion % 1) * 10));
            var paletteMigrator = new ToolPaletteMigrator(logger);
            foreach (string profile in ProfileUtil.GetProfiles(Migrator.SourceProdInfo.m_regRootKey))
            {
                using (var sourceGeneral = Migrator.GetProfileGeneralRegKey(Migrator.SourceProdInfo.m_regRootKey, profile, false))
                using (var targetGeneral = Migrator.GetProfileGeneralRegKey(target.m_regRootKey, profile, false))
                {
                    if (sourceGeneral == null || targetGeneral == null)
                        continue;
                }
                paletteMigrator.Migrate(profile, profileMigrator);
            }
        }
    }
}
