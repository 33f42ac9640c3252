/*
 * Migrates one per-user registry key of a product profile from one release to another. The reading
 * methods open NodeName under HKEY_CURRENT_USER after MigUtil.StripWOWFromCURegKey, and
 * WriteDestinationValue writes the current value into the destination key after rewriting it for
 * that key. String values may be translated to new file locations, replaced by a default folder
 * taken from the destination profile's translation rules, or dropped; DWORD values for a few known
 * settings are converted or redirected to other keys; binary values are written unchanged.
 * GetFiles gathers the source files that selected path settings point to, and CopyFiles copies
 * them to the destination, creating folders and wizard shortcuts along the way. The base-class
 * fields StringVal, DWordVal, ArrayVal, CurrentValType and currentValueName hold the value being
 * migrated, and StringVal is rewritten in place, so IsFilePathValid and CopyFiles see whatever
 * WriteDestinationValue or ProcessRegistryPaths last stored there.
 */
using System;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Text;
using System.IO;
using Microsoft.Win32;
using RegWalkerEntry = Autodesk.AutoCAD.CustomMigrator.RegWalker.RegEntryAction;

namespace Autodesk.AutoCAD.CustomMigrator
{
    // -----------------------------------------------------------------------------
    public class MigrateRegEntry : RegEntry
    {
        // -----------------------------------------------------------------------------
        public MigrateRegEntry(string nodeName, ProductInfo prodInfo)
        : base(nodeName, prodInfo)
        {
        }

        // -----------------------------------------------------------------------------
        internal override bool CreateDestinationEntry()
        {
            // Returns false without touching the registry when no key path is set. Unlike the
            // other methods, this one uses NodeName as it is, without
            // MigUtil.StripWOWFromCURegKey.
            if (NodeName == null)
                return false;

            RegistryKey hkcu = Registry.CurrentUser;
            // CreateSubKey also opens a key that already exists, so an existing destination key
            // returns true as well; the handle is only needed to prove success.
            RegistryKey newKey = hkcu.CreateSubKey(NodeName);
            if (newKey != null)
            {
                // The handle is closed at once, because WriteDestinationValue later reopens the
                // key for writing by its path.
                newKey.Close();
                return true;
            }
            return false;
        }

        // -----------------------------------------------------------------------------
        internal override void DeleteDestinationEntry()
        {
            // Without a key path there is nothing to delete.
            if (NodeName == null)
                return;

            try
            {
                RegistryKey hkcu = Registry.CurrentUser;
                // The key is deleted only when it can be opened first, so a missing key does
                // nothing; DeleteSubKeyTree removes its values and all of its child keys.
                if (hkcu.OpenSubKey(MigUtil.StripWOWFromCURegKey(NodeName)) != null)
                    hkcu.DeleteSubKeyTree(MigUtil.StripWOWFromCURegKey(NodeName));
            }
            catch (ArgumentException)
            {
                //if it's missing then what's the problem?
            }
            catch (SystemException exp)
            {
                // Other system errors, such as a denied access, are only traced; the method never
                // throws, so the caller cannot tell a failed delete from one that worked.
                string msg = String.Format("User does not have proper permission to write to this key. But they should because it is in HKCU. Name:{0} Msg:{1}", NodeName, exp.Message);
                Trace.TraceError(msg);
            }
        }

        // -----------------------------------------------------------------------------
        internal override bool ValidateSource()
        {
            RegistryKey hkcu = Registry.CurrentUser;
            // The source counts as valid exactly when its key can be opened for reading; its
            // values are not checked.
            RegistryKey rKey = hkcu.OpenSubKey(MigUtil.StripWOWFromCURegKey(NodeName));
            if (rKey == null)
                return false;

            rKey.Close();
            return true;
        }

