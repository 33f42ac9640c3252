/*
 * Runs the settings import from a zip archive. The base launcher calls CheckPrerequisite and then
 * LaunchImp, which hands off to ImportZip. ImportZip asks the user to confirm and rebuilds a fresh
 * data file. It then reads the archive's catalog to get the product name and check compatibility,
 * restores the registry, graphics and material-library sections, writes a backup zip and finally
 * restores the profiles. Every step reads and changes the same ThisProduct held by StartupEnv.
 * Nested finally blocks close the zip and remove temporary files on every exit path.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using Autodesk.AutoCAD.CustomMigrator;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.ValraTro
{
    public class ImporterLauncher : FeatureLauncher
    {
        private bool SkipAcadCheck
        {
            get;
            set;
        }
        private bool SkipImportConfirmation
        {
            get;
            set;
        }
        /// <summary>
        /// The caller must set this before launching. It feeds the dialog summary, openZipFile, the
        /// missing-catalog message and ThisProduct.m_zipFileName during restore.
        /// </summary>
        protected internal string PathOfFileToImport
        {
            get;
            set;
        }

        /// <summary>
        /// Gives a typed view of the base environment. The cast uses as, so it would yield null for
        /// any other type, but the constructor always stores an
        /// ImportExportSettingsStartupEnvironment.
        /// </summary>
        private ImportExportSettingsStartupEnvironment StartupEnv 
        {
            get { return base.StartupEnv as ImportExportSettingsStartupEnvironment; }
            set { base.StartupEnv = value; }
        }

        public ImporterLauncher(bool bSkipAcadCheck, bool bSkipImportConfirmation)
        {
            SkipAcadCheck = bSkipAcadCheck;
            SkipImportConfirmation = bSkipImportConfirmation;
            StartupEnv = new ImportExportSettingsStartupEnvironment();
        }

        #region FeatureLauncher methods
        ///<summary>
        /// Checks to make sure that this feature is safe to launch.
        /// Derived classes should override as needed.
        ///</summary>
        protected override bool CheckPrerequisite()
        {
            // The && short-circuits, so when SkipAcadCheck is true the running-process check and
            // its message box never happen.
            if (!SkipAcadCheck && !EnsureAutoCADNotRunning())
            {
                return false;
            }
            // A missing per-user root key asks for the product to be launched first, and returning
            // false stops this launch.
            if (!EnsureProductRegistryRootKeyExists())
            {
                return false;
            }
            return true;
        }

        ///<summary>
        /// Where the actual work of the feature gets done.
        /// Derived classes should override as needed.
        ///</summary>
        protected override FeatureLauncher.LaunchResult LaunchImp()
        {
            return ImportZip();
        }
        #endregion

        /// <summary>
        /// Any process matching the product id causes a stop-icon message naming the product and a
        /// false result.
        /// </summary>
        private bool EnsureAutoCADNotRunning()
        {
            if (StartupEnv.ProductIsRunning)
            {
                MessageBox.Show(String.Format(LocalResources.GetString("NOTICE_ISRUNNING_MIGRATE_SETTINGS"), StartupEnv.ProductName),
                    StartupEnv.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        private bool EnsureProductRegistryRootKeyExists()
        {
            if (!StartupEnv.ProductRegRootKeyExists)
            {
                ImportExportSettings.LaunchProductFirst(StartupEnv.ThisProduct, MigUtil.GetAppInstallDir(StartupEnv.ProductRegRootKey), true);
                return false;
            }
            return true;
        }

        ///<summary>
        /// Driver function for import operation.
        ///</summary>
        protected LaunchResult ImportZip()
        {
            // Declining returns before the try is entered, so no log is opened and nothing is
            // deleted.
            if (!SkipImportConfirmation && !AskCfmImportZip(LocalResources.GetString("CFM_IMPORT_ZIP")))
                return LaunchResult.Cancelled; 

            try
            {
                // The outer finally pairs with this call through LogXMLFinalize, so every later
                // exit closes the log, including the cancel at the ISS prompt and the
                // incompatible-archive return.
                StartupEnv.Logger.LogXMLInitialize();
                // Any data file left from an earlier run is removed so the catalog extracted below
                // starts from a clean path.
                MigUtil.DeleteFile(StartupEnv.DataFile, true);

                StartupEnv.Migrator.GetInstalledAppList(StartupEnv.ProductRegRootKey);

                // Create a new dataFile and prepare it.
                StartupEnv.ThisProduct.m_migrationType = ProductInfo.MigrationType.ImportCfg;
                // The data file is bound to StartupEnv.DataFile, the same path the catalog is
                // later extracted over and the outer finally deletes.
                StartupEnv.ThisProduct.dataFile = new DataFile(StartupEnv.DataFile);
                StartupEnv.ThisProduct.dataFile.SetProductInfo(StartupEnv.ThisProduct);

				// Returning here from inside the try still runs the outer finally. The zip has not
				// been opened yet.
				if (!PromptActionForISS(LocalResources.GetString("IMPORT_INVERT_ISS_BODY"), LocalResources.GetString("EXPORT_INVERT_ISS_TITLE")))
					return LaunchResult.Cancelled;

                // re-open the zip file to get its contents. Be sure to close the zip file once done. 
                StartupEnv.ThisProduct.zipInt.openZipFile(PathOfFileToImport);
                // The inner try exists so that closeZipFile runs whether the sections restore, the
                // compatibility check returns early or an importer throws.
                try
                {
                    // get catalog file
                    string spatialCatalogFilename = StartupEnv.DataFile;
                    if (!StartupEnv.ThisProduct.zipInt.extractAndOverwriteFileByName(DataFile.xmlFileName, spatialCatalogFilename))
                        MigUtil.ShowMessageBox(String.Format(LocalResources.GetString("ERROR_ZIPFILE_MISSING_CATALOG"), PathOfFileToImport), LocalResources.GetString("UI_TITLE"));
                    // The reader is opened only to take the product name from the extracted
                    // catalog. It is closed before anything else touches that file.
                    XmlTextReader myReader = new System.Xml.XmlTextReader(spatialCatalogFilename);
                    try
                    {
                        // reclaim the name to just hold Product
                        StartupEnv.ThisProduct.m_productName = DataFileReader.GetProductName(myReader);
                    }
                    finally
                    {
                    myReader.Close();                
                    }
                    StartupEnv.Migrator.LogProductInfo(StartupEnv.ThisProduct);
                    // Compatibility is judged with the product name just read from the archive.
                    // Returning Failed from inside the try runs both finally blocks, so the final
                    // return below is not reached on this path.
                    if (!StartupEnv.Migrator.IsProductCompatible(StartupEnv.ThisProduct, StartupEnv.ProductRegRootKey))
                    {
                        this.ShowZipFileNotCompatibleToUser();
                        return LaunchResult.Failed;
                    }

                    // extract other stuffs
                    // Load Supplemental data if any
                    SupportFileList.xmlSupportFileListNode = StartupEnv.ThisProduct.zipInt.loadFileIntoMem(SupportFileList.xmlFileName);
                    // Load runs only after the node from the zip has been assigned, and the
                    // duplicate list is built after Load.
                    SupportFileList.Load();
                    SupportFileList.CreateDuplicateFileList();

                    // The registry, graphics and material-library sections all follow the same
                    // pattern: load the named XML entry into memory, and when the node is null
                    // skip restoring that section rather than failing the import.
                    RegistryImporter regiImporter = new RegistryImporter(StartupEnv.ThisProduct);
                    XmlNode topLevelRegistryNode = StartupEnv.ThisProduct.zipInt.loadFileIntoMem(RegistryImporter.xmlFileName);
                    if (null != topLevelRegistryNode)
                        regiImporter.restoreFromXmlNode(topLevelRegistryNode);

                    GraphicsSettingsImporter gsImporter = new GraphicsSettingsImporter(StartupEnv.ThisProduct);
                    XmlNode topLevelGraphicsSettingsNode = StartupEnv.ThisProduct.zipInt.loadFileIntoMem(GraphicsSettingsImporter.xmlFileName);
                    if (null != topLevelGraphicsSettingsNode)
                        gsImporter.restoreFromXmlNode(topLevelGraphicsSettingsNode);

                    MatLibImporter mlImporter = new MatLibImporter(StartupEnv.ThisProduct);
                    XmlNode topLevelMatLibsNode = StartupEnv.ThisProduct.zipInt.loadFileIntoMem(MatLibImporter.xmlFileName);
                    if (null != topLevelMatLibsNode)
                        mlImporter.restoreFromXmlNode(topLevelMatLibsNode);
                }
                finally
                {
                    if (null != StartupEnv.ThisProduct.zipInt)
                        StartupEnv.ThisProduct.zipInt.closeZipFile();
                }

                // create backup zip file
                BackupZipFile();

                // This runs only after the zip is closed and the backup is written. Profiles are
                // restored against the destination product info held by the migrator.
                RestoreSettingsFromZip(StartupEnv.Migrator.destProductInfo());
                ShowSuccessMessageToUser();
                return FeatureLauncher.LaunchResult.Succeeded;
            }
            catch (System.SystemException ex)
            {
                // Only SystemException-derived errors are caught. Execution then passes through
                // the finally to the Failed return, while any other exception type propagates
                // after the finally runs.
                ShowFailureMessageToUser(ex);
            }
            finally
            {
                // Cleanup deletes the temporary catalog, finalizes the log and removes the
                // extraction folder on success, failure and early return alike.
                MigUtil.DeleteFile(StartupEnv.DataFile, false);
                StartupEnv.Logger.LogXMLFinalize();
                MigUtil.DeleteFolderByPath(StartupEnv.ThisProduct.m_extractDir);
            }
            return LaunchResult.Failed;
        }

        /// <summary>
        /// The name comes from ImportExportSettings.GetBackupFileName and is passed to
        /// sendZipFileToBackup.
        /// </summary>
        private void BackupZipFile()
        {
            string filePath = ImportExportSettings.GetBackupFileName();
            sendZipFileToBackup(filePath);
        }

        /// <summary>
        /// The ProfileMigrator is configured from the product-specific copy of m_configFilename.
        /// ThisProduct carries the chosen archive path into Restore, which takes the source product
        /// before the destination.
        /// </summary>
        private void RestoreSettingsFromZip(ProductInfo newProduct)
        {
            // use the migration app data xml file to import custom.ini and acad.lsp
            ProfileMigrator profileMigrator = new ProfileMigrator(ProductSpecificFilePaths.Instance.GetProductSpecificFilePath(m_configFilename));

            StartupEnv.ThisProduct.m_zipFileName = this.PathOfFileToImport;
            // Run the migration in restore mode
            profileMigrator.Restore(StartupEnv.ThisProduct, newProduct, StartupEnv.ProductRegRootKey, StartupEnv.Logger);
        }

        ///<summary>
        /// Ask user to confirm the upload operation.
        ///</summary>
        private bool AskCfmImportZip(string strBody)
        {
            // The archive summary is filled in only when the file exists; otherwise the dialog
            // shows just the body text. Only OK counts as confirmation.
            ImportDialog importDialog = new ImportDialog();
            importDialog.BodyMessage.Text = strBody;
            if (File.Exists(this.PathOfFileToImport))
            {
                importDialog.BasicInfo.ZIPFileFullName = this.PathOfFileToImport;
                // Passing BasicInfo by ref lets the summary call fill the dialog's info in place.
                ImportExportSettings.GetZipFileSummaryInformation(this.PathOfFileToImport, ref importDialog.BasicInfo);
            }
                          
            
            DialogResult dr = importDialog.ShowDialog();
            if (dr == DialogResult.OK)
                return true;
            else
                return false;
        }

        ///<summary>
        /// Notify user that migration is complete
        ///</summary>
        private void ShowSuccessMessageToUser()
        {
            String completeMessage = LocalResources.GetString("IMPORT_COMPLETE");
            MessageBox.Show(completeMessage, StartupEnv.ProductName);
        }

        private void ShowFailureMessageToUser(System.SystemException ex)
        {
            String failMessage = LocalResources.GetString("IMPORT_FAILURE");
            // The exception text is placed on its own line beneath the localized failure message.
            failMessage += System.Environment.NewLine + ex.Message;
            MessageBox.Show(failMessage, StartupEnv.ProductName);
        }

        private void ShowZipFileNotCompatibleToUser()
        {
            // The localized template receives the product name as its single argument.
            String message = String.Format(
                LocalResources.GetString("IMPORT_ZIPINCOMPATIBLE"),
                StartupEnv.ProductName
            );
            MessageBox.Show(message, StartupEnv.ProductName);
        }
    }
}
