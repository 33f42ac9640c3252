/*
 * Restores material libraries from the migration zip into the local product. Each library is
 * extracted and copied to its original path, re-expressed through the two products' environment
 * variables, with a backup folder as a fallback. Its dependency files go to their own locations or
 * to a "Material Dependency Files" folder next to the library. If any dependency ends up somewhere
 * new, the library file is rewritten to point there. ImportedPackage collects the new local paths,
 * and the user-library step takes its fallback folder from the imported favourite library, so the
 * favourite must be imported first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Restores the favourite material library from the migration zip into the local product,
    /// clears the user library lists in every local profile and restores the user libraries of the
    /// zip into the profiles that listed them.
    /// </summary>
    public class MatLibImporter : Logable
    {
        /// <summary>
        /// Name of the folder created inside the library's target directory when a dependency file
        /// cannot be copied to its original location.
        /// </summary>
        private const string DependencyFileBackupFolder = "Material Dependency Files";

        protected ProductInfo ZipProduct { get; set; }
        protected ProductInfo LocalProduct { get; set; }
        protected MatLibFilePackage Package { get; set; }
        /// <summary>
        /// Created anew on each Import call. It holds local paths after copying, and its favourite
        /// library path decides where user libraries fall back to.
        /// </summary>
        protected MatLibFilePackage ImportedPackage { get; set; }

        public MatLibImporter(ProductInfo zipProduct, ProductInfo localProduct, IFileLog logger)
            : base(logger)
        {
            ZipProduct = zipProduct;
            LocalProduct = localProduct;
        }

        /// <summary>
        /// A null package counts as a successful import with nothing to do. Any exception makes the
        /// method return false. Earlier steps are not undone, so profiles may already have been
        /// cleared.
        /// </summary>
        public bool Import(MatLibFilePackage package)
        {
            if (package == null)
                return true;

            Package = package;
            ImportedPackage = new MatLibFilePackage();

            try
            {
                ImportMyFavMatLib();

                // Every local profile's user library list is emptied even when the package has no
                // user libraries; the package's user libraries are then written to their profiles.
                ClearUserLibrariesFromProfiles();
                ImportUserMatLib();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region Internal Operations
        /// <summary>
        /// First tries the source path, encoded with the zip product's variables and expanded with
        /// the local ones, so a path under a variable folder maps to the local equivalent. If that
        /// copy throws, it retries in backupFolder under the extracted file's name. Returns an
        /// empty string when both copies fail, or when the first fails and no backup folder was
        /// given.
        /// </summary>
        private string CopyFileToTargetLocation(string sourcePath, string extractedFile, string backupFolder)
        {
            bool copied = false;
            string targetFile = string.Empty;

            try
            {
                targetFile = LocalProduct.EnvVars.Expand(ZipProduct.EnvVars.Encode(sourcePath));
                CachedFileCopier.Copy(extractedFile, targetFile, /*overwrite*/true);

                LogHelper.LogMessage("File was copied from {0} to: {1}.", extractedFile, targetFile);
                copied = true;
            }
            catch
            {
                copied = false;
            }

            if ((!copied) && (!string.IsNullOrEmpty(backupFolder)))
            {
                try
                {
                    // Backup to a dependency file sub folder in profile folder.
                    targetFile = Path.Combine(backupFolder, Path.GetFileName(extractedFile));
                    CachedFileCopier.Copy(extractedFile, targetFile, /*overwrite*/true);

                    LogHelper.LogMessage("File was copied from {0} to: {1}.", extractedFile, targetFile);
                    copied = true;
                }
                catch
                {
                    copied = false;
                }
            }

            // Callers treat the empty string as "not imported".
            return copied ? targetFile : string.Empty;
        }
        #endregion

        #region Material Library Specific
        private void ImportMyFavMatLib()
        {
            if (Package.MyFavMaterialLibrary == null)
                return;

            MatLibFileInfo info = ImportMatLib(Package.MyFavMaterialLibrary, string.Empty);
            // The "as" cast gives null if the clone is not a favourite-library info.
            ImportedPackage.MyFavMaterialLibrary = info as MyFavMatLibFileInfo;
        }
        private void ImportUserMatLib()
        {
            // With no user libraries the profiles keep the empty lists written by
            // ClearUserLibrariesFromProfiles.
            if (Package.UserMaterialLibraries.Count <= 0)
                return;

            // The fallback folder is the imported favourite library's folder. If that import
            // produced no path, the folder of the local favourite library named in the registry is
            // used instead.
            string matLibBackupFolder = string.Empty;

            // Prefer to put a material mapping library in the same directory where my fav library is imported to.
            if (ImportedPackage.MyFavMaterialLibrary != null && !string.IsNullOrEmpty(ImportedPackage.MyFavMaterialLibrary.Path))
                matLibBackupFolder = Path.GetDirectoryName(ImportedPackage.MyFavMaterialLibrary.Path);
            else
                matLibBackupFolder = Path.GetDirectoryName(MatLibUtil.GetMyFavMatLib(LocalProduct.m_regRootKey));

            foreach (UserMatLibFileInfo lib in Package.UserMaterialLibraries)
                ImportedPackage.UserMaterialLibraries.Add(ImportMatLib(lib, matLibBackupFolder) as UserMatLibFileInfo);

            // Update profile storage.
            UpdateProfileStorage();
        }
        /// <summary>
        /// Regroups the imported libraries by profile. For example, library A listed in P1 and P2
        /// and library B listed in P1 give P1 [A, B] and P2 [A]. Profiles without a storage file
        /// are skipped, and profiles not named by any library keep their cleared lists.
        /// </summary>
        private void UpdateProfileStorage()
        {
            Dictionary<string, List<UserMatLibEntry>> profileMatLibs = new Dictionary<string, List<UserMatLibEntry>>();

            List<UserMatLibEntry> libs;
            UserMatLibEntry entry;

            foreach (UserMatLibFileInfo lib in ImportedPackage.UserMaterialLibraries)
            {
                foreach (string profile in lib.Profiles)
                {
                    if (!profileMatLibs.TryGetValue(profile, out libs))
                    {
                        libs = new List<UserMatLibEntry>();
                        profileMatLibs[profile] = libs;
                    }

                    entry = new UserMatLibEntry();
                    entry.Name = lib.Name;
                    entry.Path = lib.Path;
                    libs.Add(entry);
                }
            }

            string profileStorageFile;

            foreach (var kvp in profileMatLibs)
            {
                profileStorageFile = ProfileUtil.GetProfileStorageFile(LocalProduct.m_regRootKey, kvp.Key);

                if (!File.Exists(profileStorageFile))
                   continue;

                MatLibUtil.SetUserLibrariesToProfileStorage(profileStorageFile, kvp.Value);
            }
        }
        /// <summary>
        /// Writes a null library list to the storage file of every local profile whose file exists.
        /// </summary>
        private void ClearUserLibrariesFromProfiles()
        {
            var profiles = ProfileUtil.GetProfiles(LocalProduct.m_regRootKey);

            if (profiles == null || profiles.Length == 0)
                return;

            string profileStorageFile;

            foreach (string profile in profiles)
            {
                profileStorageFile = ProfileUtil.GetProfileStorageFile(LocalProduct.m_regRootKey, profile);

                if (!File.Exists(profileStorageFile))
                    continue;

                MatLibUtil.SetUserLibrariesToProfileStorage(profileStorageFile, null);
            }
        }

        // Imports the given material library and its dependency files and returns their new location respectively.
        private MatLibFileInfo ImportMatLib(MatLibFileInfo sourceLib, string matLibBackupFolder)
        {
            // Cloning leaves sourceLib.Path unchanged, so the extraction and the target path below
            // still use the path recorded in the zip.
            MatLibFileInfo ret = sourceLib.Clone() as MatLibFileInfo;

            // Copy the material library.
            string extractedFile = ZipExtractUtil.ExtractFile(ZipProduct.zipInt, sourceLib.Path);
            LogHelper.LogMessage("Material Library was extracted to: {0}.", extractedFile);
            ret.Path = CopyFileToTargetLocation(sourceLib.Path, extractedFile, matLibBackupFolder);

            // Copy the material's dependency files to a sub-folder named "Material Dependency Files" in the same 
            // folder where the library is copied to.
            string dependencyFileBackupFolder = string.IsNullOrEmpty(ret.Path) ? string.Empty : Path.Combine(Path.GetDirectoryName(ret.Path), DependencyFileBackupFolder);
            ret.DependencyFiles = ImportDependencyFiles(sourceLib, dependencyFileBackupFolder);

            // If not all of the dependency files are imported successfully, the references to dependency files in the
            // material library should also be updated to the new locations.
            if (!string.IsNullOrEmpty(ret.Path) && !StringCollectionUtil.ContentEquals(sourceLib.DependencyFiles, ret.DependencyFiles, /*ignoreOrder=*/true))
            {
                MaterialLibraryParser.UpdateDependencyFiles(ret.Path, 
                    StringCollectionUtil.ToStringArray(sourceLib.DependencyFiles),
                    StringCollectionUtil.ToStringArray(ret.DependencyFiles));
            }

            return ret;
        }
        /// <summary>
        /// Entries that failed extraction are removed from the source list and logged before
        /// copying, so the list keeps only what can be paired with an extracted file.
        /// </summary>
        private StringCollection ImportDependencyFiles(MatLibFileInfo sourceLib, string dependencyFileBackupFolder)
        {
            StringCollection importedDependencyFiles = new StringCollection();
            ZipExtractUtil.ExtractResult result = ZipExtractUtil.ExtractFiles(ZipProduct.zipInt, sourceLib.DependencyFiles);

            if (result.ContainsErrors)
            {
                foreach (var dependencyFile in result.FailedExtractFiles)
                {
                    sourceLib.DependencyFiles.Remove(dependencyFile);
                    // The error text is a localized format string taken from the resources, with
                    // the dependency path as its argument.
                    LogHelper.LogError(ProfileMigrator.LocalResources.GetString("ERROR_FILE_EXTRACT"), dependencyFile);
                }
            }

            string targetFile;
            int skipped = 0;

            for (int i = 0; i < sourceLib.DependencyFiles.Count; i++)
            {
                // Each copy failure removes the current entry, steps i back and raises skipped.
                // For example, with [a, b, c] and b failing, the next pass pairs c at index 1 with
                // ExtractedFiles[2].
                targetFile = CopyFileToTargetLocation(sourceLib.DependencyFiles[i], result.ExtractedFiles[i + skipped], dependencyFileBackupFolder);

                if (!string.IsNullOrEmpty(targetFile))
                {
                    importedDependencyFiles.Add(targetFile);
                }
                else
                {
                    sourceLib.DependencyFiles.RemoveAt(i);
                    i--;
                    skipped++;
                }
            }

            return importedDependencyFiles;
        }
        #endregion
    }
}
