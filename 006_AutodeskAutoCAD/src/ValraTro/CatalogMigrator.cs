using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.Customization;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    /// <summary>
    /// Base for migrating tool palette catalogs from a source release to a target release. The
    /// version fields are static, so they are shared by every instance and must be set through
    /// SetVersionInfo before a migration runs.
    /// </summary>
    public abstract class CatalogMigrator
    {
        /// <summary>
        /// The version to migrate the catalogs 
        /// </summary>
        public static int MajorVersion { get; protected set; }

        /// <summary>
        /// The version to migrate the catalogs 
        /// </summary>
        public static int MinorVersion { get; protected set; }

        /// <summary>
        /// Stores the target version and passes the same numbers on to CatalogHelper, so both hold
        /// one version pair. A later call overwrites both for every migrator.
        /// </summary>
        public static void SetVersionInfo(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;

            //Set the SWAP version to AutoCAD version      
            CatalogHelper.SetMajorMinorVersion(majorVersion, minorVersion);
        }

        /// <summary>
        /// Set only inside MigrateCore and disposed when it returns, so the methods that use them
        /// are valid only while MigrateCore is running.
        /// </summary>
        private CatalogHelper SourceHelper { get; set; }
        private CatalogHelper TargetHelper { get; set; }

        protected IFileLog Logger { get; set; }
        protected CatalogMigrationLogHelper LogHelper { get; set; }

        /// <summary>
        /// Maps a purged source folder path to the folder its catalogs are saved into. A source
        /// folder with no entry here makes MigrateCatalogSet skip that catalog.
        /// </summary>
        protected Dictionary<string, string> PathMap { get; set; }

        /// <summary>
        /// Keyed by the purged, lower-cased target folder, which gives case-insensitive lookups.
        /// Every target folder that MigrateCatalogSet checks must have an entry, or the lookup
        /// throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<string, TargetBackupInfo> TargetBackupInfo { get; set; }

        public CatalogMigrator(IFileLog logger)
        {
            Logger = logger;
            LogHelper = new CatalogMigrationLogHelper(logger);

            TargetBackupInfo = new Dictionary<string, Autodesk.AutoCAD.ValraTro.TargetBackupInfo>();

            PathMap = new Dictionary<string, string>();
        }

        /// <summary>
        /// Judge if the target catalog location is backup failed or not
        /// </summary>
        /// <param name="strTargetLocation">Target location to check</param>
        /// <returns>True if the target catalog location is backup failed</returns>
        protected bool IsTargetBackupFailed(string strTargetLocation)
        {
            //Validate the path
            strTargetLocation = strTargetLocation.PurgePath().ToLower();

            // The key must be added by AddTargetBackupInfo first. The indexer throws on a missing
            // key rather than returning false.
            return !TargetBackupInfo[strTargetLocation].BackupSucceeded;
        }

        /// <summary>
        /// Add target catalog backup information
        /// </summary>
        /// <param name="info">Target catalog backup information</param>
        /// <returns>True if target catalog backup information was added successfully</returns>
        protected bool AddTargetBackupInfo(TargetBackupInfo info)
        {
            //Validate the path
            info.TargetLocation = info.TargetLocation.PurgePath().ToLower();

            // A folder listed twice is rejected, and the first entry is kept. Note that
            // info.TargetLocation has already been rewritten to the normalized form even when
            // false is returned.
            if (TargetBackupInfo.ContainsKey(info.TargetLocation))
            {
                LogHelper.LogMessage("Palette Locations contain duplicated folders: {0}", info.TargetLocation);

                return false;
            }

            TargetBackupInfo.Add(info.TargetLocation, info);

            return true;
        }

        protected ProductInfo SourceProductInfo
        {
            get
            {
                // Read on every access from the shared main form, so the form and its migrator
                // must exist before any version comparison runs.
                return MainForm._theForm.Migrator.SourceProdInfo;
            }
        }

        protected ProductInfo TargetProductInfo
        {
            get
            {
                return MainForm._theForm.Migrator.destProductInfo();
            }
        }
        /// <summary>
        /// The entry of the migration
        /// </summary>
        /// <param name="sourceInfo">Source scheme information</param>
        /// <param name="targetInfo">Target scheme information</param>
        protected virtual bool MigrateCore(SchemeInfo sourceInfo, SchemeInfo targetInfo)
        {
            // Everything added to the container is disposed on every exit, including the early
            // return after a GDI+ failure. The helpers are added after GDI+, so their disposal is
            // tied to the same block.
            bool bRet = true;
            using (var dc = new DisposableContainer())
            {
                //Initialize Gdi
                var initializer = new GdiplusInitializer();
                dc.AddDisposableObject(initializer);
                // GDI+ has to be running before the schemes load and the catalogs are saved with
                // embedded images, so a failure stops the migration before any file is touched.
                if (!initializer.InitializeGdiplus())
                {
                    LogHelper.LogMessage("GDI Initialization failed.");
                    return false;
                }

                LogHelper.LogMessage("GDI was successfully initialized.");

                SourceHelper = new CatalogHelper(Logger);
                TargetHelper = new CatalogHelper(Logger);

                dc.AddDisposableObject(SourceHelper);
                dc.AddDisposableObject(TargetHelper);

                //Load the schemes
                SourceHelper.LoadSheme(sourceInfo);
                LogHelper.LogMessage("Source Scheme was successfully loaded.");

                TargetHelper.LoadSheme(targetInfo);
                LogHelper.LogMessage("Target scheme was successfully loaded.");

                //Now index the catalogs
                SourceHelper.IndexCatalogs();
                // Both schemes are indexed before any migration starts, because the ID lookups in
                // the migration steps depend on these indexes.
                TargetHelper.IndexCatalogs();

                //Migrate contents every tab
                bRet = this.MigrateCatalogSet(SourceHelper.Scheme.GetCatalogSet(CatalogTypeFlags.Content),
                        TargetHelper.Scheme.GetCatalogSet(CatalogTypeFlags.Content));
            }

            // The result of MigrateCatalogSet is returned here, so a save failure in one catalog
            // returns false from MigrateCore.
            return bRet;
        }

        /// <summary>
        /// Judge if the source item was modified by user
        /// </summary>
        /// <param name="sourceItem">Source item to judge</param>
        /// <param name="bDeepCheck">True to check the source item and all of its child items to make sure if they are all not modified by user</param>
        /// <returns>True if source item was modified by user</returns>
        protected virtual bool IsSourceItemModifiedByUser(CatalogItem sourceItem, bool bDeepCheck)
        {
            //Detect the item itself first
            if (sourceItem.IsUserModified())
            {
                return true;
            }

            //Check the item's children
            if (bDeepCheck && sourceItem.HasChildren)
            {
                // One modified descendant at any depth is enough to mark the whole branch as
                // modified. With bDeepCheck set to false, only the item itself is looked at.
                for (int i = 0; i < sourceItem.ChildCount; i++)
                {
                    if (IsSourceItemModifiedByUser(sourceItem.GetChild(i), bDeepCheck))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Judge if the target item was updated by SWD
        /// </summary>
        /// <param name="targetItem">Target item to judge</param>
        /// <param name="bDeepCheck">True to check the target item and all of its child items to make sure if they are all not updated by SWD</param>
        /// <returns>True if the target item was updated by SWD</returns>
        protected virtual bool IsTargetItemUpdatedBySWD(CatalogItem targetItem, bool bDeepCheck)
        {
            int iMajor, iMinor, iBuild;
            targetItem.GetRevision(out iMajor, out iMinor, out iBuild);

            var targetRevision = new Revision(iMajor, iMinor, iBuild);
            // An item counts as updated when the compatibility version of its revision is newer
            // than the source product version. For example, a revision whose compatibility is
            // above the source version of that release is taken as shipped with the newer release.
            var targetCompatibility = targetRevision.Compatibility;

            //If targetCompatibility is greater than source's version,
            //then it's updated by SWD
            if (targetCompatibility > SourceProductInfo.Version)
            {
                return true;
            }

            //Check the item's children
            if (bDeepCheck && targetItem.HasChildren)
            {
                for (int i = 0; i < targetItem.ChildCount; i++)
                {
                    if (IsTargetItemUpdatedBySWD(targetItem.GetChild(i), bDeepCheck))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Judge if catalog item was modified by user or updated by SWD
        /// </summary>
        /// <param name="item">Catalog item to judge</param>
        /// <param name="bDeepCheck">
        /// True to check the item and all of its children when we want to make sure if they are all not modified by user/updated by SWD
        /// False to check the item itself when we want to make sure if any of them are modified by user/updated by SWD
        /// </param>
        /// <returns>True if catalog item was modified by user or updated by SWD</returns>
        protected virtual bool IsItemModified(CatalogItem item, bool bDeepCheck)
        {
            //Check user modification
            if (IsSourceItemModifiedByUser(item, bDeepCheck))
            {
                // Either test is enough. The user check runs first because it needs no revision
                // parsing.
                return true;
            }

            //Check SWD modification
            if (IsTargetItemUpdatedBySWD(item, bDeepCheck))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// sourceCatalogSet is source catalog set
        /// targetCatalogSet is target catalog set
        /// </summary>
        protected virtual bool MigrateCatalogSet(
            CatalogSet sourceCatalogSet,
            CatalogSet targetCatalogSet)
        {
            // Set to false only when a save throws. Skipped items do not change the result.
            bool bRet = true;
            //Migrate the source toolpallette with modification?
            foreach (CatalogItem sourceItem in sourceCatalogSet.Catalogs)
            {

                // The helper tracks the catalog being processed, so this is set before the item is
                // validated.
                SourceHelper.CurrentCatalogItem = sourceItem;
                if (!SourceHelper.ValidateItem(sourceItem, true))
                {
                    LogHelper.LogMessage("Source item[{0}] was skipped because it is not valid.", sourceItem.ID);
                    continue;
                }

                //Get the url, the source file path, the target file path
                Uri sourceItemUrl = sourceItem.Url;
                bool bValidUri = false;
                string strSourcePath = string.Empty;
                string strTargetPath = string.Empty;

                //Local uri
                bValidUri = sourceItemUrl != null && sourceItemUrl.IsFile;
                if (!bValidUri)
                {
                    LogHelper.LogMessage("Source Catalog[{0}] was skipped because it is not stored in a local file: {1}", sourceItem.ID, sourceItemUrl);
                    continue;
                }

                strSourcePath = sourceItemUrl.LocalPath;
                LogHelper.LogMessage("Source path: \"{0}\"", strSourcePath);

                //Full path
                if (MigUtil.Verify(PathMap.ContainsKey(Path.GetDirectoryName(strSourcePath).PurgePath())))
                {
                    strTargetPath = Path.Combine(PathMap[Path.GetDirectoryName(strSourcePath).PurgePath()], Path.GetFileName(strSourcePath));
                    LogHelper.LogMessage("The target path: \"{0}\"", strTargetPath);

                    CatalogItem targetItem = TargetHelper.GetItemByID(sourceItem.ID, true);
                    if (null != targetItem)
                    {
                        LogHelper.LogMessage("The corresponding target item was found by ID[{0}].", targetItem.ID);

                        TargetHelper.CurrentCatalogItem = targetItem;

                        // An existing target is changed only when the user edited the source. Even
                        // when the source is unchanged, the target is still re-saved below unless
                        // its backup failed.
                        if (IsSourceItemModifiedByUser(sourceItem, true))
                        {
                            LogHelper.LogMessage("Source item[{0}] was modified by user.", sourceItem.ID);

                            MigrateCatalogItem(sourceItem, targetItem);

                            //Purge
                            PurgeCatalogItem(sourceItem, targetItem);
                        }

                        // The target is not re-saved when its folder backup failed, which leaves
                        // the original files untouched.
                        if (IsTargetBackupFailed(Path.GetDirectoryName(strTargetPath)))
                        {
                            LogHelper.LogMessage("Target folder [{0}] was not successfully backup, so we shouldn't resave the files.", strTargetPath);

                            continue;
                        }
                    }
                    else
                    {
                        // A catalog that exists only in the source is carried over only when the
                        // user changed something in it.
                        if (!IsSourceItemModifiedByUser(sourceItem, true))
                        {
                            LogHelper.LogMessage("Source item[{0}] was skipped because it is not modified by user.", sourceItem.ID);
                            continue;
                        }

                        LogHelper.LogMessage("The corresponding target item was not found by ID[{0}].", sourceItem.ID);

                        if (IsTargetBackupFailed(Path.GetDirectoryName(strTargetPath)))
                        {
                            LogHelper.LogError("Target folder is not successfully backup.");
                            continue;
                        }

                        // The deep clone takes the whole source tree, children included, into the
                        // target.
                        targetItem = sourceItem.Clone(true, true);
                        LogHelper.LogMessage("Source item [{0}] was deep cloned.", sourceItem.ID);
                    }

                    if (null != targetItem)
                    {
                        try
                        {
                            //Did the tools save to the default path(user version path)
                            string strTargetDir = Path.GetDirectoryName(strTargetPath);
                            if (!Directory.Exists(strTargetDir))
                            {
                                Directory.CreateDirectory(strTargetDir);
                            }

                            //always saved to the Parent folder instead of the root folder
                            Uri targetItemUrl = new System.Uri("file:///" + strTargetPath);
                            // Any catalog that is not a palette or a tool has its palettes turned
                            // into links under a folder named Palettes before it is saved.
                            if ((!(targetItem is Palette) && !(targetItem is Tool)))
                            {
                                Autodesk.AutoCAD.Windows.ToolPalette.Util.ConvertToLinks(targetItem, CatalogItemType.Package, "Palettes");
                            }

                            // Recurse writes the children too, and EmbedImages stores the images
                            // inside the files. This is why GDI+ must already be initialized.
                            targetItem.Save(targetItemUrl, SaveFlags.Recurse | SaveFlags.EmbedImages);

                            LogHelper.LogMessage("Target Catalog[{0}] was successfully saved to \"{1}\".", targetItem.ID, strTargetPath);
                        }
#pragma warning disable 0168
                        catch (System.Exception ex)
                        {
                            // A failed save is logged and marks the result as failed, but the loop
                            // goes on with the remaining catalogs.
                            LogHelper.LogError(LocalResources.GetString("ERROR_SAVE_CATALOG"), strTargetPath);
                            LogHelper.LogException(LocalResources.GetString("ERROR_SAVE_CATALOG"), strTargetPath);
                            LogHelper.LogError("{0}", ex.ToString());
                            bRet = false;
                        }
#pragma warning restore 0168
                    }
                }
            }//For each source item

            return bRet;
        }

        /// <summary>
        /// Purge the target catalog item
        /// </summary>
        /// <param name="sourceItem">Source catalog item</param>
        /// <param name="targetItem">Target catalog item</param>
        protected virtual void PurgeCatalogItem(CatalogItem sourceItem, CatalogItem targetItem)
        {
            //Has children
            if (!targetItem.HasChildren)
            {
                return;
            }

            //Go backward
            for (int i = targetItem.ChildCount - 1; i >= 0; i--)
            {
                CatalogItem targetChildItem = targetItem.GetChild(i);
                //Get source item by ID
                CatalogItem sourceChildItem = SourceHelper.GetItemByID(targetChildItem.ID, true);

                //Validate the target
                if (!TargetHelper.ValidateItem(targetChildItem, true))
                {
                    continue;
                }

                // A target child with no source counterpart is removed only when neither the user
                // nor the newer release changed anything under it.
                if (null == sourceChildItem)
                {
                    if (!IsItemModified(targetChildItem, true))
                    {
                        LogHelper.LogMessage("The target item [{0}] was purged.", targetChildItem.ID);
                        targetItem.DeleteChild(targetChildItem);
                        targetChildItem = null;
                    }
                }
                else
                {
                    // A child found in the source is purged recursively with its matching source
                    // item.
                    PurgeCatalogItem(sourceChildItem, targetChildItem);
                }
            }
        }

        /// <summary>
        /// Delete a source catalog
        /// </summary>
        /// <param name="sourceItem">A source catalog</param>
        /// <returns>True if the source catalog was deleted successfully</returns>
        private bool DeleteSourceCatalog(CatalogItem sourceItem)
        {
            //Get source files(including all of its referenced files) to delete
            List<string> fileList = new List<string>();
            GetSourceFileList(sourceItem, fileList);

            foreach (string strFile in fileList)
            {
                if (File.Exists(strFile))
                {
                    try
                    {
                        File.Delete(strFile);
                        LogHelper.LogMessage("File \"{0}\" was deleted.", strFile);
                    }
#pragma warning disable 0168
                    catch (System.Exception ex)
#pragma warning restore 0168
                    {
                        LogHelper.LogMessage(LocalResources.GetString("ERROR_FILE_ACCESS_DENIED"), strFile);
                        return false;
                    }
                }
            }

            return true;
        }

        private void GetSourceFileList(CatalogItem sourceItem, IList<string> fileList)
        {
            //Get source file to delete for this source item
            Uri url = sourceItem.Url;
            if (null != url && url.IsFile)
            {
                string strFile = url.LocalPath;
                // The same file can be reached from several items. It is listed once, with the
                // comparison ignoring case.
                if (!fileList.Contains(strFile, StringComparer.InvariantCultureIgnoreCase))
                {
                    fileList.Add(sourceItem.Url.LocalPath);
                }
            }

            //Get source file to delete for its children
            if (sourceItem.HasChildren)
            {
                for (int i = 0; i < sourceItem.ChildCount; i++)
                {
                    GetSourceFileList(sourceItem.GetChild(i), fileList);
                }
            }
        }
        /// <summary>
        /// Migrate the catalog item
        /// </summary>
        /// <param name="sourceItem">The source catalog item</param>
        /// <param name="targetItem">The target catalog item</param>
        protected virtual void MigrateCatalogItem(CatalogItem sourceItem, CatalogItem targetItem)
        {
            //Copy the properties
            CopyProperties(sourceItem, targetItem);

            //Migrate the dependencies
            MigrateDependencies(sourceItem, targetItem);

            //Tranverse the children
            if (sourceItem.HasChildren)
            {
                for (int i = 0; i < sourceItem.ChildCount; i++)
                {
                    CatalogItem sourceChildItem = sourceItem.GetChild(i);

                    //Validate the item
                    if (!SourceHelper.ValidateItem(sourceChildItem, false))
                    {
                        LogHelper.LogMessage("Source item[{0}] was skipped because it is not valid.", sourceChildItem.ID);
                        continue;
                    }

                    //Migrate only if modified by user
                    if (IsSourceItemModifiedByUser(sourceChildItem, true))
                    {
                        //Try to find the corresponding target item by Id
                        CatalogItem targetChildItem = TargetHelper.GetItemByID(sourceChildItem.ID, false);
                        if (null != targetChildItem)
                        {
                            LogHelper.LogMessage("The correspondig target {0}[{1}] was found.", targetChildItem.GetType().Name, targetChildItem.ID);

                            //Sync the order in the direct group?
                            if (IsSourceItemModifiedByUser(sourceChildItem, false))
                            {
                                if (targetChildItem.Parent != targetItem)
                                {
                                    targetChildItem.Parent.DetachChild(targetChildItem);//It also means redundant targetChildItem!!!
                                    // The source index i is reused as the target position. This
                                    // lines up only while both parents hold the same children in
                                    // the same order.
                                    targetItem.InsertChild(i, targetChildItem);
                                }
                            }
                            else
                            {
                                LogHelper.LogMessage("Source item [{0}] wasn't modified by user, so skip it.", sourceItem.ID);
                            }
                        }
                        else//Can't find corresponding target item
                        {
                            LogHelper.LogMessage("{0}[{1}] was not found in target.", sourceItem.GetType().Name, sourceItem.ID);

                            // A shallow clone is used, because the recursive call below fills in
                            // the children.
                            targetChildItem = sourceChildItem.Clone(false, true);

                            //Get next source sibling item that has a 
                            //corresponding target sibling item
                            int iTpTargetSiblingIndex = -1;
                            // The outer loop stops at the first later source sibling that has a
                            // target match, and the new child is inserted before that match.
                            for (int j = i + 1; j < sourceItem.ChildCount && iTpTargetSiblingIndex == -1; j++)
                            {
                                for (int k = 0; k < targetItem.ChildCount; k++)
                                {
                                    if (targetItem.GetChild(k).ID == sourceItem.GetChild(j).ID)
                                    {
                                        iTpTargetSiblingIndex = k;
                                        break;
                                    }
                                }
                            }

                            if (iTpTargetSiblingIndex != -1)
                            {
                                targetItem.InsertChild(iTpTargetSiblingIndex, targetChildItem);
                            }
                            else //Can't find such a sibling
                            {
                                targetItem.AddChild(targetChildItem);
                            }

                            LogHelper.LogMessage("Target item [{0}] was added to the catalog set.", targetItem.ID);
                        }

                        MigrateCatalogItem(sourceChildItem, targetChildItem);
                    }
                }
            }
        }

        /// <summary>
        /// Copy needed properties from source catalog item to target catalog item
        /// </summary>
        /// <param name="sourceItem">Source catalog item</param>
        /// <param name="targetItem">Target catalog item</param>
        protected virtual void CopyProperties(CatalogItem sourceItem, CatalogItem targetItem)
        {
            // Properties are copied only when something in the source branch was changed. The ID
            // comparison is passed to CopyFrom as its second argument.
            if (IsSourceItemModifiedByUser(sourceItem, true))
            {
                //Copy the properties(Name, ID, Creation Date, etc)
                targetItem.CopyFrom(sourceItem, sourceItem.ID == targetItem.ID);

                LogHelper.LogMessage("Properties are copied from source item[{0}] to target item[{1}]", sourceItem.ID, targetItem.ID);
            }
        }

        /// <summary>
        /// Copy Catalog item dependences
        /// All the properties that are filenames that must be changed and the tools included in the palette
        /// </summary>
        /// <param name="sourceItem">Source catalog item</param>
        /// <param name="targetItem">Target catalog item</param>
        protected virtual void MigrateDependencies(CatalogItem sourceItem, CatalogItem targetItem)
        {
        }

        /// <summary>
        /// Translate source file path to target file path
        /// </summary>
        /// <param name="schemeName">Target catalog scheme name</param>
        /// <param name="sourcePath">Original full path with env. vars</param>
        /// <returns>The destination String</returns>
        protected virtual string TranslateSourcePathToTargetPath(string schemeName, string sourcePath)
        {
            //to target version path
            return TargetProductInfo.EnvVars.Expand(SourceProductInfo.EnvVars.Encode(sourcePath));
        }

        /// <summary>
        /// Get UserDataCache folder for TP images deployed in a scheme in UserDataCache\Support
        /// </summary>
        /// <param name="schemeName">Target catalog scheme name</param>
        protected virtual string GetUserDataCacheTPFolder(string schemeName)
        {
            string targetAcadVersionDir = Autodesk.AutoCAD.CustomMigrator.MigUtil.GetAppInstallDir(TargetProductInfo.m_regRootKey);
            if (!string.IsNullOrEmpty(targetAcadVersionDir))
            {
                //UserDataCache\Support\schemename  
                //do not localize USERDATACACHE folder
                return Path.Combine(targetAcadVersionDir, "UserDataCache\\Support\\" + schemeName);
            }
            // Returns an empty string when the target install folder cannot be resolved. Callers
            // must check for this before combining paths with the result.
            return string.Empty;
        }

    }
}
