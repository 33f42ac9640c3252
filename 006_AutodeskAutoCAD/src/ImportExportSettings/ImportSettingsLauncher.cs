/*
 * Imports settings from a user-chosen zip package into the installed product.
 * FeatureLauncher.Launch calls CheckPrerequisite first, which fails if the product is running or
 * has no registry root key. It then calls LaunchImp, which runs ImportCustomizations. That method
 * extracts the package and rejects it unless its product id, tag, version and language match the
 * destination. It then migrates profiles, copies loose files and imports material libraries, and
 * finally shows a result dialog. State is shared through StartupEnv.ThisProduct (zip interface,
 * extract folder, data file) and through ProfileMigrator. Failures inside these steps set the
 * static Migrator.m_bErrors instead of stopping the import.
 */
using Autodesk.AutoCAD.ValraTro;
using Autodesk.AutoCAD.AcZipInterface;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Customization;
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Windows.Forms;

namespace Autodesk.AutoCAD.ImportExportSettings
{
    public class ImportSettingsLauncher : FeatureLauncher
    {
        /// <summary>
        /// When true, CheckPrerequisite skips the running-product test but still requires the
        /// registry root key.
        /// </summary>
        private bool SkipAcadCheck { get; set; }
        
        /// <summary>
        /// Hides the base property with a typed view. The setter stores into the base property, so
        /// FeatureLauncher.Launch works on the same object. The "as" cast gives null if the base
        /// holds another environment type.
        /// </summary>
        private new ImportExportSettingsStartupEnvironment StartupEnv
        {
            get { return base.StartupEnv as ImportExportSettingsStartupEnvironment; }
            set { base.StartupEnv = value; }
        }

        /// <summary>
        /// Null until ImportCustomizations creates it inside its try block; ImportLooseFiles calls
        /// TranslateFilePath on it, so it must run after that point.
        /// </summary>
        private ProfileMigrator ProfileMigrator { get; set; }

        public ImportSettingsLauncher(bool bSkipAcadCheck)
        {
            SkipAcadCheck = bSkipAcadCheck;

            // The environment must exist before Launch, because Launch calls
            // StartupEnv.LoadAndValidate first.
            StartupEnv = new ImportExportSettingsStartupEnvironment();
        }

        /// <summary>
        /// Returns false after the helper has already shown its message or dialog; Launch then
        /// returns Failed.
        /// </summary>
        protected override bool CheckPrerequisite()
        {
            // Check AutoCAD is not running
            if(!SkipAcadCheck && !EnsureAutoCADNotRunning())
            {
                return false;
            }

            // Check if product settings exist
            if (!EnsureProductRegistryRootKeyExists())
            {
                return false;
            }

            return true;
        }

        protected override LaunchResult LaunchImp()
        {
            // Always reports success; the real outcome reaches the user through the result dialog
            // and Migrator.m_bErrors.
            ImportCustomizations();

            return LaunchResult.Succeeded;
        }

