using System;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Walks the Autodesk\AutoCAD registry area to gather and migrate data
    /// </summary>
    public class RegWalker
    {
        public enum RegEntryAction
        {
            Migrate,
            ForceMigrate,
            Copy,
            Ignore,
            ZipMigrate
        }

        public delegate RegWalker.RegEntryAction ValidateRegEntry(RegEntry oRegEntry, string DestRootKey, object Caller);

        private ProductInfo _srcProd;
        private ProductInfo _destProd;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegWalker" /> class.
        /// </summary>
        /// <param name="srcProd">The source prod.</param>
        /// <param name="destProd">The dest prod.</param>
        public RegWalker(ProductInfo srcProd, ProductInfo destProd)
        {
            this._srcProd = srcProd;
            this._destProd = destProd;
        }

        /// <summary>
        /// Walks the Registry tree and migrates REG_SZ, REG_MULTI_SZ, REG_DWORD,
        /// REG_BINARY and REG_EXPAND_SZ entries.If the node is one of
        /// several special cases, the each child value and node is examined
        /// to determine what should be done with them.
        /// </summary>
        /// <param name="node">Node into Registry that is to be copied from</param>
        /// <param name="regEntryValidator">A callback to the calling method
        ///                                 that allows pre- or post-processing
        ///                                 of Registry nodes during the walk</param>
        /// <param name="bDeleteDestNode">Not used.</param>
        /// <param name="Caller">The calling object.</param>
        /// <returns>True for success, False for failure</returns>
        public bool Walk(string node, RegWalker.ValidateRegEntry regEntryValidator, bool bDeleteDestNode, ProfileMigrator Caller)
        {
            RegEntry oSrcRegEntry;
            RegEntry oDestRegEntry;

            // The source side alone decides how source data is read: a machine-type source comes
            // from the exported file, not the live registry. The destination type is checked
            // separately below.
            if (Caller.SrcProdInfo.m_migrationType == ProductInfo.MigrationType.Machine)
            {   // if source, then read from file
                oSrcRegEntry = this._srcProd.GetRegEntryFromFile(this._srcProd.m_regRootKey + node);
                if (oSrcRegEntry == null)
                    return false;
            }
            else
            {
                oSrcRegEntry = new MigrateRegEntry(this._srcProd.m_regRootKey + node, this._srcProd);
            }

            if (Caller.DestProdInfo.m_migrationType == ProductInfo.MigrationType.Machine)
            {
                oDestRegEntry = new MachineRegEntry(this._destProd.m_regRootKey + node, this._destProd);
            }
            else
                oDestRegEntry = new MigrateRegEntry(this._destProd.m_regRootKey + node, this._destProd);
            // Check to see if the current node is the Profile head node
            // because a Profiles node needs special processing.
            
            if (oSrcRegEntry.NodeName.ToLowerInvariant().EndsWith("\\profiles"))
            {
                // Both entries are flagged so MigrateNode treats each direct subkey as a profile:
                // it sets Caller.ProfileName, logs a header and clears that profile's destination
                // key before copying.
                oSrcRegEntry.rootProfileNode = true;
                oDestRegEntry.rootProfileNode = true;
                // when profiles are migrating, each profile is erased only
                // after the srcRegEntry is known to be valid. Not doing so
                // results in a profile clean-out if any errors occur.
                oDestRegEntry.CreateDestinationEntry();
            }
            else
            {
                // now erase the current destination node
                // do not erase profiles because we want to maintain
                // the old ones.
                oDestRegEntry.DeleteDestinationEntry();
                // The destination node is recreated after the delete so values and subkeys can be
                // written into an empty key.
                oDestRegEntry.CreateDestinationEntry();
            }  // if Profile node

            // Files are always migrated on a normal walk, unlike CreateBackup, which copies
            // registry data only.
            MigrateNode(oSrcRegEntry, oDestRegEntry, regEntryValidator, Caller, true /* bMigrateFiles?*/);
            // Always reports success; failures inside MigrateNode are not reflected in the return
            // value.
            return true;
        }

        // used by the rollback code to be able to bounce back and forth between
        // profiles. This method basically backs up the given profile node and
        // copies it's contents to the backup node
        public bool CreateBackup(string node, string backupNode, RegWalker.ValidateRegEntry regEntryValidator, bool bDeleteDestNode, ProfileMigrator Caller)
        {
            RegEntry oSrcRegEntry;
            RegEntry oDestRegEntry;

            RegistryKey hKeyCU = Registry.CurrentUser;
            RegistryKey hKey;

            // check that backup doesn't exist already
            hKey = hKeyCU.OpenSubKey(MigUtil.StripWOWFromCURegKey(this._destProd.m_regRootKey) + backupNode);
            // An existing backup is never overwritten, so the first backup made is the one kept.
            if (hKey != null)
            {
                hKey.Close();
                return false;
            }
            // check that node to backup does exist
            // can happen if the user migrates to a different year,
            // product, or machine type
            hKey = hKeyCU.OpenSubKey(MigUtil.StripWOWFromCURegKey(this._destProd.m_regRootKey) + node);

            // Nothing to back up when the destination has no such node, for example after a
            // migration to another product or machine type.
            if (hKey == null)
            {
                return false;
            }
            hKey.Close();

            // Both entries use the destination product, so the backup is a copy within the
            // destination area, not a migration between products.
            oSrcRegEntry = new MigrateRegEntry(this._destProd.m_regRootKey + node, this._destProd);
            oDestRegEntry = new MigrateRegEntry(this._destProd.m_regRootKey + backupNode, this._destProd);
            oDestRegEntry.CreateDestinationEntry();
            // bMigrateFiles is false, so the backup copies registry values only and no associated
            // files.
            MigrateNode(oSrcRegEntry, oDestRegEntry, regEntryValidator, Caller, false);
            return true;
        }

        private void MigrateNode(RegEntry srcRegEntry, RegEntry destRegEntry, RegWalker.ValidateRegEntry regEntryValidator, ProfileMigrator Caller, bool bMigrateFiles)
        {
            RegEntryAction eAction;
            System.Collections.Specialized.StringCollection oValues = srcRegEntry.GetSrcValueNames();
            if (oValues != null)
            {
                foreach (string sValueName in oValues)
                {
                    // The source entry carries the current value so the validator can inspect both
                    // its name and its data before deciding.
                    srcRegEntry.SetCurrentValue(sValueName, srcRegEntry.GetSrcValue(sValueName));
                    // The source root key, not the destination one, is passed as DestRootKey.
                    eAction = regEntryValidator.Invoke(srcRegEntry, this._srcProd.m_regRootKey, Caller);

                    if (eAction != RegEntryAction.Ignore)
                    {
                        // The raw source value is written, not a value the validator may have
                        // changed on srcRegEntry.
                        destRegEntry.SetCurrentValue(sValueName, srcRegEntry.GetSrcValue(sValueName));
                        destRegEntry.WriteDestinationValue(Caller, eAction);
                        if (bMigrateFiles)
                        {
                            // Copy any associated files that should go with this Registry entry
                            if (destRegEntry is MigrateRegEntry)
                            {
                                // File lists are gathered only for MigrateRegEntry destinations;
                                // other destinations get CopyFiles with null arguments.
                                var Files = srcRegEntry.GetFiles(Caller, Caller.ProfileName);
                                if (Files.Count > 0)
                                {
                                    // Dig to the root of the MachineRegEntry to see if this is one of those AutoCAD Machine entries
                                    // reason being that in this case, we only want to copy the files that came as part of this
                                    // Registry key.
                                    RegValuePair rvp = null;
                                    // For a machine-export source, only the files belonging to
                                    // this value are copied, so its name/value pair is looked up
                                    // and passed along.
                                    if (srcRegEntry is MachineRegEntry)
                                    {
                                        MachineRegEntry mre = srcRegEntry as MachineRegEntry;
                                        rvp = mre.Values.FindWithName(sValueName);
                                    }
                                    destRegEntry.CopyFiles(Caller, rvp, Files);
                                }
                            }
                            else
                            {
                                destRegEntry.CopyFiles(Caller, null, null);
                            }
                        }
                    }
                }
            }  // if GetSrcValueNames() != null

            oValues = srcRegEntry.GetSrcSubKeyNames();   // process subnode names
            if (oValues != null)
            {
                foreach (string subNodeName in oValues)
                {
                    // Under the Profiles node, each subkey name is a profile name, and later file
                    // and value handling reads Caller.ProfileName.
                    if (srcRegEntry.rootProfileNode)
                    {
                        Caller.ProfileName = subNodeName;
                        string sHeader = string.Format(ProfileMigrator.LocalResources.GetString("LOG_PROFILE_HEADER"), Caller.ProfileName);
                        Caller.Logger.LogXMLElement(LogOperation.Registry, LogCategory.ProfileMigrated, sHeader);
                    }  // rootprofile node
                    eAction = RegEntryAction.Migrate;

                    RegEntry oSrcEntry;
                    if (srcRegEntry is MachineRegEntry)
                    {
                        oSrcEntry = this._srcProd.GetRegEntryFromFile(srcRegEntry.NodeName + "\\" + subNodeName);
                    }
                    else
                    {
                        oSrcEntry = new MigrateRegEntry(srcRegEntry.NodeName + "\\" + subNodeName, this._srcProd);
                    }

                    RegEntry oDestEntry;
                    if (destRegEntry is MachineRegEntry)
                    {
                        oDestEntry = (RegEntry)new MachineRegEntry(destRegEntry.NodeName + "\\" + subNodeName, this._destProd);
                    }
                    else
                    {
                        oDestEntry = (RegEntry)new MigrateRegEntry(destRegEntry.NodeName + "\\" + subNodeName, this._destProd);
                    }

                    //oSrcEntry may be null for a machine entry
                    if (oSrcEntry != null)
                    {
                        eAction = (RegEntryAction)regEntryValidator.Invoke(oSrcEntry, this._srcProd.m_regRootKey, Caller);
                        if (eAction != RegEntryAction.Ignore)
                        {
                            // A profile's destination is cleared only here, after the validator
                            // has accepted the source. An ignored or missing source therefore
                            // leaves the existing destination profile untouched.
                            if (srcRegEntry.rootProfileNode)
                                oDestEntry.DeleteDestinationEntry();

                            oDestEntry.CreateDestinationEntry();
                            // Recursion passes bMigrateFiles unchanged, so a backup stays
                            // registry-only at every depth.
                            MigrateNode(oSrcEntry, oDestEntry, regEntryValidator, Caller, bMigrateFiles);
                        }
                    }
                }  // foreach
            } // if GetSrcSubKeyNames != null
        }
    }
}
