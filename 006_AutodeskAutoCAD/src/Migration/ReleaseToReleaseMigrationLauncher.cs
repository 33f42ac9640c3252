/*
 * Decides whether the release-to-release migration may start and then starts it. Prerequisites are
 * checked first: the old product must not be running, unless that check is skipped, and its
 * registry root key must exist. Each failed check shows a message box and returns false. In
 * skip-check mode, once the startup environment is built, the process variable
 * ValraTro_SuppressMigration can switch the run into suppression. LaunchImp then either records
 * the suppression and returns, or shows MainForm after an optional confirmation when a migration
 * has already happened.
 */
using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.CustomMigrator;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Text;
using System.Security;
using System.Xml.XPath;
using System.Xml.Schema;

namespace Autodesk.AutoCAD.Migration
{
    public class ReleaseToReleaseMigrationLauncher : FeatureLauncher
    {
        // data
        private bool SkipAcadCheck { get; set; }
        private bool SuppressMigration { get; set; }
        /// <summary>
        /// The base property holds the environment, and the "as" cast yields null if it holds
        /// another type, so everything here relies on the constructor's assignment.
        /// </summary>
        private MigrationStartupEnvironment StartupEnv
        {
            get { return base.StartupEnv as MigrationStartupEnvironment; }
            set { base.StartupEnv = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bSkipAcadCheck">
        /// boolean value to indicate whether or not to skip checking to 
        /// ensure old product isn't currently running. Useful for the out-of-process situation
        /// whereby the ValraTro is executed right before starting AutoCAD.</param>
        public ReleaseToReleaseMigrationLauncher(bool bSkipAcadCheck)
        {
            SkipAcadCheck = bSkipAcadCheck;
            // Every prerequisite check and LaunchImp reads product data through this instance.
            StartupEnv = new MigrationStartupEnvironment();
            SuppressMigration = false;
        }

        protected override bool CheckPrerequisite()
        {
            if ((!SkipAcadCheck) && (!EnsureAutoCADNotRunning())) //won't call EnsureAutoCADNotRunning() if SkipAcad is true.
                return false;

            // This check runs in both modes, including when the running-product check is skipped.
            if (!EnsureProductRegistryRootKeyExists())
                return false;

            return true;
        }

        protected override void OnStartUpEnvironmentBuilt()
        {
            base.OnStartUpEnvironmentBuilt();
            // check whether or not to suppress migration if in command-line + internal mode
            if (SkipAcadCheck)
            {
                // Only the exact lowercase string "true" sets the flag; an unset variable (null)
                // or "True" leaves migration enabled.
                string cacheSuppressMigration = Environment.GetEnvironmentVariable("ValraTro_SuppressMigration", EnvironmentVariableTarget.Process);
                if (cacheSuppressMigration == "true")
                {
                    SuppressMigration = true;
                }
            }
        }

        protected override LaunchResult LaunchImp()
        {
            if (SuppressMigration)
            {
                // Suppression is recorded against the product's registry root and reported as
                // success without showing any UI.
                Migrator.SetMigrationSuppressed(StartupEnv.ProductRegRootKey);
                return LaunchResult.Succeeded;
            }

            #region Prompt the user if we have already migrated before
            const string msg1 = "NOTICE_ALREADYRUN";
            if (Migrator.HasMigrated(StartupEnv.ProductRegRootKey))
            {
                // Any answer other than OK ends the launch as Succeeded, not as a failure, so
                // declining a repeat migration is treated as a normal exit.
                if (MigratorMessageBox.Show(
                    string.Format(LocalResources.GetString(msg1), StartupEnv.ThisProduct.m_productName),
                    LocalResources.GetString("NOTICE_WARNING"), LocalResources.GetString("UI_TITLE")) 
                    != DialogResult.OK)
                {
                    return LaunchResult.Succeeded;
                }
            }
            #endregion

            // Application.Run blocks until MainForm closes, and the result is Succeeded whatever
            // happened in the form.
            Application.Run(new MainForm(StartupEnv, SkipAcadCheck));
            return LaunchResult.Succeeded;
        }

        private bool EnsureAutoCADNotRunning()
        {
            if (StartupEnv.ProductIsRunning)
            {
                MessageBox.Show(
                    string.Format(LocalResources.GetString("NOTICE_ISRUNNING"), StartupEnv.ProductName),
                    LocalResources.GetString("UI_TITLE"), 
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }

        private bool EnsureProductRegistryRootKeyExists()
        {
            if (!StartupEnv.ProductRegRootKeyExists)
            {
                MessageBox.Show(
                    string.Format(LocalResources.GetString("NOTICE_PRODUCT_MUST_BE_RUN"), StartupEnv.ProductName),
                    LocalResources.GetString("UI_TITLE"), 
                    MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }
    }
}