        private bool EnsureAutoCADNotRunning()
        {
            if (StartupEnv.ProductIsRunning)
            {
                // The format string gets the product name twice, once for each of its two
                // placeholders.
                MessageBox.Show(string.Format(LocalResources.GetString("NOTICE_ISRUNNING_IMPORTEXPORT"), StartupEnv.ProductName, StartupEnv.ProductName),
                    StartupEnv.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        private bool EnsureProductRegistryRootKeyExists()
        {
            // Without the product's registry root key, the user is offered to start the product
            // with the import wording (ExportMsg false), and the prerequisite fails whether or not
            // they start it.
            if (!StartupEnv.ProductRegRootKeyExists)
            {
                ImportExportSettings
                    .LaunchProductFirst(StartupEnv.ThisProduct, MigUtil.GetAppInstallDir(StartupEnv.ProductRegRootKey), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// For import only
        /// </summary>
        private void ImportCustomizations()
        {
            // In import mode only
            string busyMsg = "";
            bool bMigrateSuccess = false;

            StartupEnv.Logger.LogXMLInitialize();

            // Reads the installed application list for this product's registry root key.
            StartupEnv.Migrator.GetInstalledAppList(StartupEnv.ProductRegRootKey);

            OpenFileDialog openFileDialog = new OpenFileDialog();
            // Reuses the folder of the last imported package and falls back to the user's
            // Documents folder when the setting is null or empty.
            if (ValraTro.Properties.Settings.Default.ImportInitialDirectory != null && ValraTro.Properties.Settings.Default.ImportInitialDirectory.Length > 0)
            {
                openFileDialog.InitialDirectory = ValraTro.Properties.Settings.Default.ImportInitialDirectory;
            }
            else
            {
                openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }

            openFileDialog.Title = LocalResources.GetString("IMPORT_TITLE");
            openFileDialog.Filter = LocalResources.GetString("ZIP_FILEDIALOG_FILTERS");
            // Cancel or an empty file name ends the import with no message.
            if (openFileDialog.ShowDialog() != DialogResult.OK || Util.IsEmpty(openFileDialog.FileName))
            {
                return;
            }

            // Remembers the chosen folder as the initial directory for the next import.
            ValraTro.Properties.Settings.Default.ImportInitialDirectory = Path.GetDirectoryName(openFileDialog.FileName);

            // A new zip interface is created for each import. The extract folder recorded here is
            // the one that the cleanup code below deletes.
            StartupEnv.ThisProduct.zipInt = new ZipInterface();
            StartupEnv.ThisProduct.m_zipExtractDir = ZipExtractUtil.ExtractDir;
            int result = StartupEnv.ThisProduct.zipInt.initZipExtraction(openFileDialog.FileName, StartupEnv.MigrationFolder);

            // A negative result stops the import before anything is migrated; -2 and -1 each pick
            // a different localized message.
            if (result < 0)
            {
                if (result == -2)
                {
                    busyMsg = string.Format(LocalResources.GetString("ERROR_NOT_EXPORT_PACKAGE"), StartupEnv.ProductName);
                }

                if (result == -1)
                {
                    busyMsg = LocalResources.GetString("ERROR_UNZIPPING_FILE");
                }

                MessageBox.Show(busyMsg, LocalResources.GetString("IMPORT_TITLE"));
                return;

            }

            //change the migration type to import
            StartupEnv.ThisProduct.m_migrationType = ProductInfo.MigrationType.Import;

            // The package's data file is read from MigrationDataFile.xml inside the migration
            // folder that was passed to initZipExtraction.
            StartupEnv.ThisProduct.dataFile = new DataFile(Path.Combine(StartupEnv.MigrationFolder, "MigrationDataFile.xml"));
            StartupEnv.ThisProduct.PostProcessDataFile();

            // All four fields are compared case-insensitively with the invariant culture. A
            // version of "X" matches "x", but any real difference in id, tag, version or language
            // rejects the package.
            bool bSame = true;
            if (String.Compare(StartupEnv.ThisProduct.m_productId, StartupEnv.Migrator.destProductInfo().m_productId, true, CultureInfo.InvariantCulture) != 0)
            {
                bSame = false;
            }

            if (String.Compare(StartupEnv.ThisProduct.m_productTag, StartupEnv.Migrator.destProductInfo().m_productTag, true, CultureInfo.InvariantCulture) != 0)
            {
                bSame = false;
            }
            if (String.Compare(StartupEnv.ThisProduct.m_version, StartupEnv.Migrator.destProductInfo().m_version, true, CultureInfo.InvariantCulture) != 0)
            {
                bSame = false;
            }

            if (String.Compare(StartupEnv.ThisProduct.m_languageTag, StartupEnv.Migrator.destProductInfo().m_languageTag, true, CultureInfo.InvariantCulture) != 0)
            {
                bSame = false;
            }


            // This return comes before the try/finally below, so on rejection the zip, extract
            // folder and data file are closed and deleted here.
            if (!bSame)
            {
                busyMsg = string.Format(LocalResources.GetString("ERROR_IMPORT_TYPE"),
                    StartupEnv.ProductName, StartupEnv.ThisProduct.m_version, StartupEnv.ThisProduct.m_languageTag);
                MessageBox.Show(busyMsg, LocalResources.GetString("IMPORT_TITLE"));

                StartupEnv.ThisProduct.zipInt.closeUnzip();

                //clean up the temporary zipextract directory
                if (System.IO.Directory.Exists(StartupEnv.ThisProduct.m_zipExtractDir))
                {
                    System.IO.Directory.Delete(StartupEnv.ThisProduct.m_zipExtractDir, true);
                }

                //Also cleanup the extracted data file as it's merely used when extracting the zip file
                if (System.IO.File.Exists(StartupEnv.ThisProduct.dataFile.FileName))
                {
                    System.IO.File.Delete(StartupEnv.ThisProduct.dataFile.FileName);
                }
                return;
            }
            else
            {
                // A culture different from the current one only produces a warning; the import
                // still goes ahead.
                if (String.Compare(StartupEnv.ThisProduct.dataFile.Culture, CultureInfo.CurrentCulture.Name, true, CultureInfo.InvariantCulture) != 0)
                {
                    //code page has to be the same, else, will produce corrupted files
                    MessageBox.Show(LocalResources.GetString("WARNING_DIFFERENTCODEPAGE"), LocalResources.GetString("IMPORT_TITLE"));
                }
            }

            // Whether the steps succeed or throw, the finally block closes the zip and deletes the
            // extract folder and the extracted data file.
            try
            {
                using (var progressForm = new ProgressForm())
                {
                    // The steps below run on the UI thread, so each DoEvents lets the progress
                    // form repaint between them.
                    progressForm.Show();
                    Application.DoEvents();

                    // This section is closed by LogXMLEndSection in the finally block; every XML
                    // element logged in the steps nests inside it.
                    StartupEnv.Logger.LogXMLStartSection(LogSection.ImportCustomizationFile);
                    busyMsg = string.Format(LocalResources.GetString("IMPORT_FILE"), openFileDialog.FileName);
                    StartupEnv.Logger.LogXMLElement(LogOperation.Info, LogCategory.Success, busyMsg);

                    // ProfileMigrator is configured from the product-specific ValraTro.xml.
                    var sProductSpecificFilePath = ProductSpecificFilePaths.Instance.GetProductSpecificFilePath("ValraTro.xml");
                    ProfileMigrator = new ProfileMigrator(sProductSpecificFilePath);
                    Application.DoEvents();

                    // a hook for the vertical to unextract its own files etc.
                    if (StartupEnv.VertManager.IsVerticalMigration)
                    {
                        // The vertical hook gets the extract folder and registry key before any
                        // profile or file is imported.
                        object[] callargs = { ZipExtractUtil.ExtractDir, StartupEnv.ProductRegRootKey };
                        StartupEnv.VertManager.CallVerticalMigration("UnZipPreProcess", callargs);

                        // The dictionary is passed inside the argument array, so entries the
                        // vertical adds are visible here. StringDictionary stores keys in lower
                        // case, so variable names reach EnvVars lower-cased.
                        StringDictionary vmEnv = new StringDictionary();
                        object[] callargs2 = { vmEnv };
                        StartupEnv.VertManager.CallVerticalMigration("VerticalEnvironmentVariables", callargs2);
                        if (vmEnv.Count > 0)
                        {
                            foreach (string varName in vmEnv.Keys)
                            {
                                StartupEnv.Migrator.destProductInfo().EnvVars.Add(varName, vmEnv[varName], true);
                            }
                        }
                    }
                    Application.DoEvents();

                    // Only this call sets bMigrateSuccess. Failures in loose files or material
                    // libraries set Migrator.m_bErrors but leave the dialog showing success.
                    bMigrateSuccess = ProfileMigrator.Migrate(StartupEnv.ThisProduct, StartupEnv.Migrator.destProductInfo(), StartupEnv.ProductRegRootKey, StartupEnv.Logger);
                    Application.DoEvents();

                    // Must run after ProfileMigrator is created, because it translates each file
                    // path through it.
                    ImportLooseFiles();
                    Application.DoEvents();

                    ImportMaterialLibraries();
                    Application.DoEvents();

                    if (StartupEnv.VertManager.IsVerticalMigration)
                    {
                        // Runs after all files are copied and receives no arguments.
                        StartupEnv.VertManager.CallVerticalMigration("UnZipPostProcess", null);
                    }

                    Application.DoEvents();
                }
            }
            catch (Exception e)
            {
                // Any exception is written to both the XML and text logs. If it was thrown before
                // Migrate returned, bMigrateSuccess stays false and the dialog reports failure.
                busyMsg = string.Format(LocalResources.GetString("ERROR_UNKNOWN"), e.Message);
                StartupEnv.Logger.LogXMLElement(LogOperation.Error, LogCategory.Exception, busyMsg);
                StartupEnv.Logger.Log2File(busyMsg);
                Migrator.m_bErrors = true;
            }
            finally
            {
                StartupEnv.Logger.LogXMLEndSection();

                if (StartupEnv.ThisProduct.zipInt != null)
                {
                    StartupEnv.ThisProduct.zipInt.closeUnzip();
                }

                //clean up the temporary zipextract directory
                if (System.IO.Directory.Exists(StartupEnv.ThisProduct.m_zipExtractDir))
                {
                    System.IO.Directory.Delete(StartupEnv.ThisProduct.m_zipExtractDir, true);
                }

                //Also cleanup the extracted data file as it's merely used when extracting the zip file
                if (System.IO.File.Exists(StartupEnv.ThisProduct.dataFile.FileName))
                {
                    System.IO.File.Delete(StartupEnv.ThisProduct.dataFile.FileName);
                }
            }


            // Closes both log files before the result dialog, so the XML is complete when the user
            // chooses to view it.
            StartupEnv.Logger.LogXMLFinalize();

            //show the message and dialog
            using (var log = new ImportDialog())
            {
                // On success the dialog shows where the XML log is; on failure it shows only the
                // failure text.
                if (bMigrateSuccess)
                {
                    busyMsg = string.Format(LocalResources.GetString("IMPORT_LOG_LOCATION"), StartupEnv.Logger.XmlLogger.LogFile);
                    log.labelLogText = busyMsg;
                }
                else
                {
                    busyMsg = (LocalResources.GetString("IMPORT_FAILURE"));
                    log.successMsg = busyMsg;
                }

                log.ShowDialog();
                // displayLog is set by the dialog. If opening the viewer throws, a "no log"
                // message is shown instead.
                if (log.displayLog)
                {
                    try
                    {
                        StartupEnv.Logger.XmlLogger.ViewLog();
                    }
                    catch
                    {
                        MessageBox.Show(LocalResources.GetString("NO_LOG"), LocalResources.GetString("IMPORT_TITLE"));
                    }
                }
            }
            return;
        }


        /// <summary>
        /// Extracts the package's loose files, then copies each one over the destination path that
        /// ProfileMigrator.TranslateFilePath produces for it.
        /// </summary>
        private void ImportLooseFiles()
        {
            StringCollection LooseFileList = StartupEnv.ThisProduct.dataFile.LooseFiles;
            ZipExtractUtil.ExtractResult result = ZipExtractUtil.ExtractFiles(StartupEnv.ThisProduct.zipInt, LooseFileList);

            if (result.ContainsErrors)
            {
                // Each file that fails to extract is logged and removed from dataFile.LooseFiles.
                Migrator.m_bErrors = true;
                foreach (var failedFile in result.FailedExtractFiles)
                {
                    var busyMsg = string.Format(LocalResources.GetString("ERROR_FILE_EXTRACT"), failedFile);
                    StartupEnv.Logger.LogXMLElement(LogOperation.Error, LogCategory.Exception, busyMsg);
                    StartupEnv.ThisProduct.dataFile.LooseFiles.Remove(failedFile);
                }
            }

            // The loop pairs LooseFileList[i] with ExtractedFiles[i], so copying runs only when
            // the two counts are equal. For example, 5 listed and 4 extracted returns with nothing
            // copied.
            if (!MigUtil.Verify(LooseFileList.Count == result.ExtractedFiles.Count))
            {
                return;
            }

            for (int i = 0; i < result.ExtractedFiles.Count; i++)
            {
                var busyMsg = string.Empty;
                try
                {
                    /////////////////////////////////////
                    // Reconstruct the absolute path of the zip file
                    var fileToInsert = LooseFileList[i];
                    // Maps the path stored in the package to the file to overwrite on this
                    // machine.
                    var fileToBeReplaced = ProfileMigrator.TranslateFilePath(fileToInsert);
                    /////////////////////////////////////

                    var sExtractedFile = result.ExtractedFiles[i];
                    // An extracted file that is missing on disk is skipped without logging.
                    if(!System.IO.File.Exists(sExtractedFile))
                    {
                        continue;
                    }

                    // Check for Log files
                    if (fileToBeReplaced.IsEqualNoCase(StartupEnv.Logger.TxtLogger.LogFile) || fileToBeReplaced.IsEqualNoCase(StartupEnv.Logger.XmlLogger.LogFile))
                    {
                        busyMsg = string.Format("Skip importing the log file which is currently used: {0}.", fileToBeReplaced);
                        StartupEnv.Logger.LogXMLElement(LogOperation.Info, LogCategory.Skip, busyMsg);
                        continue;
                    }

                    // Overwrites any existing destination file.
                    CachedFileCopier.Copy(sExtractedFile, fileToBeReplaced, true);

                    busyMsg = string.Format(LocalResources.GetString("COPY_SUMMARY"), fileToInsert, fileToBeReplaced);
                    StartupEnv.Logger.LogXMLElement(LogOperation.Copy, LogCategory.Copy, busyMsg);
                    StartupEnv.Logger.Log2File(busyMsg);
                }
                catch (Exception e)
                {
                    // A failure on one file is logged and the loop moves on to the next file.
                    busyMsg = string.Format(LocalResources.GetString("ERROR_FILE_IO"), e.Message);
                    StartupEnv.Logger.LogXMLElement(LogOperation.Copy, LogCategory.Exception, busyMsg);
                    Migrator.m_bErrors = true;
                }

            }
        }

        /// <summary>
        /// Any exception from the material library import is logged with a fixed message, without
        /// its details, and only sets Migrator.m_bErrors.
        /// </summary>
        private void ImportMaterialLibraries()
        {
            try
            {
                var matLibImporter = new MatLibImporter(StartupEnv.ThisProduct, StartupEnv.Migrator.destProductInfo(), StartupEnv.Logger);
                matLibImporter.Import(StartupEnv.ThisProduct.dataFile.MaterialLibraryFiles);
            }
            catch (Exception)
            {
                var sMsg = LocalResources.GetString("LOG_ERROR_IMPORT_MATERIAL_LIB");
                StartupEnv.Logger.LogXMLElement(LogOperation.Copy, LogCategory.Exception, sMsg);
                Migrator.m_bErrors = true;
            }
        }


    }
}
