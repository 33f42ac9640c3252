/*
 * Migrates tool palette and author palette folders from a source product profile to a target
 * product. For each scheme, Migrate reads the palette path list from the source profile's General
 * registry key and maps each semicolon-separated folder to a target folder through
 * TranslateSourcePathToTargetPath and PathMap. It then backs up and deletes existing target
 * folders, rebuilds the shipped default folder from the user data cache and passes both SchemeInfo
 * objects to MigrateCore. Finally it writes the joined target list into the target profile.
 * ShippedGUIDs and MigratedPaths persist on the instance across calls, and ProfileMigrator must be
 * assigned, as Migrate does first, before GUIDs or profile default paths are read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using Autodesk.AutoCAD.CustomMigrator;
using Autodesk.AutoCAD.Windows.ToolPalette;

namespace Autodesk.AutoCAD.ValraTro
{
    /// <summary>
    /// Catalog migrator specialised for palette schemes; the base class supplies PathMap,
    /// TargetBackupInfo, the product infos and MigrateCore.
    /// </summary>
    public class ToolPaletteMigrator : CatalogMigrator
    {
        #region Properties

        /// <summary>
        /// Holds the destination profile read by LoadToolPaletteGUIDs and
        /// GetDefaultPathFromProfile; it stays null until Migrate assigns it.
        /// </summary>
        protected ProfileMigrator ProfileMigrator
        { get; set; }

        /// <summary>
        /// Purged source location strings already migrated, compared case-insensitively; because
        /// the list lives on the instance, a later scheme or call with the same source string skips
        /// copying but still rewrites the registry.
        /// </summary>
        protected List<string> MigratedPaths
        { get; set; }

        /// <summary>
        /// Used as a set: keys are catalog IDs from the destination profile and every value is
        /// null.
        /// </summary>
        protected Hashtable ShippedGUIDs 
        { get; set; }

        /// <summary>
        /// Any catalog item whose upper-cased ID is not a shipped ID counts as user-modified
        /// without consulting the deep check; only shipped items fall through to the base
        /// comparison.
        /// </summary>
        protected override bool IsSourceItemModifiedByUser(CatalogItem sourceItem, bool bDeepCheck)
        {
            if (!ShippedGUIDs.ContainsKey(sourceItem.ID.ToString().ToUpper()))
            {
                return true;
            }
            else
            {
                return base.IsSourceItemModifiedByUser(sourceItem, bDeepCheck);
            }
        }
        #endregion

        #region Constructors

        public ToolPaletteMigrator(IFileLog logger)
            : base(logger)
        {
            // ShippedGUIDs is deliberately left null here so that Migrate can load it lazily once
            // ProfileMigrator is known.
            MigratedPaths = new List<string>();
        }

        #endregion
        #region Migration Methods

        public void LoadToolPaletteGUIDs()
        {
            // Rebuilt from scratch on each call. If the profile lists no IDs the set stays empty,
            // so every source item is then treated as user-modified; Hashtable.Add throws
            // ArgumentException on a duplicate ID.
            ShippedGUIDs = new Hashtable();
            if (ProfileMigrator.DestProfile.ToolPaletteIDs != null && ProfileMigrator.DestProfile.ToolPaletteIDs.Item != null)
            {
                foreach (MigrationAppProfileToolPaletteIDsItem item in ProfileMigrator.DestProfile.ToolPaletteIDs.Item)
                {
                    ShippedGUIDs.Add(item.ID, null);
                }
            }
        }

        /// <summary>
        /// Performing migration for tool palette and author palette
        /// </summary>
        /// <param name="profileName">Profile user tries to perform migration against</param>
        /// <param name="profileMigrator">The profile migrator providing the destination profile</param>
        public virtual bool Migrate(string profileName, ProfileMigrator profileMigrator)
        {
            ProfileMigrator = profileMigrator;
            // Loaded only on the first Migrate call; later calls with a different profileMigrator
            // keep the first set of IDs.
            if (ShippedGUIDs == null)
            {
                LoadToolPaletteGUIDs();
            }
            var schemeNames = GetSchemeNames();
            // Cleared once per call rather than per scheme, so the logging loop below also walks
            // entries recorded for earlier schemes in this call.
            TargetBackupInfo.Clear();
            foreach (string schemeName in schemeNames)
            {
                // For example "ToolPalette" reads the registry value "ToolPalettePath", whose
                // profile default is looked up under "General\ToolPalettePath".
                string PaletteLocatorKeyName = schemeName + "Path";
                string PaletteLocatorKeyNameInXMLFile = "General\\" + PaletteLocatorKeyName;
                string sourceToolPaletteFileLocation = null;
                string sourceRegisteredToolsLocation = null;
                using (var profileGeneralKey = Migrator.GetProfileGeneralRegKey(SourceProductInfo.m_regRootKey, profileName, false))
                {
                    sourceToolPaletteFileLocation = GetSourcePaletteFileLocationFromRegistry(PaletteLocatorKeyName, PaletteLocatorKeyNameInXMLFile, sourceToolPaletteFileLocation, profileGeneralKey);
                    sourceRegisteredToolsLocation = GetSourceRegisteredToolsPathFromRegistry(sourceRegisteredToolsLocation, profileGeneralKey);
                    FixUncIssue(ref sourceToolPaletteFileLocation);
                }
                LogHelper.LogMessage("Source Palette location is {0}", sourceToolPaletteFileLocation);
                LogHelper.LogMessage("Source Registered Tools location is {0}", sourceRegisteredToolsLocation);

                List<string> compiledTargetLocations = new List<string>();
                List<string> multiMigratedLocations = new List<string>();

                if (!string.IsNullOrEmpty(sourceToolPaletteFileLocation))
                {
                    // Empty entries from doubled or trailing separators are dropped. Each target
                    // is recorded in PathMap under the purged source, so a later scheme with the
                    // same source reuses it, and case-insensitive duplicate targets are kept once.
                    string[] sourceLocations = sourceToolPaletteFileLocation.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string sourceLocation in sourceLocations)
                    {
                        string targetLocation = TranslateSourcePathToTargetPath(schemeName, sourceLocation).PurgePath();
                        PathMap[sourceLocation.PurgePath()] = targetLocation;
                        LogHelper.LogMessage("The corresponding target location to source location \"{0}\" is: \"{1}\"", sourceLocation, targetLocation);
                        if (!compiledTargetLocations.Contains(targetLocation, StringComparer.InvariantCultureIgnoreCase))
                        {
                            compiledTargetLocations.Add(targetLocation);
                        }
                    }
                }
                // This copy of the target list is written to the registry even when the copy step
                // below is skipped.
                multiMigratedLocations.AddRange(compiledTargetLocations);

                // The check uses the whole joined source string, not individual folders, so the
                // same folders listed in a different order are migrated again.
                if (!MigratedPaths.Contains(sourceToolPaletteFileLocation.PurgePath(), StringComparer.InvariantCultureIgnoreCase))
                {
                    // Backup any target directory if they already exist before the migration.
                    BackupTargetDirectory(compiledTargetLocations);

                    var backupFolderString = LocalResources.GetString("LOG_FOLDER_COPY");
                    foreach (TargetBackupInfo tbi in TargetBackupInfo.Values)
                    {
                        if (tbi.BackupSucceeded && !string.IsNullOrEmpty(tbi.BackupLocation))
                        {
                            var logString = string.Format(backupFolderString, tbi.TargetLocation, tbi.BackupLocation);
                            LogHelper.Logger.LogXMLElement(LogOperation.Copy, LogCategory.Palettes, logString);
                        }
                    }

                    // Resolves to <roamable root>\Support\<scheme>_Shipped, e.g.
                    // Support\ToolPalette_Shipped.
                    string targetToolPaletteFileDefaultLocation = GetTargetPaletteFileDefaultLocation(schemeName);

                    ReplaceDefaultPaletteFilesWithUserDataCache(schemeName, targetToolPaletteFileDefaultLocation);

                    // The source scheme uses the registered-tools path read from the registry,
                    // while the target always uses Support\RegisteredTools; both use Shapes.atc
                    // under their own roamable root.
                    SchemeInfo source = new SchemeInfo(schemeName, sourceToolPaletteFileLocation, sourceRegisteredToolsLocation, Path.Combine(MigUtil.GetRoamableRootFolder(SourceProductInfo.m_regRootKey), @"Support\Shapes.atc"));
                    SchemeInfo target = new SchemeInfo(schemeName, targetToolPaletteFileDefaultLocation, Path.Combine(MigUtil.GetRoamableRootFolder(TargetProductInfo.m_regRootKey), @"Support\RegisteredTools"), Path.Combine(MigUtil.GetRoamableRootFolder(TargetProductInfo.m_regRootKey), @"Support\Shapes.atc"));

                    MigrateCore(source, target);


                    // Recorded only after MigrateCore returns, so an exception there leaves the
                    // source eligible for a later attempt.
                    MigratedPaths.Add(sourceToolPaletteFileLocation.PurgePath());
                }
                else
                {
                    LogHelper.LogMessage("Source Palette location is skipped because it is always migrated.");
                }
                // Runs whether or not the copy was skipped, so the target profile always receives
                // the mapped locations.
                MigratePaletteLocationsInRegistry(schemeName, profileName, PaletteLocatorKeyName, sourceToolPaletteFileLocation, multiMigratedLocations);
              
            }
            return true;

        }

        /// <summary>
        /// Doubles a lone backslash after a separator so a UNC entry keeps its leading pair. For
        /// example "C:\A;\server\share" becomes "C:\A;\\server\share", but nothing is changed if
        /// any entry already starts with two backslashes.
        /// </summary>
        protected virtual void FixUncIssue(ref string sourceToolPaletteFileLocation)
        {
            if (sourceToolPaletteFileLocation.Contains(";\\") && !sourceToolPaletteFileLocation.Contains(@";\\"))
            {
                sourceToolPaletteFileLocation = sourceToolPaletteFileLocation.Replace(@";\", @";\\");
            }
        }

        protected virtual string GetSourceRegisteredToolsPathFromRegistry(string sourceRegisteredToolsLocation, RegistryKey profileGeneralKey)
        {
            // Falls back to the profile's default when the registry value is absent, then expands
            // it against the source product.
            sourceRegisteredToolsLocation = profileGeneralKey.GetValue("RegisteredToolsPath", GetDefaultPathFromProfile(@"General\RegisteredToolsPath")).ToString().Expand(SourceProductInfo);
            return sourceRegisteredToolsLocation;
        }

        protected virtual string GetSourcePaletteFileLocationFromRegistry(string registryKeyName, string registryKeyNameInXML, string sourceToolPaletteFileLocation, RegistryKey profileGeneralKey)
        {
            // Same pattern as the registered-tools lookup: registry value first, profile default
            // second, then expansion for the source product.
            sourceToolPaletteFileLocation = profileGeneralKey.GetValue(registryKeyName, GetDefaultPathFromProfile(registryKeyNameInXML)).ToString().Expand(SourceProductInfo);
            return sourceToolPaletteFileLocation;
        }

        /// <summary>
        /// Writes the target list into the writable target profile key. For example ["C:\A",
        /// "C:\B"] becomes "C:\A;C:\B", and an empty list writes an empty string.
        /// </summary>
        protected virtual void MigratePaletteLocationsInRegistry(string schemeName, string profileName, string registryKeyName, string sourceLocations, List<string> targetLocations)
        {
            using (var profileGeneralKey = Migrator.GetProfileGeneralRegKey(TargetProductInfo.m_regRootKey, profileName, true))
            {
                StringBuilder path = new StringBuilder();
                foreach (var targetLocation in targetLocations)
                {
                    try
                    {
                        if (!Directory.Exists(targetLocation))
                        {
                            Directory.CreateDirectory(targetLocation);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed directory creation is only logged; the location is still
                        // written to the registry.
                        LogHelper.LogException("Ignorable exception when creating target directory {0} : {1}", targetLocation, ex.ToString());
                    }
                    path.Append(targetLocation + ";");
                }
                var multiMigratedLocations = path.ToString().TrimEnd(new char[] { ';' });
                profileGeneralKey.SetValue(registryKeyName, multiMigratedLocations);
                LogHelper.Logger.LogXMLElement(LogOperation.Set, LogCategory.ToolPalette, string.Format(LocalResources.GetString("TOOLPALETTE_MIGRATED"), schemeName, sourceLocations, multiMigratedLocations));
            }
        }

        /// <summary>
        /// The existing folder is deleted before copying starts, so a failed copy leaves it missing
        /// or partial.
        /// </summary>
        protected virtual void ReplaceDefaultPaletteFilesWithUserDataCache(string schemeName, string targetToolPaletteLocation)
        {
            if (Directory.Exists(targetToolPaletteLocation))
            {
                Directory.Delete(targetToolPaletteLocation, true);
            }

            RecursivelyCopyDirectory(GetUserDataCacheTPFolder(schemeName), targetToolPaletteLocation);          
        }

        protected virtual string[] GetSchemeNames()
        {
            // ToolPalette runs before AuthorPalette, which decides which scheme first claims
            // PathMap entries and "Migrated" folder numbers.
            return new string[] { "ToolPalette", "AuthorPalette" };
        }

        protected virtual string GetTargetPaletteFileDefaultLocation(string schemeName)
        {
            string roamableFolder = MigUtil.GetRoamableRootFolder(TargetProductInfo.m_regRootKey);
            string shippedFolderName = string.Format(@"Support\{0}_Shipped", schemeName);
            return Path.Combine(roamableFolder, shippedFolderName);

        }

        // We don't physically remove the pre-existing *target* folder, but rename it with _Backup suffix, unless it is already there. This is for safety and there is a caveat that multiple backup folders can exist in AutoCAD 2012->2014 upgrade case.
        public virtual void BackupTargetDirectory(List<string> locationsToBackup)
        {
            foreach (var targetLocation in locationsToBackup)
            {
                var tempInfo = new TargetBackupInfo();
                tempInfo.TargetLocation = targetLocation;

                var roamableFolder = MigUtil.GetRoamableRootFolder(TargetProductInfo.m_regRootKey);
                var supportFolder = Path.Combine(roamableFolder, "Support");
                // Locations outside the target Support folder are skipped without being recorded
                // in TargetBackupInfo.
                if (!MigUtil.Verify(targetLocation.StartsWith(supportFolder, StringComparison.InvariantCultureIgnoreCase)))
                {
                    tempInfo.BackupAlreadyExists = false;
                    tempInfo.BackupSucceeded = false;
                    continue;
                }

                // A missing target counts as a successful backup with no BackupLocation, so
                // nothing is logged for it in Migrate.
                if (!Directory.Exists(targetLocation))
                {
                    tempInfo.BackupAlreadyExists = false;
                    tempInfo.BackupSucceeded = true;
                    AddTargetBackupInfo(tempInfo);
                    continue;
                }

                // For example "...\Support\Migrated ToolPalette 1" backs up to
                // "...\Support\Migrated ToolPalette 1_Backup".
                tempInfo.BackupLocation = targetLocation.PurgePath() + "_Backup";
                try
                {
                    if (!Directory.Exists(tempInfo.BackupLocation))
                    {
                        RecursivelyCopyDirectory(targetLocation, tempInfo.BackupLocation);
                        tempInfo.BackupSucceeded = true;
                    }
                    else
                    {
                        // An existing backup is left untouched, but the target is still deleted
                        // below.
                        tempInfo.BackupAlreadyExists = true;
                        tempInfo.BackupSucceeded = true;
                        AddTargetBackupInfo(tempInfo);
                    }

                    Directory.Delete(targetLocation, true);
                }
                catch (Exception e)
                {
                    // Types are matched exactly, so other IOException subclasses are rethrown; the
                    // finally block records the failed info on both continue and rethrow.
                    tempInfo.BackupSucceeded = false;
                    var eType = e.GetType();
                    // simply skip locked or inaccessible case, the backup is marked as failed.
                    if (eType == typeof(IOException) || eType == typeof (UnauthorizedAccessException) ||
                        eType == typeof (DirectoryNotFoundException))
                    {
                        continue;
                    }
                    // re-throw any other type of exceptions
                    throw;
                }
                finally
                {
                    AddTargetBackupInfo(tempInfo);
                }
            }
        }

        protected virtual void RecursivelyCopyDirectory(string source, string target)
        {
            // CreateDirectory does nothing if the folder exists, but File.Copy below does not
            // overwrite and throws if a file is already there.
            Directory.CreateDirectory(target);

            // copy files
            foreach (var fileName in Directory.GetFiles(source))
            {
                var sourceFileName = Path.GetFileName(fileName);

                var sourceFilePath = Path.Combine(source, sourceFileName);
                var targetFilePath = Path.Combine(target, sourceFileName);

                File.Copy(sourceFilePath, targetFilePath);
                var logString = LocalResources.GetString("LOG_FILE_COPY");
                var message = string.Format(logString, sourceFilePath, targetFilePath);
                LogHelper.Logger.LogXMLElement(LogOperation.Copy, LogCategory.Palettes, message);
                // XOR clears the flag here because the check just proved it is set.
                if ((File.GetAttributes(targetFilePath) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // remove read-only attribute
                    File.SetAttributes(targetFilePath, File.GetAttributes(targetFilePath) ^ FileAttributes.ReadOnly);
                }
            }

            // recursive copy on subdirectories
            foreach (var directoryName in Directory.GetDirectories(source))
            {
                var directory = Path.GetFileName(directoryName);
                var sourceDirectory = Path.Combine(source, directory);
                var targetDirectory = Path.Combine(target, directory);

                RecursivelyCopyDirectory(sourceDirectory, targetDirectory);
            }
        }

        /// <summary>
        /// Returns null when there is no profile or rule list and an empty string when no rule
        /// matches. Otherwise it returns the first rule whose source key matches case-insensitively
        /// and that has a default location.
        /// </summary>
        protected virtual string GetDefaultPathFromProfile(string regKey)
        {
            if (ProfileMigrator.DestProfile == null || ProfileMigrator.DestProfile.TransRule == null)
            {
                return null;
            }
            foreach (MigrationAppProfileTransRule rule in ProfileMigrator.DestProfile.TransRule)
            {
                if (rule.DefaultLocation != null && rule.SrcRegKey.IsEqualNoCase(regKey))
                {
                    return rule.DefaultLocation;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolution order is an existing PathMap entry, then the base suggestion if it differs
        /// and lies under the target support folder, then the first unused "Migrated &lt;scheme&gt;
        /// n" for n from 1 to 98. Otherwise it returns an empty string.
        /// </summary>
        protected override string TranslateSourcePathToTargetPath(string schemeName, string sourcePath)
        {
            // This is to get the initial guess from base logic
            string suggestedPath = base.TranslateSourcePathToTargetPath(schemeName, sourcePath);

            var roamableFolder = MigUtil.GetRoamableRootFolder(TargetProductInfo.m_regRootKey);
            var supportFolder = Path.Combine(roamableFolder, "support");

            // If the source path is same as an existing translated path, then translate it properly
            sourcePath = sourcePath.PurgePath();
            // Migrate adds a source to PathMap only after translating it, so this branch hits only
            // for sources already mapped by an earlier scheme or call.
            if (PathMap.ContainsKey(sourcePath))
            {
                return PathMap[sourcePath];
            }
            
            // If suggested path differs from the source path and lies within the target support folder
            if (suggestedPath.IsEqualNoCase(sourcePath) == false &&
                suggestedPath.StartsWith(supportFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                return suggestedPath;
            }
                
            // Fix the suggestion path to point within target roaming folder.
            var subfolder = string.Format("Migrated {0}", schemeName);
            // For example, if PathMap already holds "...\support\Migrated ToolPalette 1", the loop
            // returns "...\support\Migrated ToolPalette 2".
            for (int i = 1; i < 99; i++)
            {
                suggestedPath = Path.Combine(supportFolder, string.Format("{0} {1}", subfolder, i.ToString()));
                if (!PathMap.Values.Contains(suggestedPath, StringComparer.InvariantCultureIgnoreCase))
                {
                    return suggestedPath;
                }
            }
            return string.Empty;
        }
        #endregion
    }
}
