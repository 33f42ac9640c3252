using System;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    // ///////////////////////////////////////////////////////////////////////////
    //                      RegEntry Class 
    //
    public abstract class RegEntry
    {
        public string NodeName;     // name of the HKEY subnode to process
        public string currentValueName = null;   // name of the value to process
        /// <summary>
        /// True only for the Profiles head node; MigrateNode reads it to treat direct subkeys as
        /// profiles.
        /// </summary>
        public bool rootProfileNode = false;
        internal ProductInfo _prodInfo;   // Source or destination?

        public enum Type
        {
            SubNode,
            Value
        }

        public Type eType;         // Type of entry

        public enum ValType
        {
            Unknown,
            String,
            DWord,
            Binary
        }

        public ValType CurrentValType = ValType.Unknown;
        public string StringVal;
        public Int32 DWordVal;
        public byte[] ArrayVal;

        // the Create, Delete operations are done contextually because
        // a given Registry key and/or value can exist without the
        // other. That would complicate things.
        // Walking the Registry is done blindly in root to leaf
        // scenario starting from a known root key 
        internal abstract bool CreateDestinationEntry();
        internal abstract void DeleteDestinationEntry();

        // Pull data from the Registry. Validation code may need it.
        internal abstract bool ValidateSource();

        // Pusing data into the Registry when call backs determine it needs
        // to be done
        internal abstract bool WriteDestinationValue(ProfileMigrator Caller, RegWalker.RegEntryAction action);

        internal abstract StringCollection GetFiles(ProfileMigrator Caller, string profileName);

        internal abstract void CopyFiles(ProfileMigrator Caller, RegValuePair sourceValue, StringCollection sc);
        // Walking the registry data
        // The walker needs to know what types of things to enumerate. Keys
        // can be any combination of these three types
        internal abstract StringCollection GetSrcValueNames();
        internal abstract object GetSrcValue(string value);
        internal abstract StringCollection GetSrcSubKeyNames();

        internal RegEntry()
        {
            this.eType = Type.SubNode;
        }

        public RegEntry(string sourceNodeName, ProductInfo prodInfo)
        {
            this.NodeName = sourceNodeName;
            this.eType = Type.SubNode;
            this._prodInfo = prodInfo;
        }

        // Used by RegWalker to get the current Reg data from the source registry
        public void SetCurrentValue(string valueName, object value)
        {
            this.currentValueName = valueName;
            this.eType = Type.Value;

            // Exact type checks: any other type, such as string[] from REG_MULTI_SZ, leaves
            // CurrentValType and the stored values as they were, although currentValueName and
            // eType still change. A null value throws.
            if (value.GetType() == typeof(Int32))
            {
                this.CurrentValType = ValType.DWord;
                this.DWordVal = (Int32)value;
            }
            else if (value.GetType() == typeof(string))
            {
                this.CurrentValType = ValType.String;
                this.StringVal = (string)value;
            }
            else if (value.GetType() == typeof(Byte[]))
            {
                this.CurrentValType = ValType.Binary;
                this.ArrayVal = (byte[])value;
            }
        }

        // Used when we look up specific info from the ACAD registry
        // This is an optimization that must be modified along with the validation
        // and special case handling done in the GetRegEntryFromFile
        internal bool RegKeyMatch(String partialRegKey)
        {
            // clsMigRegEntry.DestNodeName is in the following form:
            // Software\AutoDesk\<prodkey>\<vernum>\Profiles\<profname>\Support
            // the node part of the search key is compared with the
            // right side of clsMigRegEntry.DestNodeName:
            // i.e. Right(len(clsMigRegEntry.DestNodeName), len(<search mask>))
            //
            bool bMatched = false;
            bool bMatched2 = false;

            // This logic allows namesearch and nodesearch to generically exist
            //  within the same search string.
            //  See if the is a search name as part of the serach string:
            //    No: search the full node name to match node name glob
            //    Yes: search the sub node name match node name glob
            //      and search matched value name to value name glob
            int n = partialRegKey.LastIndexOf("\\");
            string strSearchValueName = null;
            string strSearchNodeName = null;
            if (n == -1)
            {
                strSearchValueName = partialRegKey;
            }
            else
            {
                strSearchValueName = partialRegKey.Substring(n + 1);
                strSearchNodeName = partialRegKey.Substring(0, n);
            }

            // The value name is compared case-insensitively and must equal currentValueName
            // exactly; there is no wildcard handling here.
            if (strSearchValueName != null && string.Compare(strSearchValueName, this.currentValueName, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
            {
                bMatched2 = true;
            }

            // A search string without a node part matches only when NodeName is also null. If
            // NodeName is set, a bare value name never matches.
            if ((this.NodeName == null) && (strSearchNodeName == null))
            {
                bMatched = true;
            }

            if (this.NodeName != null && strSearchNodeName != null)
            {
                // The node part is matched as a case-insensitive suffix of NodeName, so "Support"
                // matches "...\\Profiles\\P1\\Support".
                if (this.NodeName.ToLowerInvariant().EndsWith(strSearchNodeName.ToLowerInvariant()))
                {
                    bMatched = true;
                }
            }

            if (bMatched2)
                return bMatched;
            else
                return false;
        }  // RegKeyMatch

        public string HandleMultiPath(ProfileMigrator profileMigrator)
        {
            string strFinalPath = "";

            // Stays true unless the first source path matches one of the defaults. That choice
            // decides whether the default list ends up last or first.
            bool bDefPathAdded = true;

            string strDefaultEntry = (string)profileMigrator.GetDefaultEntry(this, profileMigrator.DestProdInfo.m_regRootKey);

            if (strDefaultEntry == null)	//Default is NULL, this should never be NULL
                return (StringVal);
            else
            {
                //Expand out any environment strings
                strDefaultEntry = profileMigrator.DestProdInfo.EnvVars.Expand(strDefaultEntry);
                System.Collections.Specialized.StringCollection strDefaultValues = new System.Collections.Specialized.StringCollection();
                // At most 100 pieces. Anything past the 99th separator stays joined in the last
                // piece, and empty entries from ";;" are dropped.
                strDefaultValues.AddRange(strDefaultEntry.Split(new Char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries));

                string[] pathArray = StringVal.Split(new Char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < pathArray.Length; i++)
                {
                    string strPath = pathArray[i];
                    // Trailing backslashes are removed so "C:\\a\\" and "C:\\a" compare equal to
                    // the defaults.
                    strPath = strPath.TrimEnd(new char[] { '\\' });
                    if (strPath.Length > 0)
                    {
                        string strTranslatedPath = profileMigrator.TranslateFilePath(strPath);
                        strTranslatedPath = strTranslatedPath.Trim();	//cleanup
                        bool bIsDefaultPath = false;
                        for (int j = 0; j < strDefaultValues.Count; j++)
                        {
                            string strDefaultPath = strDefaultValues[j];
                            // Only pathArray[0] is compared here, in encoded form and
                            // case-insensitively, against every default.
                            if (StringUtil.EqualsIgnoreCase(profileMigrator.DestProdInfo.EnvVars.Encode(strDefaultPath),
                                                                  profileMigrator.SrcProdInfo.EnvVars.Encode(pathArray[0])))
                                bDefPathAdded = false;

                            strDefaultPath = strDefaultPath.TrimEnd(new char[] { '\\' });
                            if (strDefaultPath.ToLowerInvariant().Equals(strTranslatedPath.ToLowerInvariant()))
                            {
                                bIsDefaultPath = true;
                                break;
                            }
                        }

                        // Paths equal to a default are dropped, so defaults appear once, in the
                        // destination's own list.
                        if (!bIsDefaultPath)
                        {
                            strFinalPath = strFinalPath + strTranslatedPath + ';';
                        }
                    }
                }
                if (bDefPathAdded)
                {
                    strDefaultEntry = strDefaultEntry.TrimEnd(new char[] { ';' });
                    return (strFinalPath + strDefaultEntry);
                }
                else
                {
                    // The default list comes first, then the custom paths. For example, defaults
                    // "A;B" with custom "X;" give "A;B;X".
                    if (!strDefaultEntry.EndsWith(";") && strFinalPath.Length > 0)
                        strDefaultEntry = strDefaultEntry + ";";
                    strFinalPath = strFinalPath.TrimEnd(new char[] { ';' });

                    return (strDefaultEntry + strFinalPath);
                }
            }
        }  // HandleMultiPath

        protected string[] CreateFileList(string path, string extension)
        {
            string actualPath = _prodInfo.EnvVars.Expand(path);
            // Returns null, not an empty array, when the expanded directory does not exist, so
            // callers must check for null.
            if (Directory.Exists(actualPath))
            {
                string searchPattern = "*." + extension;
                string[] files = Directory.GetFiles(actualPath, searchPattern);
                return files;
            }
            return null;
        }

    }
}
