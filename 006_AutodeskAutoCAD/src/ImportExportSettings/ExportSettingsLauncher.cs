/*
 * Runs the settings export into a zip archive. LaunchImp always reports Succeeded, so the real
 * outcome is read from Result (Cancelled, Completed or Failed). ExportCustomizations resets the
 * data file, asks for the networked-files option and the target file name, and creates the zip. It
 * runs optional vertical pre-processing and gathers environment variables, migrates the profile,
 * records the source variables, and adds material libraries and loose files. It then runs vertical
 * post-processing and adds the saved catalog last. The virtual dialog and content hooks let
 * derived launchers change what is asked and what goes into the archive.
 */
using System;
using System.Windows.Forms;
using System.IO;
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.CustomMigrator;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ExportSettingsLauncher : FeatureLauncher
    {
        public enum ExportSettingResult { Cancelled, Completed, Failed }
        private bool SkipAcadCheck { get; set; }
        /// <summary>
        /// This is set only when the export dialog returns OK. It is passed to both ProfileMigrator
        /// and MatLibExporter.
        /// </summary>
        protected bool IncludeNetworkFiles { get; set; }
        /// <summary>
        /// This stays empty until the save dialog returns a name. It is then used to create the
        /// zip, to remember the folder and in the success message.
        /// </summary>
        public string ExportedZIPFileName { get; set; }
        public ExportSettingResult Result { get; set; } 

        private ImportExportSettingsStartupEnvironment StartupEnv 
        {
            get { return base.StartupEnv as ImportExportSettingsStartupEnvironment; }
            set { base.StartupEnv = value; }
        }

        public ExportSettingsLauncher(bool bSkipAcadCheck)
        {
            SkipAcadCheck = bSkipAcadCheck;
            StartupEnv = new ImportExportSettingsStartupEnvironment();
            ExportedZIPFileName = string.Empty;
        }

        #region FeatureLauncher methods
        ///<summary>
        /// Checks to make sure that this feature is safe to launch.
        /// Derived classes should override as needed.
        ///</summary>
        protected override bool CheckPrerequisite()
        {
            // The short-circuit skips the running-process check entirely when SkipAcadCheck is
            // true.
            if( !SkipAcadCheck && !EnsureAutoCADNotRunning() )
            {
                return false;
            }
            if( !EnsureProductRegistryRootKeyExists() )
            {
                return false;
            }
            return true;
        }

        ///<summary>
        /// Where the actual work of the feature gets done.
        /// Derived classes should override as needed.
        ///</summary>
        protected override LaunchResult LaunchImp()
        {
            // Cancellation and caught failures are reported through Result and message boxes, not
            // through this return value.
            ExportCustomizations();
            return LaunchResult.Succeeded;
        }
        #endregion

        private bool EnsureAutoCADNotRunning()
        {
            if (StartupEnv.ProductIsRunning)
            {
                // The localized template receives the product name twice.
                MessageBox.Show(String.Format(LocalResources.GetString("NOTICE_ISRUNNING_IMPORTEXPORT"), StartupEnv.ProductName, StartupEnv.ProductName),
                    StartupEnv.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        private bool EnsureProductRegistryRootKeyExists()
        {
            if( !StartupEnv.ProductRegRootKeyExists )
            {
                ImportExportSettings.LaunchProductFirst(StartupEnv.ThisProduct, MigUtil.GetAppInstallDir(StartupEnv.ProductRegRootKey), true);
                return false;
            }
            return true;
        }

        ///<summary>
        /// Driver function for SaveSettings.
        ///</summary>
        private void ExportCustomizations()
        {
            try
            {   
                // Result starts as Cancelled, so the early returns after the two dialogs leave it
                // Cancelled while the finally still runs.
                Result = ExportSettingResult.Cancelled;
                StartupEnv.Logger.LogXMLInitialize();
                MigUtil.DeleteFile(StartupEnv.DataFile, true);

                StartupEnv.Migrator.GetInstalledAppList(StartupEnv.ProductRegRootKey);

                // Create a new dataFile and prepare it.
                StartupEnv.ThisProduct.m_migrationType = ProductInfo.MigrationType.ExportCfg;
                StartupEnv.ThisProduct.dataFile = new DataFile(StartupEnv.DataFile);
                StartupEnv.ThisProduct.dataFile.SetProductInfo(StartupEnv.ThisProduct);

                // The networked-files choice is asked before the file name, and cancelling either
                // dialog ends the export.
                if (!AskForIncludeNetworkedFilesOption())
                    return;
                if (!AskForExportedZIPFileName(string.Empty))
                    return;

                // The progress form is modeless and is disposed when the using block ends. The
                // DoEvents calls pump messages so it can repaint during this long synchronous work
                // on the UI thread.
                using (ProgressForm pForm = new ProgressForm())
                {
                    pForm.Show();
                    Application.DoEvents();

                    // The chosen folder becomes the initial directory the next time
                    // AskForExportedZIPFileName runs.
                    Autodesk.AutoCAD.ValraTro.Properties.Settings.Default.ExportInitialDirectory = Path.GetDirectoryName(ExportedZIPFileName);

                    // A new ZipInterface is created for each export, and its path is recorded on
                    // ThisProduct so later steps write into the same archive.
                    StartupEnv.ThisProduct.zipInt = new AcZipInterface.ZipInterface();
                    StartupEnv.ThisProduct.zipInt.createZipFile(ExportedZIPFileName);
                    StartupEnv.ThisProduct.m_zipFileName = ExportedZIPFileName;

                    Application.DoEvents();

                    if (StartupEnv.VertManager.IsVerticalMigration)
                    {
                        object[] vArg = new object[] { ExportedZIPFileName, StartupEnv.ThisProduct.m_regRootKey };
                        StartupEnv.VertManager.CallVerticalMigration("ZipPreProcess", vArg);

                        // The vertical call fills this dictionary through the argument array.
                        // StringDictionary stores keys in lower case, so a variable returned as
                        // ABC is added to EnvVars as abc.
                        StringDictionary vEnvvarStr = new StringDictionary();
                        object[] outEnvvar = new object[] { vEnvvarStr };
                        StartupEnv.VertManager.CallVerticalMigration("VerticalEnvironmentVariables", outEnvvar);
                        if (vEnvvarStr.Count > 0)
                        {
                            foreach(string key in vEnvvarStr.Keys)
                            {
                                StartupEnv.ThisProduct.EnvVars.Add(key, vEnvvarStr[key], true);
                            }
                        }
                    }

                    Application.DoEvents();

                    {
                        ProfileMigrator migrator = null;
                        {
                            string migrationConfigurationFile = ProductSpecificFilePaths.Instance.GetProductSpecificFilePath("ValraTro.xml");
                            migrator = new ProfileMigrator(migrationConfigurationFile);
                            migrator.IncludeNetworkedFiles = IncludeNetworkFiles;

                            // Migrate takes the destination info first and ThisProduct second,
                            // which is the reverse of the order Restore uses on import.
                            migrator.Migrate(StartupEnv.Migrator.destProductInfo(), StartupEnv.ThisProduct, StartupEnv.ProductRegRootKey, StartupEnv.Logger);
                            Application.DoEvents();

                            // The source variables are written after Migrate and after the
                            // vertical variables are merged, so the data file records both.
                            StartupEnv.ThisProduct.dataFile.SetSourceVariables(StartupEnv.ThisProduct.EnvVars);

                            Application.DoEvents();

                            // A material-library failure does not fail the export, because
                            // AddMaterialLibrariesToZip discards any exception it catches.
                            AddMaterialLibrariesToZip();
                            AddLooseFilesToZip();

                            // let post process save a copy to the zip file 
                            if (StartupEnv.VertManager.IsVerticalMigration)
                            {
                                StartupEnv.VertManager.CallVerticalMigration("ZipPostProcess", null);
                            }

                            Application.DoEvents();
                    

                            // save the data file
                            StartupEnv.ThisProduct.dataFile.Save();
                            // The catalog is saved and added last, after the vertical
                            // post-process, so it reflects every earlier step.
                            StartupEnv.ThisProduct.zipInt.addFileToZip(StartupEnv.ThisProduct.dataFile.FileName);
                        }
                    }
                }
                // Completed is set only after the using block has closed the progress form.
                Result = ExportSettingResult.Completed;
                ShowSuccessMessageToUser();
            }
            catch (System.SystemException ex)
            {
                // Exceptions not derived from SystemException skip this block and leave Result as
                // Cancelled.
                Result = ExportSettingResult.Failed;
                ShowFailureMessageToUser(ex);
            }
            finally
            {
                // The catalog has already been added to the zip at this point, so deleting the
                // temporary file loses nothing. Closing the zip here finishes the archive on every
                // path.
                MigUtil.DeleteFile(StartupEnv.DataFile, false);
                StartupEnv.Logger.LogXMLFinalize();
                if (StartupEnv.ThisProduct.zipInt != null)
                {
                    StartupEnv.ThisProduct.zipInt.closeZipFile();
                }
                
            }
        }

        protected virtual bool AskForIncludeNetworkedFilesOption()
        {
            // The dialog receives the whole environment. IncludeNetworkFiles changes only when the
            // user presses OK.
            using (ExportDialog exportDialog = new ExportDialog(StartupEnv))
            {
                exportDialog.BodyMessage.Text = String.Format(LocalResources.GetString("EXPORT_SETTINGS_BODY"), StartupEnv.ProductName);
                DialogResult dr = exportDialog.ShowDialog();
                if (dr != System.Windows.Forms.DialogResult.OK)
                    return false;
                else
                    IncludeNetworkFiles = exportDialog.IncludeNetworkedFiles;
            }
            return true;
        }

        protected virtual bool AskForExportedZIPFileName(string dialogTitleOverride)
        {
            SaveFileDialog fileDialog = new SaveFileDialog();
            // The last export folder is used when one has been saved; otherwise the user's
            // Documents folder is used.
            if (Autodesk.AutoCAD.ValraTro.Properties.Settings.Default.ExportInitialDirectory != null
                && Autodesk.AutoCAD.ValraTro.Properties.Settings.Default.ExportInitialDirectory.Length > 0)
                fileDialog.InitialDirectory = Autodesk.AutoCAD.ValraTro.Properties.Settings.Default.ExportInitialDirectory;
            else
                fileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            // CheckFileExists is false so a new archive name can be typed. For example, the
            // default name is the product name followed by the localized body and ".zip".
            fileDialog.CheckFileExists = false;
            fileDialog.Filter = LocalResources.GetString("ZIP_FILEDIALOG_FILTERS");
            fileDialog.FileName = StartupEnv.ProductName + LocalResources.GetString("DEFAULT_EXPORT_FILENAME_BODY") + ".zip";
            if (!string.IsNullOrEmpty(dialogTitleOverride))
            {
                fileDialog.Title = dialogTitleOverride;
            }
            else
            {
                fileDialog.Title = LocalResources.GetString("EXPORT_TITLE");
            }
            // A cancelled dialog or an empty name returns false and leaves ExportedZIPFileName
            // unchanged.
            if (fileDialog.ShowDialog() != DialogResult.OK || Autodesk.AutoCAD.Customization.Util.IsEmpty(fileDialog.FileName))
                return false;
            else
                ExportedZIPFileName = fileDialog.FileName;
            return true;
        }

        protected virtual void AddMaterialLibrariesToZip()
        {
            try
            {
                MatLibExporter matLibExport = new MatLibExporter(StartupEnv.ThisProduct, StartupEnv.Logger);
                matLibExport.Export(IncludeNetworkFiles);
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// The base version adds nothing; it is the hook for derived launchers to add extra files.
        /// </summary>
        protected virtual void AddLooseFilesToZip()
        {
        }

        protected virtual void ShowSuccessMessageToUser()
        {
            // The success message includes the full path of the archive.
            String completeMessage = String.Format(LocalResources.GetString("EXPORT_SUCCESS"), ExportedZIPFileName);
            MessageBox.Show(completeMessage, StartupEnv.ProductName);
        }

        protected virtual void ShowFailureMessageToUser(System.SystemException ex)
        {
            String failMessage = String.Format(LocalResources.GetString("EXPORT_FAILURE"), ex.Message);
            MessageBox.Show(failMessage, StartupEnv.ProductName);
        }
    }
}