        // -----------------------------------------------------------------------------
        internal override bool WriteDestinationValue(ProfileMigrator profileMigrator, RegWalkerEntry action)
        {
            // Without a key path nothing is written and the method returns false.
            if (NodeName == null)
                return false;

            // Stays true for string, DWORD and binary values even when a value is deliberately
            // skipped; only an unhandled value type turns it false, and the exceptions caught
            // below leave it as it is.
            bool migrated = true;

            RegistryKey hkcu = Registry.CurrentUser;
            RegistryKey hkcuNew;

            // -----------------------------------------------------------------------------
            try
            {
                // The key is opened writable under the same stripped path the reading methods use;
                // if it is absent, OpenSubKey returns null and the first SetValue call lands in
                // the catch below.
                hkcuNew = hkcu.OpenSubKey(MigUtil.StripWOWFromCURegKey(NodeName), true);
                // Each branch below only decides between Ignore and an action that writes. The
                // writes at the end of each case treat Migrate and Copy alike, and the action
                // passed in by the walker matters only for the ForceMigrate route.
                RegWalkerEntry doReg = RegWalkerEntry.Migrate;
                // Holds the translated or rebuilt path; it stays null until a branch sets it.
                string transFilePath = null;
                switch (CurrentValType)
                {
                    // -----------------------------------------------------------------------------  
                    case ValType.String:


                        // Multi-path values are rebuilt by HandleMultiPath. An empty result means
                        // no entry survived, so the value is skipped instead of being written as
                        // an empty string.
                        if (ProfileMigrator.IsMultiPath(this))
                        {
                            transFilePath = HandleMultiPath(profileMigrator);

                            if (transFilePath.Length == 0)
                                doReg = RegWalkerEntry.Ignore;
                            else
                                StringVal = transFilePath;
                        }
                        else if (RegKeyMatch(@"Editor Configuration\MainDictionary"))
                        {
                            //fixed bug #437615: skip updating the registry key storing the spell checking dictionary file
                            if (profileMigrator.SrcProdInfo.IsBeforeSpago())
                            {
                                // For sources before Spago, the destination keeps its own
                                // dictionary setting.
                                doReg = RegWalkerEntry.Ignore;
                            }
                            else
                            {
                                // For later sources the dictionary value is written unchanged.
                                doReg = RegWalkerEntry.Migrate;
                            }
                        }
                        else if (RegKeyMatch(@"General\WSCURRENT"))
                        {
                            // For sources before Ironman, a current workspace that Is2DWorkspace
                            // recognizes is renamed to the 2D workspace name used after Ironman;
                            // any other workspace name is written as it was.
                            if (profileMigrator.SrcProdInfo.IsBeforeIronman() &&
                                SpecialHandleUtil.Is2DWorkspace(StringVal))
                            {
                                StringVal = SpecialHandleUtil.Workspace2DNameAfterIronman;
                            }
                        }
                        else
                        {
                            // TranslateFilePath maps the source path into the destination layout.
                            // Comparing the result with the source value, after expanding that
                            // value through the product's environment variables, tells whether the
                            // path lies in a folder that changes between the two products.
                            transFilePath = profileMigrator.TranslateFilePath(StringVal);

                            // Taken only by per-user migrations whose path changed on translation;
                            // machine migrations never enter this branch.
                            if (profileMigrator.SrcProdInfo.m_migrationType != ProductInfo.MigrationType.Machine &&
                                !StringUtil.EqualsIgnoreCase(transFilePath, _prodInfo.EnvVars.Expand(StringVal)))
                            {
                                // Fix for bug 301459:  Files in the 'Roaming' settings do not copy
                                // to the new install of the product.  There are numerous settings
                                // in the 'Roaming' section, which are considered 'Supplemental
                                // Ini Paths'.
                                //
                                // A route named 'ForceMigrate' is available for these settings.
                                // Here we check if we're running in that route, and if we are
                                // we will migrate all values in the subtree.

                                if (action == RegWalkerEntry.ForceMigrate)
                                {
                                    // On the ForceMigrate route, every value in the subtree is
                                    // written with its translated path.
                                    doReg = RegWalkerEntry.Migrate;
                                    StringVal = transFilePath;
                                }
                                else
                                {
                                    // On any other route the destination keeps its own value.
                                    doReg = RegWalkerEntry.Ignore;
                                }
                            }
                            else
                            {
                                // If both the source and destination registry contain the same file path as the default path at installation
                                // then ignore writting to the destination. Otherwise, copy to the destination registry.

                                string defaultFilePath = (string)profileMigrator.GetDefaultEntry(this, profileMigrator.DestProdInfo.m_regRootKey);

                                // When the destination's default for this entry equals the source
                                // value, ignoring case, writing would only restate that default.
                                // StringVal is compared here without expanding its environment
                                // variables.
                                if (defaultFilePath != null &&
                                    StringUtil.EqualsIgnoreCase(defaultFilePath, StringVal))
                                {
                                    doReg = RegWalkerEntry.Ignore;
                                }
                                else
                                {
                                    // Otherwise the translated path replaces StringVal before it
                                    // is written.
                                    doReg = RegWalkerEntry.Copy;
                                    StringVal = transFilePath;
                                }
                            }
                        }

                        // Both Migrate and Copy lead to a write; only Ignore skips the value.
                        if (doReg != RegWalkerEntry.Ignore)
                        {
                            // Path checking runs only for entries that a destination translation
                            // rule gives a default location. ProcessRegistryPaths may swap
                            // StringVal for that default or remove invalid parts of a path list,
                            // and it can leave an empty string, which is still written.
                            if (GetDefaultFromFile(profileMigrator) != null)
                            {
                                ProcessRegistryPaths(profileMigrator);
                            }

                            // Write the value to the registry.
                            //
                            hkcuNew.SetValue(currentValueName, StringVal);
                        }
                        break;

                    // ----------------------------------------------------------------------------- 
                    case ValType.DWord:
                        // The save format is converted only for sources flagged isAcad or isLT.
                        // For other sources doReg stays Migrate and the DWORD is written
                        // unchanged.
                        if (RegKeyMatch(@"General\DefaultFormatForSave"))
                        {
                            // list of products where we don't want to migrate this key
                            // --autocad
                            // --autocad lt
                            if (profileMigrator.SrcProdInfo.isAcad ||
                                profileMigrator.SrcProdInfo.isLT
                                )
                            {
                                string errMsg = ProfileMigrator.LocalResources.GetString("SAVE_FILE_FORMAT");
                                // The warning text is built here but logged only when an R13 or
                                // R14 format is raised below.
                                errMsg = String.Format(errMsg, profileMigrator.DestProdInfo.m_product);

                                // A 2004 file format from a source prior to the Rio release
                                // is converted to the 2007 file format.

                                if (DWordVal == Convert.ToInt32(ProfileMigrator.FileFormat.k2004_dwg)
                                    && profileMigrator.SrcProdInfo.IsBeforePostRio())
                                {
                                    // Example: a kR2004 value from a source before PostRio is
                                    // raised to k2007_dwg; from a later source it is kept.
                                    DWordVal = Convert.ToInt32(ProfileMigrator.FileFormat.k2007_dwg);
                                }

                                //Setting the default dwg format to 2007 for the following condition
                                //when going from Autocad 2000i to Autocad Civil3D
                                if (DWordVal == Convert.ToInt32(ProfileMigrator.FileFormat.k2000_dwg)
                                    && profileMigrator.SrcProdInfo.IsBeforeRedDeer())
                                {
                                    DWordVal = Convert.ToInt32(ProfileMigrator.FileFormat.k2007_dwg);
                                }

                                // The checks run in order, so a kR14_dwg value ends as k2000_dwg
                                // even for a source before RedDeer, because the 2000-to-2007 step
                                // was already passed by then.
                                if (DWordVal == Convert.ToInt32(ProfileMigrator.FileFormat.kR13_dwg)
                                    || DWordVal == Convert.ToInt32(ProfileMigrator.FileFormat.kR14_dwg))
                                {
                                    DWordVal = Convert.ToInt32(ProfileMigrator.FileFormat.k2000_dwg);

                                    // The warning goes to the text log and also to the XML log as
                                    // a Registry error.
                                    profileMigrator.Logger.Log2File(errMsg);
                                    profileMigrator.Logger.LogXMLElement(
                                        LogOperation.Registry,
                                        LogCategory.Error,
                                        errMsg);

                                }

                                // DXF formats follow the same pattern and end as k2000_dxf, with
                                // the same warning.
                                if (DWordVal == Convert.ToInt32(ProfileMigrator.FileFormat.kR13_dxf)
                                    || DWordVal == Convert.ToInt32(ProfileMigrator.FileFormat.kR14_dxf))
                                {
                                    DWordVal = Convert.ToInt32(ProfileMigrator.FileFormat.k2000_dxf);

                                    profileMigrator.Logger.Log2File(errMsg);
                                    profileMigrator.Logger.LogXMLElement(
                                        LogOperation.Registry,
                                        LogCategory.Error,
                                        errMsg);
                                }
                                // Copy leads to the same write below as Migrate.
                                doReg = RegWalkerEntry.Copy;
                            }

                        }
                        //When setting starup skip all dialog settings in the static profile
                        else if (RegKeyMatch(@"General\NoStartUpDialog"))
                        {
                            //open the profiles key and set the usestartupdialog value to zero
                            RegistryKey regKey;
                            regKey = Registry.CurrentUser;
                            // The profile key's path is built from this key's path by removing the
                            // text "NoStartUpDialog" and prefixing the destination root plus
                            // "\Profiles\". What remains must name an existing key under
                            // HKEY_CURRENT_USER, or nothing is set.
                            string keyStr = profileMigrator.DestProdInfo.m_regRootKey + @"\Profiles\" + this.NodeName.Replace("NoStartUpDialog", "");
                            RegistryKey regKey1 = regKey.OpenSubKey(MigUtil.StripWOWFromCURegKey(keyStr), true);
                            // If the profile key is missing, nothing is set, but the value is
                            // still not migrated.
                            if (regKey1 != null)
                            {
                                // The value itself is not migrated; instead the profile's
                                // UseStartUpDialog is forced to 0.
                                regKey1.SetValue("UseStartUpDialog", 0);
                                regKey1.Close();
                            }
                            doReg = RegWalkerEntry.Ignore;
                        }
                        //When the Today startup dialog option is set, make sure the profile has a UseStartUpDialog value of ONE.
                        else if (RegKeyMatch(@"General Configuration\Use TODAY as Startup dialog"))
                        {
                            //open the profiles key
                            RegistryKey regKey;
                            regKey = Registry.CurrentUser;
                            // Here the path is built by replacing the "\General Configuration\Use
                            // TODAY as Startup dialog" tail with "\General", so the flag goes to
                            // the profile's General key.
                            string keyStr = profileMigrator.DestProdInfo.m_regRootKey + @"\Profiles\" + this.NodeName.Replace(@"\General Configuration\Use TODAY as Startup dialog", @"\General");
                            RegistryKey regKey1 = regKey.OpenSubKey(MigUtil.StripWOWFromCURegKey(keyStr), true);
                            if (regKey1 != null)
                            {
                                // An existing UseStartUpDialog is kept, for example the 0 written
                                // by the NoStartUpDialog branch; only a missing value is set to 1.
                                if (regKey1.GetValue("UseStartUpDialog") == null)
                                {
                                    regKey1.SetValue("UseStartUpDialog", 1);
                                    regKey1.Close();
                                }
                            }
                            // As with NoStartUpDialog, this value is used here and not written
                            // itself.
                            doReg = RegWalkerEntry.Ignore;
                        }
                        // There are issues with migrating the ucs icon size from older releases.
                        // 
                        // This algorithm converts from the registry size to
                        // the supported client.
                        //
                        // The purpose of this algorithm is to discretize the registry size
                        // into the client size.
                        else if (RegKeyMatch(@"Editor Configuration\UcsIconSize") &&
                                 profileMigrator.SrcProdInfo.IsBeforeHammer() &&
                                 DWordVal >= 5)
                        {
                            // Sizes of 5 or more from sources before Hammer are mapped by two
                            // linear pieces and then rounded with Math.Round's default rule, which
                            // rounds .5 to the even number. Traced: 5 gives 6.4285…×5 − 27.1428… =
                            // 5; 12 gives 50; 13 gives 0.5421…×13 + 43.4939… ≈ 50.54, so 51; 95
                            // gives 95. So 5..12 spreads over 5..50, 13..95 is squeezed into
                            // 51..95, and values below 5 or above 95 pass through unchanged.
                            if (DWordVal <= 12)
                            {
                                // solve for client conversion factor c given size
                                // using algebra (k3x3-k2) -> (k2x2-k1)
                                double vc = 6.428571428571429 * DWordVal - 27.142857142857142;

                                //round the value to the nearest whole number
                                DWordVal = (int)System.Math.Round(vc, 0);
                            }
                            else if (DWordVal <= 95)
                            {
                                // solve for client conversion factor c given size
                                // using algebra (k3x3-k2) -> (k2x2-k1)
                                double vc = (.54216867469879510 * (double)DWordVal) + 43.493975903614455;

                                // round the value to the nearest whole number
                                DWordVal = (int)System.Math.Round(vc, 0);
                            }
                        }

                        // Only the two startup branches set Ignore, so every other DWORD is
                        // written, converted or not.
                        if (doReg != RegWalkerEntry.Ignore)
                        {
                            hkcuNew.SetValue(currentValueName, DWordVal);
                        }

                        break;

                    // ----------------------------------------------------------------------------- 
                    case ValType.Binary:
                        // Binary data is written as it is, with no translation.
                        hkcuNew.SetValue(currentValueName, ArrayVal);
                        break;

                    // ----------------------------------------------------------------------------- 
                    default:
                        // A value type not handled here is not written, and the method returns
                        // false.
                        migrated = false;
                        break;
                }

                // The key is closed here only when no exception occurred.
                hkcuNew.Close();
            }
            catch (SystemException exp)
            {
                // Any SystemException from opening or writing, including an access error, is
                // traced with the value name and swallowed; the method then returns migrated as it
                // stood.
                string msg = String.Format("User does not have proper permission to write to this key. But they should because it is in HKCU. Name:{0} Msg:{1}", currentValueName, exp.Message);
                Trace.TraceError(msg);
            }
            return migrated;
        }
        // -----------------------------------------------------------------------------
        internal void ProcessRegistryPaths(ProfileMigrator profileMigrator)
        {
            //avemap string col might get changed (invalid entries removed). So need the original value.
            // this is only used for verbose logging
            string originalVal = StringVal;

            // Collects the entries that survive, in order and without case-insensitive duplicates.
            // The default is added at most once, however many entries are invalid.
            StringCollection migratedVal = new StringCollection();
            string[] paths = null;
            // Set from the rule's default location below; it also fills the {1} slot of every log
            // message.
            string defaultValue = string.Empty;

            // Use this flag to avoid one path appearing multiple times.
            bool validValGotStored = false;
            // Environment variables in the default are expanded with this product's environment,
            // so it can be compared with the expanded entries.
            defaultValue = GetDefaultFromFile(profileMigrator);
            if (!string.IsNullOrEmpty(defaultValue) &&
                defaultValue.Contains("%"))
            {
                defaultValue = _prodInfo.EnvVars.Expand(defaultValue);
            }

            // The same test WriteDestinationValue uses; here it decides both the split below and
            // the join at the end.
            bool canBeMultiPath = ProfileMigrator.IsMultiPath(this);

            if (canBeMultiPath)
            {
                // Splits into at most 100 pieces, so anything after the 99th separator stays
                // joined in the last piece. Empty pieces, such as those from "a;;b;", are dropped.
                paths = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                // A single-path value is treated as one entry, and the loop checks its folder, not
                // the file itself.
                paths = new string[] { StringVal };
            }

            for (int i = 0; i < paths.Length; i++)
            {
                string item = paths[i];

                string invalidPathMsg = "";
                // This guard matters mainly for the single-entry case, since split entries are
                // never empty.
                if (item.Length > 0)
                {
                    if (!canBeMultiPath)
                    {
                        item = System.IO.Path.GetDirectoryName(item);
                        if (String.IsNullOrEmpty(item))
                        {
                            continue;
                        }
                    }

                    if (item.Contains("%"))
                    {
                        // Expanding with this entry's product environment lets the checks below
                        // test real folders.
                        item = _prodInfo.EnvVars.Expand(item);
                    }

                    // Any exception while checking one entry, for example from DriveInfo or
                    // Directory.Exists, leaves that entry out of the result; the loop then goes on
                    // to the next entry.
                    try
                    {
                        // Validity-check the path
                        DriveInfo drive = null;
                        bool isProbablyADriveMapping = false;
                        bool isRelativePath = false;
                        bool isEntirelyInvalid = false;

                        // get the roots to see if it's a network path
                        string root = System.IO.Path.GetPathRoot(item);
                        // The path is classified by the length of its root: "C:\" (3 characters)
                        // is a drive whose type is queried; "C:" (2 characters, as in "C:Temp") is
                        // drive-relative; any other root, such as a UNC "\\server\share" or the
                        // empty root of a relative path, is treated like a network mapping.
                        if (!String.IsNullOrEmpty(root) && root.Length == 3)
                        {
                            drive = new DriveInfo(root);
                            if (drive != null) // for the warning C6502
                            {
                                // A network drive letter is flagged, so its folder is tested with
                                // Directory.Exists below.
                                if (drive.DriveType == DriveType.Network)
                                {
                                    isProbablyADriveMapping = true;
                                }
                            }
                        }
                        else if (!String.IsNullOrEmpty(root) && root.Length == 2)
                        {
                            // Example: the root "C:" of "C:Temp" marks the path as drive-relative.
                            isRelativePath = true;
                        }
                        else
                        {
                            isProbablyADriveMapping = true;
                        }

                        // Drive-relative paths are always replaced by the default.
                        if (isRelativePath)
                        {
                            // a drive-relative path is not a valid value
                            isEntirelyInvalid = true;

                            invalidPathMsg = ProfileMigrator.LocalResources.GetString("LOG_REGISTRY_INVALID_PATH_CHGD");
                            // The message arguments are the expanded entry and the default, which
                            // is empty when no rule gives one.
                            invalidPathMsg = String.Format(invalidPathMsg, item, defaultValue);
                        }
                        else
                        {
                            // Network and unclassified paths are kept only if the folder exists
                            // right now.
                            if (isProbablyADriveMapping)
                            {
                                // network path
                                if (!Directory.Exists(item))
                                {
                                    // convert the path to use the default value in the user's
                                    // environment.
                                    isEntirelyInvalid = true;

                                    invalidPathMsg = ProfileMigrator.LocalResources.GetString("LOG_REGISTRY_NETWORK_PATH_CHGD");
                                    invalidPathMsg = String.Format(invalidPathMsg, item, defaultValue);
                                }
                            }
                            else if (drive == null || drive.DriveType != DriveType.Fixed)
                            {
                                // removable path
                                //
                                // convert the path to use the default value in the user's
                                // environment.
                                isEntirelyInvalid = true;

                                // Drives that are not fixed, such as removable, optical or unknown
                                // drives, are replaced by the default even when the folder exists.
                                invalidPathMsg = ProfileMigrator.LocalResources.GetString("LOG_REGISTRY_REMOVABLE_PATH_CHGD");
                                invalidPathMsg = String.Format(invalidPathMsg, item, defaultValue);
                            }
                            else if (drive != null && drive.DriveType == DriveType.Fixed && !Directory.Exists(item))
                            {
                                // fixed drive on the local machine, but folder doesn't exist.
                                // Attempt to create it.
                                try
                                {
                                    // A missing folder on a fixed local drive is created so the
                                    // path can be kept; this changes the disk during the registry
                                    // step.
                                    Directory.CreateDirectory(item);
                                }
                                catch (Exception)
                                {
                                    //can't create it so don't migrate it into the registry
                                    // convert the path to use the default value in the user's 
                                    // environment.
                                    isEntirelyInvalid = true;

                                    invalidPathMsg = ProfileMigrator.LocalResources.GetString("LOG_REGISTRY_FAILED_CREATING_PATH_CHGD");
                                    invalidPathMsg = String.Format(invalidPathMsg, item, defaultValue);
                                }
                            }
                        }

                        // An invalid entry is not kept; the default takes its place, but only
                        // once.
                        if (isEntirelyInvalid)
                        {
                            // With no default, an invalid entry just drops out of the result.
                            if (!String.IsNullOrEmpty(defaultValue) &&
                                !validValGotStored)
                            {
                                // A default that already came in as a valid entry also counts as
                                // stored, so it is not added twice.
                                foreach (string val in migratedVal)
                                {
                                    if (String.Compare(val, defaultValue, true) == 0)
                                    {
                                        validValGotStored = true;
                                        break;
                                    }
                                }

                                if (!validValGotStored)
                                {
                                    migratedVal.Add(defaultValue);
                                    validValGotStored = true;
                                }
                            }
                            // Every invalid entry is logged as an error, whether or not a default
                            // was available.
                            profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.Error, invalidPathMsg);
                        }
                        else
                        {
                            bool repeatingItem = false;
                            // No need to store repeating valid values
                            foreach (string val in migratedVal)
                            {
                                // The comparison ignores case, so "C:\Fonts" and "c:\fonts"
                                // collapse into the first one seen.
                                if (String.Compare(val, item, true) == 0)
                                {
                                    repeatingItem = true;
                                    break;
                                }
                            }

                            if (!repeatingItem)
                            {
                                migratedVal.Add(item);
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }

            // Converting from StringCollection to string.

            // Due to the above validity-checking, we can no longer assume that the migrated
            // value shouldn't be empty.
            if (canBeMultiPath)
            {
                // migrate filePath;filePath;filePath;
                if (migratedVal.Count <= 0)
                {
                    // With no surviving entries, the path list becomes an empty string, and the
                    // caller still writes it.
                    StringVal = string.Empty;
                }
                else if (migratedVal.Count == 1)
                {
                    StringVal = migratedVal[0];
                }
                else
                {
                    // Example: the entries "C:\A" and "C:\B" give "C:\A;C:\B", with no separator
                    // at the end.
                    StringBuilder filePath = new StringBuilder(migratedVal[0]);
                    for (int i = 1; i < migratedVal.Count; i++)
                    {
                        filePath.Append(";");
                        filePath.Append(migratedVal[i]);
                    }
                    StringVal = filePath.ToString();
                }
            }
            else
            {
                // A single path is replaced only when the default was put in its place; for
                // example, an invalid "E:\Old\x.dic" becomes the default folder, with no file
                // name. When the folder was valid, migratedVal holds that folder, but StringVal
                // keeps the full original value.
                if (migratedVal.Count == 1 && validValGotStored)
                {
                    StringVal = migratedVal[0];
                }
                else if (StringVal.Contains("%"))
                {
                    // No change was made to the value.
                    StringBuilder sb = new StringBuilder();
                    sb.Append(String.Format("Old Value: {0}\n", originalVal));
                    sb.Append(String.Format("New Value: {0}\n", StringVal));
                    sb.Append(String.Format("Is Multi-Path: {0}\n", canBeMultiPath.ToString()));
                }
            }
        }
        // -----------------------------------------------------------------------------
        internal bool IsFilePathValid(ProfileMigrator profileMigrator, string target)
        {
            // Decides whether a target file sits directly in one of the folders this value names;
            // CopyFiles uses it for AVEMAPS. For a path list, each entry is compared as written,
            // without expanding environment variables, against the target's parent folder.
            if (ProfileMigrator.IsMultiPath(this))
            {
                string[] values = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i].Length == 0)
                        continue;

                    string valueDir = values[i];
                    string targetParent = System.IO.Path.GetDirectoryName(target);
                    // Example: the target "C:\Tex\wood.jpg" has the parent "C:\Tex", which matches
                    // the entry "c:\tex".
                    if (StringUtil.EqualsIgnoreCase(targetParent, valueDir))
                        return true;
                }
            }
            else
            {
                // For a single path, both sides are cut down to their folders, so any file in the
                // same folder as StringVal passes.
                string targetParent = System.IO.Path.GetDirectoryName(target);
                string srcParent = System.IO.Path.GetDirectoryName(StringVal);

                if (StringUtil.EqualsIgnoreCase(targetParent, srcParent))
                    return true;
            }
            // Also reached when no entry matches or the list is empty.
            return false;
        }
        // -----------------------------------------------------------------------------
        internal string GetDefaultFromFile(ProfileMigrator profileMigrator)
        {
            // Both the destination profile and its rule array must exist; otherwise there is no
            // default, and callers skip putting a default in place.
            bool migrateDefaults = profileMigrator.DestProfile != null &&
                    profileMigrator.DestProfile.TransRule != null;

            // audit registry
            if (migrateDefaults)
            {
                // Rules are scanned in array order, and the first one that has a DefaultLocation
                // and whose SrcRegKey matches this entry wins, so the order of the rules decides
                // between overlapping keys.
                for (int i = 0; i < profileMigrator.DestProfile.TransRule.Length; i++)
                {
                    MigrationAppProfileTransRule tr = profileMigrator.DestProfile.TransRule[i];
                    if (tr.DefaultLocation != null &&
                            RegKeyMatch(tr.SrcRegKey))
                    {
                        // Callers append a separator and a file name to the location, or compare
                        // it with folder paths that have no trailing separator, so it must not end
                        // with a backslash. The assert checks this only in debug builds.
                        Debug.Assert(tr.DefaultLocation.EndsWith(@"\") == false);

                        return tr.DefaultLocation;
                    }
                }
            }

            // Null means no rule applies; WriteDestinationValue then skips ProcessRegistryPaths.
            return null;
        }
        // -----------------------------------------------------------------------------
        internal override void CopyFiles(ProfileMigrator profileMigrator, RegValuePair sourceValue, StringCollection actualFilePaths)
        {
            string dbgMsg = "";

            // actualFilePaths holds the real source files, and values holds the names used to work
            // out the targets; by default both are the same list. They are indexed together, so
            // values must not be longer than actualFilePaths.
            StringCollection values = actualFilePaths;

            if (sourceValue != null)
            {
                // When a source value pair is given, its file list supplies the target names,
                // while actualFilePaths still supplies the files to read.
                values = sourceValue.Files;
            }

            if (RegKeyMatch(@"General\AVEMAPS"))
            {
                // Each file is handled in its own try block, so one failure is logged and sets
                // Migrator.m_bErrors while the other files are still copied.
                for (int i = 0; i < values.Count; i++)
                {
                    try
                    {
                        // only copy files which actually exist.
                        if (!File.Exists((string)actualFilePaths[i]))
                            continue;

                        string target = values[i];

                        // The textures are automatically installed into "%AllUsersRootFolder%Textures",
                        // so a source in "%RoamableRootFolder%Textures" is redirected there.
                        string indicator = profileMigrator.SrcProdInfo.EnvVars.Encode(values[i]);
                        // Encoding turns the absolute path back into its environment-variable
                        // form, so the textures folder is recognized whatever the user's profile
                        // folder is.
                        if (StringUtil.EqualsIgnoreCase(indicator, @"%RoamableRootFolder%Textures"))
                        {
                            // Example: "%RoamableRootFolder%Textures" becomes
                            // "%AllUsersRootFolder%Textures" before translation.
                            target = indicator.Replace(@"%RoamableRootFolder%", @"%AllUsersRootFolder%");
                        }

                        // use absolute path to make sure we haven't jumped back to the source during redirecting
                        target = profileMigrator.TranslateFilePath(target);

                        // check parent of target path to match a criterion used in AVEMAPS mangement
                        if (!IsFilePathValid(profileMigrator, target))
                        {
                            // When the target falls outside the folders named in StringVal, only
                            // the file name is kept and it is moved onto the rule's default
                            // folder; with no default, the target becomes empty.
                            string fileName = System.IO.Path.GetFileName(target);
                            target = "";
                            string defaultPath = GetDefaultFromFile(profileMigrator);
                            if (defaultPath != null)
                            {
                                target = defaultPath;
                                target += System.IO.Path.DirectorySeparatorChar;
                                target += fileName;
                            }
                        }

                        // only copy files if StringVal defined
                        if (target.Length > 0)
                        {
                            // Reached only with a non-empty target; an empty target skips the file
                            // without any log entry.
                            CachedFileCopier.Copy((string)actualFilePaths[i], target, true);
                            dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("COPY_SUMMARY"), actualFilePaths[i], target);
                            profileMigrator.Logger.Log2File(dbgMsg);
                            profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.FileCopy, dbgMsg);
                        }
                    }
                    catch (Exception e)
                    {
                        dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("ERROR_FILE_IO"), e.Message);
                        profileMigrator.Logger.Log2File(dbgMsg);
                        profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.Error, dbgMsg);
                        Migrator.m_bErrors = true;
                    }
                }
            }
            else if (RegKeyMatch(@"General\PrinterConfigDir"))
            {
                // The reference folder is the rule's default expanded for the source, or, when
                // there is none, the source's roamable root plus "plotters".
                string oldPath = GetDefaultFromFile(profileMigrator);
                oldPath = profileMigrator.SourceExpand(oldPath);

                if (String.IsNullOrEmpty(oldPath))
                {
                    oldPath = MigUtil.GetRoamableRootFolder(profileMigrator.SrcProdInfo.m_regRootKey)
                        + "plotters";
                }

                // A failure while creating the folder or the shortcut is caught by the outer
                // handler, which then skips copying any file for this key.
                try
                {
                    string pmp_path = "";
                    // A PrinterConfigDir that differs from the reference folder is treated as a
                    // user folder. A PC3 subfolder named after the product is created in it, along
                    // with a shortcut to AddPlWiz.exe in the destination's install folder, and the
                    // files are then copied flat into that subfolder.
                    if (!StringUtil.EqualsIgnoreCase(oldPath, StringVal))
                    {
                        pmp_path = StringVal + "\\" + ProfileMigrator.LocalResources.GetString("PC3_FILES_DIR");
                        // The resource string is a format string, and the product name fills its
                        // slot.
                        pmp_path = String.Format(pmp_path, _prodInfo.m_productName);
                        // CreateDirectory also succeeds when the folder already exists.
                        Directory.CreateDirectory(pmp_path);

                        //if its a user-defined path  create "Pc3 Files"
                        IWshRuntimeLibrary.IWshShell cls =
                            new IWshRuntimeLibrary.WshShell() as IWshRuntimeLibrary.IWshShell;
                        IWshRuntimeLibrary.IWshShortcut shortCut = (IWshRuntimeLibrary.IWshShortcut)
                                                                   cls.CreateShortcut(pmp_path + "\\" + ProfileMigrator.LocalResources.GetString("ADD_PLOT_WIZARD_LNK") + ".lnk");

                        shortCut.TargetPath = MigUtil.GetAppInstallDir(profileMigrator.DestProdInfo.m_regRootKey) + "AddPlWiz.exe";
                        shortCut.Description = "Autodesk Hardcopy Add-A-Plotter Wizard";
                        shortCut.WorkingDirectory = pmp_path;
                        shortCut.IconLocation = MigUtil.GetAppInstallDir(profileMigrator.DestProdInfo.m_regRootKey) + "AddPlWiz.exe, 0";
                        shortCut.Save();
                    }

                    // When pmp_path is set, each file keeps only its name; otherwise its
                    // translated path decides the target folder, which is created when missing.
                    for (int i = 0; i < values.Count; i++)
                    {
                        try
                        {
                            // only copy files which actually exist.
                            if (!File.Exists((string)actualFilePaths[i]))
                                continue;

                            // use absolute path to make sure we haven't jumped back to the source during redirecting
                            string target;
                            if (pmp_path.Length > 0)
                            {
                                target = pmp_path + "\\" + Path.GetFileName(values[i]);
                            }
                            else
                            {
                                target = profileMigrator.TranslateFilePath(values[i]);
                            }
                            string fullPath = Path.GetDirectoryName(target);

                            if (!Directory.Exists(fullPath))
                                Directory.CreateDirectory(fullPath);

                            CachedFileCopier.Copy(actualFilePaths[i], target, true);
                            dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("COPY_SUMMARY"), actualFilePaths[i], target);
                            profileMigrator.Logger.Log2File(dbgMsg);
                            profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.FileCopy, dbgMsg);
                        }
                        catch (Exception e)
                        {
                            dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("ERROR_FILE_IO"), e.Message);
                            profileMigrator.Logger.Log2File(dbgMsg);
                            profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.Error, dbgMsg);
                            Migrator.m_bErrors = true;
                        }
                    }
                }
                catch (Exception e)
                {
                    dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("ERROR_FILE_IO"), e.Message);
                    profileMigrator.Logger.Log2File(dbgMsg);
                    profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.Error, dbgMsg);
                    Migrator.m_bErrors = true;
                }
            }
            else if (RegKeyMatch(@"General\PrinterStyleSheetDir"))
            {
                // In machine migrations, files always keep their translated locations.
                bool autoHostIntoAllUsers = profileMigrator.SrcProdInfo.m_migrationType == ProductInfo.MigrationType.Machine;

                bool hasPathChanged = false;
                string targetPath = profileMigrator.TranslateFilePath(StringVal);
                hasPathChanged = !StringUtil.EqualsIgnoreCase(targetPath, StringVal);

                // In per-user migrations whose folder changes on translation, all style files are
                // gathered into one default folder instead.
                bool useDefault = autoHostIntoAllUsers ? false : hasPathChanged;

                //set to default path if it's a user-defined path

                string oldPath = String.Empty;
                if (useDefault)
                {
                    oldPath = GetDefaultFromFile(profileMigrator);
                    // Unlike PrinterConfigDir, the rule's default is expanded here with
                    // TargetExpand, while the fallback still uses the source's roamable root plus
                    // "Plotters\Plot Styles".
                    oldPath = profileMigrator.TargetExpand(oldPath);

                    if (String.IsNullOrEmpty(oldPath))
                    {
                        oldPath = MigUtil.GetRoamableRootFolder(profileMigrator.SrcProdInfo.m_regRootKey)
                            + @"Plotters\Plot Styles";
                    }
                }

                for (int i = 0; i < values.Count; i++)
                {
                    try
                    {
                        // only copy files which actually exist.
                        if (!File.Exists((string)actualFilePaths[i]))
                            continue;

                        string target = string.Empty;
                        if (useDefault)
                        {
                            // Only the file name is kept, so every file lands directly in the
                            // default folder.
                            target = oldPath + "\\" + System.IO.Path.GetFileName(values[i]);
                        }
                        else
                        {
                            // use absolute path to make sure we haven't jumped back to the source during redirecting
                            target = profileMigrator.TranslateFilePath(values[i]);
                        }

                        string fullPath = Path.GetDirectoryName(target);

                        if (!Directory.Exists(fullPath))
                            Directory.CreateDirectory(fullPath);

                        // The copy is skipped when source and target name the same file, ignoring
                        // case, so a file is never copied onto itself.
                        if (!actualFilePaths[i].Equals(target, StringComparison.OrdinalIgnoreCase))
                        {

                            CachedFileCopier.Copy(actualFilePaths[i], target, true);
                            dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("COPY_SUMMARY"), actualFilePaths[i], target);
                            profileMigrator.Logger.Log2File(dbgMsg);
                            profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.FileCopy, dbgMsg);
                        }
                    }
                    catch (Exception e)
                    {
                        dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("ERROR_FILE_IO"), e.Message);
                        profileMigrator.Logger.Log2File(dbgMsg);
                        profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.Error, dbgMsg);
                        Migrator.m_bErrors = true;
                    }
                }
            }
            else
            {
                // For all other keys, each file goes to its translated path, and the target folder
                // is created when needed.
                for (int i = 0; i < values.Count; i++)
                {
                    string strDest = string.Empty;

                    try
                    {
                        // only copy files which actually exist.
                        if (!File.Exists(actualFilePaths[i]))
                            continue;

                        // use absolute path to make sure we haven't jumped back to the source during redirecting
                        strDest = profileMigrator.TranslateFilePath(values[i]);
                        string fullPath = Path.GetDirectoryName(strDest);
                        // An empty folder part, as with a bare file name, skips creating the
                        // folder.
                        if (!String.IsNullOrEmpty(fullPath) &&
                            !Directory.Exists(fullPath))
                            Directory.CreateDirectory(fullPath);

                        //copy using cache
                        CachedFileCopier.Copy(actualFilePaths[i], strDest, true);
                        // This summary names the path from values, not the real source file.
                        dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("COPY_SUMMARY"), values[i], strDest);
                        profileMigrator.Logger.Log2File(dbgMsg);
                        profileMigrator.Logger.LogXMLElement(LogOperation.Registry, LogCategory.FileCopy, dbgMsg);

                        //If it is a menu or customization file and it happens to have a MNR file beside it
                        //then we need to clean it cause it slows down the load time for OOTB menus
                        string ext = Path.GetExtension(strDest).ToLower();
                        // After a menu or customization file is copied, compiled .mnr files next
                        // to the target are deleted. Example: "C:\M\acad.cuix" deletes
                        // "C:\M\acad_light.mnr" and "C:\M\acad.mnr". The extension is compared in
                        // lower case.
                        if (ext == ".cuix" || ext == ".cui" || ext == ".mnu" || ext == ".mns")
                        {
                            string pathlight = Path.Combine(Path.GetDirectoryName(strDest), Path.GetFileNameWithoutExtension(strDest)) + "_light.mnr";
                            string pathcui = Path.ChangeExtension(strDest, "mnr");

                            MigUtil.DeleteFile(pathlight, false);
                            MigUtil.DeleteFile(pathcui, false);
                        }
                    }
                    catch (Exception e)
                    {
                        dbgMsg = String.Format(ProfileMigrator.LocalResources.GetString("ERROR_FILE_IO"), e.Message);
                        profileMigrator.Logger.Log2File(dbgMsg);

                        LogCategory errLogCategory = LogCategory.Error;

                        // A denied access for an ACAD or ColorBookLocation file whose target lies
                        // under the destination's %InstallFolder% is logged as HiddenError instead
                        // of Error; Migrator.m_bErrors is set in either case.
                        if (e is UnauthorizedAccessException)
                        {
                            if (RegKeyMatch(@"General\ACAD") || RegKeyMatch(@"General\ColorBookLocation"))
                            {
                                if (profileMigrator.DestProdInfo.EnvVars.Encode(strDest).StartsWith("%InstallFolder%", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    errLogCategory = LogCategory.HiddenError;
                                }
                            }
                        }

                        profileMigrator.Logger.LogXMLElement(LogOperation.Registry, errLogCategory, dbgMsg);
                        Migrator.m_bErrors = true;
                    }
                }
            }
        }

        // -----------------------------------------------------------------------------
        internal override StringCollection GetFiles(ProfileMigrator caller, string profileName)
        {
            // Returns an empty collection, never null, when the key is not one of the handled
            // settings or when nothing matches.
            StringCollection files = new StringCollection();

            // For ACAD and Support, only bigfont.ini is gathered: from the default search path
            // when no profile is named, otherwise from that profile's support path under the
            // product root.
            if (RegKeyMatch(@"General\ACAD") || RegKeyMatch(@"General\Support"))
            {
                string fullPath = null;
                if (profileName == null || profileName.Length == 0)
                {
                    fullPath = Migrator.FindFirstDefaultSupportFile(_prodInfo.isAcad, "bigfont.ini", _prodInfo.m_regRootKey);
                }
                else
                {
                    fullPath = Migrator.FindFirstProfileSupportFile(_prodInfo.isAcad, "bigfont.ini", @_prodInfo.m_regRootKey + @"\profiles\" + profileName);
                }

                // The file must exist; a missing file, or one that was not found, adds nothing.
                if (fullPath != null && System.IO.File.Exists(fullPath))
                {
                    files.Add(fullPath);
                }
            }
            else if (RegKeyMatch(@"General\PrinterDescDir"))
            {
                // Only entries that expand to exactly this folder add files; PMP files in any
                // other folder listed in the value are not gathered.
                string targetDir = MigUtil.GetRoamableRootFolder(_prodInfo.m_regRootKey) + @"Plotters\PMP Files";
                // Split like the other path lists: at most 100 pieces, with empty pieces dropped.
                string[] values = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in values)
                {
                    string expandedDir = _prodInfo.EnvVars.Expand(item);
                    if (StringUtil.EqualsIgnoreCase(targetDir, expandedDir))
                    {
                        string[] pmpFiles = CreateFileList(expandedDir, "pmp");
                        // A null result from CreateFileList adds nothing.
                        if (pmpFiles != null)
                            files.AddRange(pmpFiles);
                    }
                }
            }
            else if (RegKeyMatch(@"General\PrinterStyleSheetDir"))
            {
                string targetDir = string.Empty;

                // The standard folder depends on the product: before Gator it sits directly under
                // the roamable root, otherwise under "Plotters".
                if (_prodInfo.IsBeforeGator())
                {
                    targetDir = MigUtil.GetRoamableRootFolder(_prodInfo.m_regRootKey) + @"Plot Styles";
                }
                else
                {
                    targetDir = MigUtil.GetRoamableRootFolder(_prodInfo.m_regRootKey) + @"Plotters\Plot Styles";
                }

                string[] values = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in values)
                {
                    string expandedDir = _prodInfo.EnvVars.Expand(item);

                    if (StringUtil.EqualsIgnoreCase(targetDir, expandedDir))
                    {
                        // Both STB and CTB style files are gathered from the standard folder.
                        string[] stbFiles = CreateFileList(expandedDir, "stb");
                        if (stbFiles != null)
                            files.AddRange(stbFiles);

                        //post-IM, need to gather CTB files as well
                        stbFiles = CreateFileList(expandedDir, "ctb");
                        if (stbFiles != null)
                            files.AddRange(stbFiles);
                    }
                    else
                    {
                        //Do not migrate *ANY* files from a user-defined path as this causes
                        //conflicts; only refresh the wizard shortcut.
                        IWshRuntimeLibrary.IWshShell cls =
                            new IWshRuntimeLibrary.WshShell() as IWshRuntimeLibrary.IWshShell;
                        // A user folder adds no files. Its plot-style wizard shortcut is rewritten
                        // only when its TargetPath is already non-empty, and it is then pointed at
                        // StyShWiz.exe in this product's install folder, with a new working folder
                        // and icon.
                        IWshRuntimeLibrary.IWshShortcut shortCut = (IWshRuntimeLibrary.IWshShortcut)
                                                                   cls.CreateShortcut(expandedDir + "\\" + ProfileMigrator.LocalResources.GetString("ADD_PLOT_STYLE_LNK") + ".lnk");

                        //if it is incorrect simply overwrite it
                        if (shortCut.TargetPath.Length > 0)
                        {
                            shortCut.TargetPath = MigUtil.GetAppInstallDir(_prodInfo.m_regRootKey) + "StyShWiz.exe";
                            shortCut.WorkingDirectory = expandedDir;
                            shortCut.IconLocation = MigUtil.GetAppInstallDir(_prodInfo.m_regRootKey) + "StyShWiz.exe, 0";
                            shortCut.Save();
                        }
                    }
                }
            }
            else if (RegKeyMatch(@"General\AVEMAPS"))
            {
                // Which texture folders count depends on the product: before PostRio only the
                // local root's "Textures"; otherwise the all-users "Textures", "Textures\Bump" and
                // "Textures\Cutout".
                if (_prodInfo.IsBeforePostRio())
                {
                    // before R16, only migrate %LocalRootFolder%Textures
                    string targetDir = MigUtil.GetLocalRootFolder(_prodInfo.m_regRootKey) + @"Textures";
                    string[] values = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string item in values)
                    {
                        string expandedDir = _prodInfo.EnvVars.Expand(item);
                        if (StringUtil.EqualsIgnoreCase(targetDir, expandedDir))
                        {
                            string[] filesToCopy = CreateFileList(expandedDir, "*.*");
                            if (filesToCopy != null)
                                files.AddRange(filesToCopy);
                        }
                    }
                }
                else
                {
                    // starting from R16, only "%AllUsersRootFolder%Textures", "%AllUsersRootFolder%Textures\Bump"
                    // and "%AllUsersRootFolder%Textures\Cutout" are copied.
                    StringCollection validPaths = new StringCollection();
                    validPaths.Add(MigUtil.GetAllUsersFolder(_prodInfo.m_regRootKey) + @"Textures");
                    validPaths.Add(MigUtil.GetAllUsersFolder(_prodInfo.m_regRootKey) + @"Textures\Bump");
                    validPaths.Add(MigUtil.GetAllUsersFolder(_prodInfo.m_regRootKey) + @"Textures\Cutout");

                    string[] values = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string item in values)
                    {
                        string expandedPath = _prodInfo.EnvVars.Expand(item);
                        // The lookup ignores case; -1 means the entry is none of the three
                        // folders.
                        int ind = StringCollectionUtil.IgnoreCaseIndex(validPaths, expandedPath);
                        if (ind > -1)
                        {
                            string[] filesToCopy = CreateFileList(expandedPath, "*.*");
                            if (filesToCopy != null)
                                files.AddRange(filesToCopy);
                        }
                    }
                }
            }
            else if (RegKeyMatch(@"General\TemplatePath"))
            {
                string targetDir = MigUtil.GetLocalRootFolder(_prodInfo.m_regRootKey) + @"Template";
                // TemplatePath is compared as one value, neither expanded nor split, so a form
                // with environment variables or a path list never matches.
                if (StringUtil.EqualsIgnoreCase(targetDir, StringVal))
                {
                    string[] filesToCopy = CreateFileList(StringVal, "*.*");
                    if (filesToCopy != null)
                        files.AddRange(filesToCopy);
                }
            }
            else if (RegKeyMatch(@"General\PrinterConfigDir"))
            {
                // Only the standard "plotters" folder under the roamable root gives PC3 files.
                string targetDir = MigUtil.GetRoamableRootFolder(_prodInfo.m_regRootKey) + "plotters";
                string[] values = StringVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
                foreach (string item in values)
                {
                    string expandedDir = _prodInfo.EnvVars.Expand(item);

                    if (StringUtil.EqualsIgnoreCase(targetDir, expandedDir))
                    {
                        string[] pc3Files = CreateFileList(expandedDir, "pc3");
                        if (pc3Files != null)
                            files.AddRange(pc3Files);
                    }
                }
            }
            return files;
        }
        // -----------------------------------------------------------------------------
        internal override StringCollection GetSrcValueNames()
        {
            // Reads from HKEY_CURRENT_USER despite the local variable's name, and returns null
            // rather than an empty collection when the source key is missing.
            RegistryKey hklm = Registry.CurrentUser;
            RegistryKey rKey = hklm.OpenSubKey(MigUtil.StripWOWFromCURegKey(NodeName));

            if (rKey == null)
                return null;

            string[] names = rKey.GetValueNames();
            StringCollection res = new StringCollection();
            res.AddRange(names);
            return res;
        }

        // -----------------------------------------------------------------------------
        internal override object GetSrcValue(string value)
        {
            // Returns null when the key is missing and also, as RegistryKey.GetValue does, when
            // the value name does not exist.
            RegistryKey hklm = Registry.CurrentUser;
            RegistryKey rKey = hklm.OpenSubKey(MigUtil.StripWOWFromCURegKey(NodeName));

            if (rKey == null)
                return null;

            return rKey.GetValue(value);
        }

        // -----------------------------------------------------------------------------
        internal override StringCollection GetSrcSubKeyNames()
        {
            // Lists the names of the source key's child keys, or returns null when the key is
            // missing.
            RegistryKey hklm = Registry.CurrentUser;
            RegistryKey rKey = hklm.OpenSubKey(MigUtil.StripWOWFromCURegKey(NodeName));

            if (rKey == null)
                return null;

            string[] names = rKey.GetSubKeyNames();
            StringCollection res = new StringCollection();
            res.AddRange(names);
            return res;
        }

        // -----------------------------------------------------------------------------
    }
}
