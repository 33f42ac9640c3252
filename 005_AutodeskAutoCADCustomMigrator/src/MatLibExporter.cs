/*
 * Gathers the product's favourite material library into a package, adds that library and its
 * dependency files to the migration zip, and stores the package on the product's data file. Export
 * sets the network-file switch first because IsValidFile reads it during collection. ResolveFile
 * is handed to the file-info factories as a callback, and it builds the search-path list once and
 * keeps it in AllSearchPaths for later calls. A library that fails validation never enters the
 * package, so the zip step skips it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public class MatLibExporter : Logable
    {
        /// <summary>
        /// Supplies the registry root used for lookups and the zip interface and data file that
        /// receive the results.
        /// </summary>
        protected ProductInfo ThisProduct { get; set; }
        protected MatLibFilePackage Package { get; set; }
        protected bool IncludeNetworkFiles { get; set; }
        /// <summary>
        /// Stays null until ResolveFile first has to search; after that the same list is reused for
        /// every later lookup.
        /// </summary>
        protected IList<string> AllSearchPaths { get; set; }

        public MatLibExporter(ProductInfo thisProduct, IFileLog logger)
            : base(logger)
        {
            ThisProduct = thisProduct;
            Package = new MatLibFilePackage();
        }

        /// <summary>
        /// The order is required: zipping reads the libraries gathered by collection, and
        /// persisting hands over the package filled by both steps.
        /// </summary>
        public void Export(bool bIncludeNetworkFiles)
        {
            IncludeNetworkFiles = bIncludeNetworkFiles;
            LogHelper.LogMessage("Include network files is set to: {0}.", IncludeNetworkFiles.ToString());
            
            CollectLibraries();
            AddLibrariesToZip();
            PersistToDataFile();
        }

        #region Internal Operations
        /// <summary>
        /// Returns true only for an existing file that passes the network filter. A missing file or
        /// an excluded network path is logged and gives false.
        /// </summary>
        public bool IsValidFile(string file)
        {
            if (File.Exists(file))
            {
                if (!IncludeNetworkFiles && MigUtil.IsNetworkPath(file))
                {
                    LogHelper.LogMessage("Network file is excluded: {0}.", file);
                    return false;
                }

                return true;
            }
            else
            {
                LogHelper.LogMessage("File is not valid: {0}.", file);
                return false;
            }
        }
        /// <summary>
        /// A path that exists is only validated. A missing one is looked up by its bare file name.
        /// For example, a missing "C:\old\tex.png" searches for "tex.png" in every search path and
        /// takes the first hit. Returns an empty string when nothing is found or the hit fails
        /// IsValidFile.
        /// </summary>
        protected string ResolveFile(string file)
        {
            if (!File.Exists(file))
            {
                if (AllSearchPaths == null)
                {
                    // The search list combines the profiles' support-file paths, the install
                    // directory and the profiles' texture-map paths.
                    AllSearchPaths = Migrator.GetAllProfileSupportFileSearchPaths(ThisProduct.isAcad, ThisProduct.m_regRootKey);
                    AllSearchPaths.Add(MigUtil.GetAppInstallDir(ThisProduct.m_regRootKey));

                    foreach (string tmPath in Migrator.GetAllProfileTextureMapSearchPaths(ThisProduct.m_regRootKey))
                        AllSearchPaths.Add(tmPath);

                    // Removing duplicates without regard to case means a folder that appears in
                    // several sources, or with different casing, is searched only once.
                    AllSearchPaths = AllSearchPaths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                }

                // Only the file name survives, so the directory part of the original path plays no
                // part in the search.
                file = Migrator.SearchFirstFile(Path.GetFileName(file), AllSearchPaths);
                if (string.IsNullOrEmpty(file))
                    return string.Empty;
            }

            if (IsValidFile(file))
            {
                LogHelper.LogMessage("File is found: {0}.", file);
                return file;
            }
            else
            {
                LogHelper.LogMessage("File is not resolved: {0}.", file);
                return string.Empty;
            }
        }
        #endregion

        #region Collection
        private void CollectLibraries()
        {
            GetMyMatLibInfo();
        }
        /// <summary>
        /// If the favourite library is missing or excluded, MyFavMaterialLibrary stays unset and
        /// AddLibrariesToZip skips it.
        /// </summary>
        protected void GetMyMatLibInfo()
        {
            string myFavLib = MatLibUtil.GetMyFavMatLib(ThisProduct.m_regRootKey);
            
            if (IsValidFile(myFavLib))
            {
                Package.MyFavMaterialLibrary = MyFavMatLibFileInfo.CreateFrom(myFavLib, ResolveFile);
                LogHelper.LogMessage("My favorite material library was found: {0}.", myFavLib);
            }
        }
        /// <summary>
        /// Reads the user library entries of each profile that has a storage file. A path already
        /// in the package only gets the profile appended, so each library is collected once and
        /// records every profile that uses it. Entries with empty paths are passed over.
        /// </summary>
        protected void GetUserMatLibInfo()
        {
            var profiles = ProfileUtil.GetProfiles(ThisProduct.m_regRootKey);

            if (profiles == null || profiles.Length == 0)
                return;

            string profileStorageFile;
            List<UserMatLibEntry> Libs;

            UserMatLibFileInfo existingLib;

            foreach (string profile in profiles)
            {
                profileStorageFile = ProfileUtil.GetProfileStorageFile(ThisProduct.m_regRootKey, profile);

                if (!File.Exists(profileStorageFile))
                    continue;

                Libs = MatLibUtil.GetUserLibrariesFromProfileStorage(profileStorageFile);

                if (Libs != null)
                {
                    foreach (UserMatLibEntry lib in Libs)
                    {
                        if (MigUtil.Verify(!string.IsNullOrEmpty(lib.Path)))
                        {
                            existingLib = Package.GetUserLibraryByPath(lib.Path);

                            // We track profile info even for known libs because the same material mapping library can be
                            // used in multiple profiles.
                            if (existingLib != null) // If it is a lib that was already collected.
                                existingLib.Profiles.Add(profile);
                            else // It is a new lib that needs to be collected.
                            {
                                if (IsValidFile(lib.Path))
                                    Package.AddUserMatLib(UserMatLibFileInfo.CreateFrom(lib, profile, ResolveFile));
                            }
                        }
                    }
                }

            }
        }
        #endregion

        #region Zip file operations
        private void AddLibrariesToZip()
        {
            if (Package.MyFavMaterialLibrary != null)
                AddLibraryToZip(Package.MyFavMaterialLibrary);

            foreach (UserMatLibFileInfo lib in Package.UserMaterialLibraries)
                AddLibraryToZip(lib);
        }
        /// <summary>
        /// The library file goes into the zip first, then each dependency path exactly as stored on
        /// the library info.
        /// </summary>
        private void AddLibraryToZip(MatLibFileInfo lib)
        {
            ThisProduct.zipInt.addFileToZip(lib.Path);
            LogHelper.LogMessage("Material library is added to the zip: {0}.", lib.Path);

            foreach (string dependencyFile in lib.DependencyFiles)
            {
                ThisProduct.zipInt.addFileToZip(dependencyFile);
                LogHelper.LogMessage("Dependency file is added to the zip: {0}.", dependencyFile);
            }
        }
        #endregion

        #region DataFile Operation
        private void PersistToDataFile()
        {
            ThisProduct.dataFile.MaterialLibraryFiles = this.Package;
        }
        #endregion
    }
}
