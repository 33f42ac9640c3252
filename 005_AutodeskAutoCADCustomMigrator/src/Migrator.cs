using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Customization;
using Autodesk.AutoCAD.Customization;
using Microsoft.Win32;
using System.Linq;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Worker methods for migration. 
    /// 
    /// Users of this class should configure the source and destination
    /// file locations before calling any migration routines.
    /// </summary>
	public class Migrator
	{		
		/// <summary>
		/// Register Known SourceProdInfo
		/// </summary>
        public ProductInfo SourceProdInfo
        {
            get;
            set;
        }
		
		/// <summary>
		/// Register Known DestProdInfo
		/// </summary>
		private ProductInfo m_destProdInfo;

		/// <summary>
		/// Accessor for the destination product info, which GetInstalledAppList fills in. Before
		/// that call this returns null.
		/// </summary>
		public ProductInfo destProductInfo()
		{
			return m_destProdInfo;
		}

        /// <summary>
        /// If there are any errors, set this flag.
        /// </summary>
        public static bool m_bErrors = false;

        /// <summary>
        /// The lowest we search for valid previous releases for SP1...
        /// </summary>
        public double MinProductVersion = 14.1;

        /// <summary>
        /// The lowest we will search for for a valid previous release...
        /// </summary>
        public double MinCUIVersion =  16.2;

        /// <summary>
        /// Method Name: Migrator
        /// Returns: 
        /// Description:
        /// </summary>
        public Migrator()
        {

        }

        /// <summary>
        /// Method Name: ProductReleaseMajorVersion
        /// Returns: Major Version of the current release
        /// Description: This function returns the Major Version of the current release. This will change with 
        /// every release. MUST be called after the current Field installation is complete.
        /// </summary>
        public static int ProductReleaseMajorVersion
        {
            get
            {
                // A value of -1 means the static version fields are not yet set. Creating a
                // CustomizationSection is done only for its side effect of filling them, and the
                // field is then read again. If it is still -1, that -1 is returned.
                int i = CustomizationSection.CurrMajorVer;
                if (-1 == i)
                {
                    CustomizationSection myCustSect = new CustomizationSection();
                    i = CustomizationSection.CurrMajorVer;
                }
                return i;
            }
        }

        /// <summary>
        /// Method Name: ProductReleaseMinorVersion
        /// Returns: Minor Version of the current release
        /// Description: This function returns the Minor Version of the current release. This will change with 
        /// every release. MUST be called after the current Field installation is complete.
        /// </summary>
        public static int ProductReleaseMinorVersion
        {
            get
            {
                // Same lazy pattern as the major version: -1 means unset, and a throwaway
                // CustomizationSection instance is created so the static value gets filled.
                int i = CustomizationSection.CurrMinorVer;
                if (-1 == i)
                {
                    CustomizationSection myCustSect = new CustomizationSection();
                    i = CustomizationSection.CurrMinorVer;
                }

                return i;
            }
        }

       	/// <summary>
        /// Method	: GetInstalledAppList
		/// This is called to get the list of installed apps.
		/// This searches only for those application versions lower than current application version of the current product
		/// </summary>
       	public System.Collections.ArrayList GetInstalledAppList(string DestRootKeyName)
		{
			// Replaced on every call, so the destination info always matches the last
			// DestRootKeyName passed. populateArrayList reads this field, so it must be set before
			// that call.
			m_destProdInfo = new ProductInfo();

			// get the destination information
			if(!MigUtil.GetProductInfoFromRegistryString(DestRootKeyName, m_destProdInfo))
			{
                // Null, not an empty list, signals that the destination key could not be parsed.
                // Callers must tell this apart from "no earlier versions found".
                return null;
            }

			// the list of installed apps
            System.Collections.ArrayList lstInstalledApps = new ArrayList();
			string strProfile = DestRootKeyName; 
			// Splits into at most five parts, so names[0] and names[1] are the first two path
			// segments. For example, "SOFTWARE\Vendor\Product\R1\..." gives "SOFTWARE" and
			// "Vendor". A key with fewer than two backslash-separated segments makes the names[1]
			// access throw.
			string[] names = strProfile.Split(new char[] { '\\' }, 5);
			string strSrcRoot; 

			// Lets find all the installedApps on local machine
			// in the native registry view
			strSrcRoot = names[0] + "\\" + names[1] + "\\" + m_destProdInfo.m_product ;
			populateArrayList(lstInstalledApps, strSrcRoot);

			// Also, lets see if there is any 32-bit application installed on a 64-bit OS
			strSrcRoot = names[0] + "\\Wow6432Node\\" + names[1] + "\\" + m_destProdInfo.m_product;
			// Wow6432Node is placed after the first segment, giving the 32-bit registry view on a
			// 64-bit OS. The same list collects entries from both views, so a release present in
			// both can appear twice.
			populateArrayList(lstInstalledApps, strSrcRoot);
			
			return lstInstalledApps;
		}

        public void populateArrayList(System.Collections.ArrayList installedApps, string srcRootKey)
        {
            RegistryKey srcRoot = Registry.LocalMachine.OpenSubKey(srcRootKey);
            if (srcRoot == null)
                return;


            // This permanently lowers the instance-wide thresholds for LT destinations, and later
            // calls on the same Migrator keep the lowered values. MinCUIVersion is only changed
            // here; this method does not read it.
            if (m_destProdInfo.isLT)
            {
                MinProductVersion = 6.0;
                MinCUIVersion = 10.0;
            }

            string[] rKeys = srcRoot.GetSubKeyNames();
            RegistryKey subKey;
            foreach (string prodKey in rKeys)
            {
                
                ProductInfo srcProdInfo = new ProductInfo();
                if (MigUtil.GetProductInfoFromRegistryString(srcRootKey + @"\" + prodKey, srcProdInfo))
                {
                    // Only strictly older releases are kept, at or above MinProductVersion. For
                    // example, with destination 20.0 and minimum 14.1, 14.1 is accepted, 20.0 is
                    // rejected, and 13.0 is rejected.
                    if (srcProdInfo.m_dVersion < m_destProdInfo.m_dVersion &&
                            srcProdInfo.m_dVersion >= MinProductVersion)
                    {
                        // A release counts only if the current user has its settings key under
                        // HKCU, meaning it was actually run by this user. StripWOWFromCURegKey is
                        // applied because HKCU paths do not use the Wow6432Node segment.
                        subKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(srcRootKey) + @"\" + prodKey);

                        if (subKey != null)
                        {
                            subKey.Close();

                            subKey = Registry.LocalMachine.OpenSubKey(srcRootKey + @"\" + prodKey);

                            if (subKey != null)
                            {
                                string[] productKeys = subKey.GetSubKeyNames();

                                string productTag = "";
                                string strLang;
                                foreach (string fmtPrdKey in productKeys)
                                {
                                    ProductInfo curProductInfo = new ProductInfo();
                                    // Only subkeys whose name has a '-' and then a ':' at or after
                                    // it are treated as product entries. A name with ':' before
                                    // '-' or either character missing is skipped.
                                    int iIndex = fmtPrdKey.IndexOf('-');
                                    int idIndex = fmtPrdKey.IndexOf(':');
                                    if (iIndex >= 0 && idIndex >= iIndex)
                                    {
                                        if (MigUtil.GetProductInfoFromRegistryString(srcRootKey + @"\" + prodKey + @"\" + fmtPrdKey, curProductInfo))
                                        {

                                            bool bLangMatched = false;
                                            // if the destination is a NEUTRAL don't bother comparing the language tags.
                                            // since we can have multiple releases installed that could meet this criteria
                                            // we will just make the migration map based on the last version found on the
                                            // machine.
                                            if (m_destProdInfo.m_languageTag == "24242424")
                                            {
                                                productTag = m_destProdInfo.m_productTag;
                                                bLangMatched = true;
                                            }
                                            else
                                            {
                                                // identify the language
                                                productTag = curProductInfo.m_productTag;
                                                // If the productTag is different than the orginal keep going
                                                if (curProductInfo.m_languageTag.Equals(m_destProdInfo.m_languageTag))
                                                    bLangMatched = true;
                                            }

                                            // lets also make sure that the we are trying to migrate the same flavor
                                            // of product i.e., if we are installing AutoCAD (full) don't try to migrate AutoCAD Architectural...
                                            if (m_destProdInfo.idEquals(curProductInfo.m_productId) && productTag.Equals(m_destProdInfo.m_productTag))
                                            {
                                                // we have a match in product id, and language tag...
                                                if (bLangMatched == true)
                                                {
                                                    // this is the correct product string...
                                                    // this means we are decending in level ...
                                                    RegistryKey srcRootKey1 = Registry.LocalMachine.OpenSubKey(curProductInfo.m_regRootKey);

                                                    if (srcRootKey1 != null)
                                                    {
                                                        // The "Language" value is tried first and
                                                        // "LangAbbrev" second. If both are missing, strLang
                                                        // stays null and no language suffix is added.
                                                        strLang = MigUtil.GetSafeRegString(srcRootKey1, "Language");
                                                        if (strLang == null)
                                                            strLang = MigUtil.GetSafeRegString(srcRootKey1, "LangAbbrev");

                                                        srcRootKey1.Close();
                                                        // Fill it.

                                                        if ((curProductInfo.m_productName != null) && (curProductInfo.m_productName.Trim().Length != 0))
                                                        {
                                                            // The language is appended only when the product
                                                            // name does not already end with it, ignoring case.
                                                            // For example, "Foo" with "English" becomes "Foo -
                                                            // English", while "Foo English" is left unchanged.
                                                            if (strLang != null && (!curProductInfo.m_productName.EndsWith(strLang, StringComparison.OrdinalIgnoreCase)))
                                                                curProductInfo.m_displayName = curProductInfo.m_productName + " - " + strLang;

                                                            if (string.IsNullOrEmpty(curProductInfo.m_displayName))
                                                                curProductInfo.m_displayName = curProductInfo.m_productName;

                                                            // add it to the list.
                                                            installedApps.Add(curProductInfo);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                subKey.Close();
                            }
                        }
                    }

                }
            }
            srcRoot.Close();
        }


		#region Default -> HasMigrated

		/// <summary>
        /// Method Name: GetDefaultProfile
        /// Returns: The Default Profile         
        /// Description: This function gets the default profile for the installation
        /// </summary>
        /// <param name="RootRegKey">Product Root Key</param>
        public static string GetDefaultProfile(string RootRegKey)
        {
            // OpenSubKey returns null when the Profiles key is missing, and the next line then
            // throws. The value read is the key's default (unnamed) value, which holds the default
            // profile name. If that value is absent, an empty string is returned.
            RegistryKey AcadPrefKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(RootRegKey) + @"\" + "Profiles");
            string defProf = AcadPrefKey.GetValue("", string.Empty).ToString();
            AcadPrefKey.Close();
            return defProf;
        }

        /// <summary>
        /// This gets the General registry key for the profile specified by ProfileName. 
        /// If ProfileName == null, returns the FixedProfile key.
        /// </summary>
        /// <param name="RootRegKey">Product Root Key</param>
        /// <param name="ProfileName">Profile Name</param>
        /// <param name="bWritable">Flag</param>
        public static RegistryKey GetProfileGeneralRegKey(string RootRegKey, string ProfileName, bool bWritable)
        {
            RegistryKey productSettingsKey = null;
            RegistryKey generalKey = null;
            string fullProfKeyNameG = null;

            if (ProfileName == null)
            {
                fullProfKeyNameG = @"FixedProfile\General";
            }
            else
            {
                fullProfKeyNameG = @"Profiles\" + ProfileName + @"\General";
            }
            try
            {
                // first open the product settings key
                productSettingsKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(RootRegKey), bWritable);
                // get the general key
                generalKey = productSettingsKey.OpenSubKey(fullProfKeyNameG, bWritable);
            }
            catch (Exception)
            {
                //key not found
                generalKey = null;
            }
            finally
            {
                // close the regkey
                if (productSettingsKey != null)
                {
                    productSettingsKey.Close();
                }
            }

            return generalKey;
        }

        /// <summary>
        /// Returns the current profile key.
        /// </summary>
        /// <param name="RootRegKey">Product Root Key</param>
        /// <param name="bWritable">Flag</param>
        private static RegistryKey GetCurrentProfileRegKey(string RootRegKey, bool bWritable)
        {
            RegistryKey productSettingsKey = null;
            RegistryKey profileRootKey = null;
            RegistryKey currProfileKey = null;
            try
            {
                // first open the product settings key
                productSettingsKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(RootRegKey), bWritable);

                // read this key to get the current profile name
                profileRootKey = productSettingsKey.OpenSubKey("Profiles", bWritable);
                // An empty default value stands for the unnamed profile, so its localized full
                // name is used as the subkey name instead.
                string currProfileName = (string) profileRootKey.GetValue(string.Empty, string.Empty);
                if (string.IsNullOrEmpty(currProfileName))
                {
                    ValraTroResources Resources = new ValraTroResources();
                    // Unamed profile name means the Default profile name.
                    currProfileName = Resources.GetString("UNNAMED_PROFILE_FULL_NAME");
                }
                // The profile key is returned open and the caller must close it. Any failure
                // before this point yields null.
                currProfileKey = profileRootKey.OpenSubKey(currProfileName, bWritable);
            }
            catch (Exception)
            {
            }
            finally
            {
                // close the regkey
                if (productSettingsKey != null)
                {
                    productSettingsKey.Close();
                }
                if (profileRootKey != null)
                {
                    profileRootKey.Close();
                }
            }

            return currProfileKey;
        }

        /// <summary>
        /// This gets the workspace name for the current profile
        /// If this function fails, the returned value will be an empty string.
        /// </summary>
        /// <param name="RootRegKey">Product Root Key</param>
        public static string GetCurrentProfileWorkspaceName(string RootRegKey)
        {
            RegistryKey currProfileKey = null;
            RegistryKey generalKey = null;
            try
            {
                currProfileKey = GetCurrentProfileRegKey(RootRegKey, false);
                // If GetCurrentProfileRegKey returned null, this throws, and the catch maps every
                // such failure to an empty string.
                generalKey = currProfileKey.OpenSubKey(@"General", false);
                return (string)generalKey.GetValue("WSCURRENT", string.Empty);
            }
            catch (Exception)
            {
                return string.Empty;
            }
            finally
            {
                if (currProfileKey != null)
                {
                    currProfileKey.Close();
                }
                if (generalKey != null)
                {
                    generalKey.Close();
                }
            }

        }

        /// <summary>
        /// This sets the workspace name for the current profile 
        /// </summary>
        /// <param name="RootRegKey">Product Root Key</param>
        /// <param name="strWorkspaceName">Name of the Workspace</param>
        public static bool SetCurrentProfileWorkspaceName(string RootRegKey, string strWorkspaceName)
        {
            RegistryKey currProfileKey = null;
            RegistryKey generalKey = null;
            try
            {
                // The profile key only needs read access here, because the write happens on the
                // General subkey, which is opened writable on its own.
                currProfileKey = GetCurrentProfileRegKey(RootRegKey, false /*bWritable*/);
                generalKey = currProfileKey.OpenSubKey(@"General", true /*bWritable*/);
                generalKey.SetValue("WSCURRENT", strWorkspaceName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                // close the regkey
                if (currProfileKey != null)
                {
                    currProfileKey.Close();
                }
                if (generalKey != null)
                {
                    generalKey.Close();
                }
            }
        }

        /// <summary>
        /// Method Name: HasMigrated
        /// Returns: true if profile data was migrated 
        /// Description: This function returns true if profile data was migrated 
        /// </summary>
        /// <param name="RootRegKey">Product Root Key</param>
        public static bool HasMigrated(string RootRegKey)
        {
            RegistryKey AcadPrefKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(RootRegKey));
            if (AcadPrefKey == null)
                return false;
            object value;
            value = AcadPrefKey.GetValue("AutoMigrate");
            AcadPrefKey.Close();

            if (value == null)
            {
                return false;
            }

            if (!(value is int))
            {
                return false;
            }

            int retVal = (int)value;
            // An AutoMigrate value of 1 or 2 means migration has not happened. Any other integer
            // counts as migrated. A missing or non-integer value also counts as not migrated.
            if (retVal == 1 || retVal == 2)
                return false;
            return true;
        }
        #endregion Default -> HasMigrated

        #region SetHasMigrated
        /// <summary>
        /// Method Name: SetHasMigrated
        /// Returns: 
        /// Description: Set the HasMigrated flag in this version's registry indicate whether or not the migration should be suppressed.
        /// </summary>
        /// <param name="migrator">Migrator holding the product info</param>
        /// <param name="iValue">Migration code</param>
        public static void SetHasMigrated(Migrator migrator, int iValue)
        {
            // Even on a 64bit OS that has both 64bit and 32bit regkeys,
            // the 64bit view includes the 32bit key automatically,
            // so this is fine for a native 64bit application.
            string rootKeyString = migrator.destProductInfo().m_regRootKey;

            // Suppress the migration if migration path was populated.
            RegistryKey AcadPrefKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(rootKeyString), true);
            // This assumes the product's HKCU key exists. If it does not, OpenSubKey returns null
            // and this line throws before the Customization key is touched.
            AcadPrefKey.SetValue("AutoMigrate", iValue);
            AcadPrefKey.Close();

            RegistryKey MigrationPath = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(rootKeyString) + @"\" + "Customization", true);
            if (MigrationPath == null)
            {
                // make sure there is a place to put the migration path
                MigrationPath = Registry.CurrentUser.CreateSubKey(MigUtil.StripWOWFromCURegKey(rootKeyString) + @"\" + "Customization");
            }
            if (MigrationPath == null)
                return;

            // MigrationPath holds the source version only for the Migrate code and is cleared to
            // an empty string otherwise. In the Migrate case, SourceProdInfo must already be set
            // or this throws.
            MigrationPath.SetValue("MigrationPath", iValue == (int)MigrationCodes.Migrate ? migrator.SourceProdInfo.m_version : "");
            MigrationPath.Close();
        }

        /// <summary>
        /// This sets a flag to prevent the dialog that appears at startup from appearing.
        /// </summary>
        public static void SetMigrationSuppressed(string productRegKey)
        {
            // A missing product key makes rk null, and the SetValue call then throws.
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(productRegKey), true))
            {
                rk.SetValue("AutoMigrate", (int)MigrationCodes.MigrationSuppressed);
            }
        }

        #endregion SetHasMigrated

        #region FindCustomIconFile
        /// <summary>
        /// Returns the path that stores profile custom icon files.
        /// </summary>
        /// <param name="profileRegKey">Current profile key</param>
        /// <param name="productRegRoot">Product Root Registry key</param>
        /// <returns>Custom Icon file</returns>
        public static string GetProfileCustomIconPath(string profileRegKey, string productRegRoot)
        {
            RegistryKey profileRoamRootKey = null;
            string strIconPath = null;
            try
            {
                // Here we use IconFilePath in profile section to locate the custom icon path.
                if (!string.IsNullOrEmpty(profileRegKey))
                {
                    profileRoamRootKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(profileRegKey) + @"\" + "General Configuration");
                    if (profileRoamRootKey != null)
                        strIconPath = profileRoamRootKey.GetValue(@"IconFilePath", string.Empty) as string;
                }

                // This is no longer a migratable data type, but this behavior stays around, as custom icons were
                // a migratable data type in the past.
                if ((string.IsNullOrEmpty(strIconPath) && !string.IsNullOrEmpty(productRegRoot)))
                {
                    // Here we use roamable root value in install registry section to locate the custom icon path.
                    // This is the default registry location for icon path used in classic mode and also a backup in profile section.
                    string roamFolder = MigUtil.GetRoamableRootFolder(productRegRoot);
                    strIconPath = Path.Combine(roamFolder, "support\\icons");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // close the regkey
                if (profileRoamRootKey != null)
                {
                    profileRoamRootKey.Close();
                }
            }
            return strIconPath;
        }

        /// <summary>
        /// Returns a list of all icon paths in the profiles for the given product registry root.
        /// </summary>
        public static IList<string> GetAllProfileCustomIconPaths(string productRegRoot)
        {
             IList<string> allIcons = new List<string>();

            string[] profileNames = ProfileUtil.GetProfiles(productRegRoot);
            foreach (string profileName in profileNames)
            {
                string prof = productRegRoot + @"\Profiles\" + profileName;
                string curIcon = GetProfileCustomIconPath(prof, productRegRoot);

                // Duplicates are removed ignoring case, so paths that differ only in letter case
                // are kept once, in first-seen order.
                if (!string.IsNullOrEmpty(curIcon) && !allIcons.Contains(curIcon, StringComparer.OrdinalIgnoreCase))
                {
                    allIcons.Add(curIcon);
                }
            }

            return allIcons;
        }
        #endregion FindCustomIconFile

        #region FindSupportFile

        /// <summary>
        /// Returns the search paths associated with given profile.
        /// The str "ACAD" is the general key value for ACAD search path.
        /// The str "Support" is the general key value for Support search path.
        /// </summary>
        public static IList<string> GetProfileSupportFileSearchPaths(bool isACAD, string profileRegKey)
        {
            IList<string> resultPaths = new List<string>();

            try
            {
                string keyValName = "ACAD";
                if (isACAD == false)
                    keyValName = "Support";

                RegistryKey profileGeneralKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(profileRegKey) + @"\" + "General");
                if (profileGeneralKey == null)
                    return resultPaths;
                object keySupport = profileGeneralKey.GetValue(keyValName);
                profileGeneralKey.Close();
                if (keySupport == null)
                    return resultPaths;

                string sSupport = keySupport.ToString();

                // At most 100 parts are produced. From the 100th entry on, the rest of the string,
                // including any semicolons, stays in the last element. Empty entries from ";;" are
                // dropped, and duplicates are removed ignoring case.
                string[] names = sSupport.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);

                resultPaths = names.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            }
            catch (Exception)
            {
            }

            return resultPaths;
        }

        /// <summary>
        /// Returns a list of all search paths in the profiles for the given product registry root.
        /// </summary>
        public static IList<string> GetAllProfileSupportFileSearchPaths(bool isACAD, string productRegRoot)
        {
            IList<string> allPaths = new List<string>();

            string[] profileNames = ProfileUtil.GetProfiles(productRegRoot);
            foreach (string profileName in profileNames)
            {
                string prof = productRegRoot + @"\Profiles\" + profileName;
                IList<string> curSearchPaths = GetProfileSupportFileSearchPaths(isACAD, prof);

                foreach (string curSearchPath in curSearchPaths)
                {
                    if (!allPaths.Contains(curSearchPath, StringComparer.OrdinalIgnoreCase))
                    {
                        allPaths.Add(curSearchPath);
                    }
                }
            }
            return allPaths;
        }

        /// <summary>
        /// Returns the support file search paths associated with the given profile. If there are 
        /// multiple paths, they are separated with a semi-colon. 
        /// </summary>
        /// <param name="productRegRoot">Product registry root</param>
        /// <param name="profileName">Profile name</param>
        /// <param name="keyValName">Registry value name.</param>
        private static IList<string> GetProfileMultiplePaths(string productRegRoot, string profileName, string keyValName)
        {
            IList<string> resultPaths = new List<string>();

            try
            {
                using (RegistryKey profileKey = GetProfileGeneralRegKey(productRegRoot, profileName, false))
                {
                    // no key? no problem!
                    if (profileKey == null)
                        return resultPaths;

                    string keyVal = profileKey.GetValue(keyValName, string.Empty) as string;
                    if (string.IsNullOrEmpty(keyVal))
                        return resultPaths;

                    // semi-colon delimeted list of paths
                    string[] paths = keyVal.Split(new char[] { ';' }, 100, StringSplitOptions.RemoveEmptyEntries);
                    resultPaths = paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
                }
            }
            catch (Exception)
            {
            }

            return resultPaths;
        }

        /// <summary>
        /// Returns the texture map search paths associated with the given profile.
        /// </summary>
        /// <param name="productRegRoot">Product registry root</param>
        /// <param name="profileName">Profile name</param>
        /// <returns></returns>
        public static IList<string> GetProfileTextureMapSearchPaths(string productRegRoot, string profileName)
        {
            return GetProfileMultiplePaths(productRegRoot, profileName, "AVEMAPS");
        }

        /// <summary>
        /// Returns a list of all search paths in the profiles for the given product registry root.
        /// </summary>
        /// <param name="productRegRoot">Product registry root</param>
        public static IList<string> GetAllProfileTextureMapSearchPaths(string productRegRoot)
        {
            IList<string> allPaths = new List<string>();

            string[] profileNames = ProfileUtil.GetProfiles(productRegRoot);
            if (profileNames == null)
                return allPaths;

            foreach (string profileName in profileNames)
            {
                IList<string> curSearchPaths = GetProfileTextureMapSearchPaths(productRegRoot, profileName);
                foreach (string curSearchPath in curSearchPaths)
                {
                    allPaths.Add(curSearchPath);
                }
            }

            // Unlike the other Get-All methods, duplicates are collected first and removed at the
            // end. The first occurrence's order is kept.
            return allPaths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Find the first support file from the given search location in registry.
        /// </summary>
        /// <param name="isACAD">Use the ACAD search path instead of the Support search path</param>
        /// <param name="FileName">support file name</param>
        ///<param name="profileRegKey">profile registry root</param>
        public static string FindFirstProfileSupportFile(bool isACAD, string FileName, string profileRegKey)
        {
            // First, check for the existence of the file in the actual
            // absolute path that was specified
            if (File.Exists(FileName))
                return FileName;

            // Here we use ACAD value in profile general section
            // to locate the other support file.
            IList<string> searchLocations = GetProfileSupportFileSearchPaths(isACAD, profileRegKey);

            return SearchFirstFile(FileName, searchLocations);
        }

        public static string SearchFirstFile(string FileName, IList<string> searchLocations)
        {
            return SearchFirstFile(FileName, searchLocations, null);
        }

        public static string SearchFirstFile(string FileName, IList<string> searchLocations, IList<string> excludedSearchLocations)
        {
            // Retrieve the search location that actual install uses.
            // foreach loop
            try
            {
                // First, check for the existance of the file in the actual 
                // absoulute path that was specified. 
                if (File.Exists(FileName))
                    return FileName;

                foreach (string strSearchLoc in searchLocations)
                {
                    // Excluded locations are matched as whole strings ignoring case. The candidate
                    // path is built with a plain backslash, so a location ending in "\" gives a
                    // doubled separator.
                    if (excludedSearchLocations == null || !excludedSearchLocations.Contains(strSearchLoc, StringComparer.OrdinalIgnoreCase))
                    {
                        string fullName = strSearchLoc + @"\" + FileName;
                        if (File.Exists(fullName))
                        {
                            return fullName;
                        }
                    }
                }
            }
            catch (NotSupportedException)
            {
                return null;
            }

            // not found
            return null;
        }

        public static string FindFirstDefaultSupportFile(bool isACAD, string FileName, string RootRegKey)
        {
            string defProf = GetDefaultProfile(RootRegKey);

            // The trailing backslash carries through to the key lookup in
            // GetProfileSupportFileSearchPaths.
            string fullProfKeyName = RootRegKey + @"\Profiles\" + defProf + @"\";
            return FindFirstProfileSupportFile(isACAD, FileName, fullProfKeyName);
        }

        public static string FindDefaultSupportFileDir(bool isACAD, string FileName, string RootRegKey)
        {
            string defProf = GetDefaultProfile(RootRegKey);

            string fullProfKeyName = RootRegKey + @"\Profiles\" + defProf + @"\";
            string filePath = FindFirstProfileSupportFile(isACAD, FileName, fullProfKeyName);
            if (filePath != null)
                return Path.GetDirectoryName(filePath);
            
            // This is the default support location
            string roamFolder = MigUtil.GetRoamableRootFolder(RootRegKey);
            // Plain concatenation, so roamFolder must end with a separator. For example, "C:\R\"
            // gives "C:\R\Support".
            return roamFolder + "Support"; 
        }
        #endregion FindSupportFile


        #region GetEnumDescription

        /// <summary>
        /// Retrieves description from specified enum value and type.
        /// </summary>
        /// <param name="type">enum type</param>
        /// <param name="value">enum value</param>
        /// <returns>The description of the enum value</returns>
        public static string GetEnumDescription(Type type, Enum value)
        {
            return GetEnumDescription(type, value.ToString());
        }

        /// <summary>
        /// Retrieves description from specified enum name and type.
        /// </summary>
        /// <param name="type">enum type</param>
        /// <param name="name">enum name</param>
        /// <returns>The description of the enum value</returns>
        public static string GetEnumDescription(Type type, string name)
        {
            FieldInfo fi = type.GetField(name);
            // fi is null when name is not a field of type, and this line then throws. Values
            // without a DescriptionAttribute fall back to their own name. The attribute text is
            // used as a resource key, not shown directly.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes.Length > 0)
            {
                ValraTroResources res = new ValraTroResources();
                return res.GetString(attributes[0].Description);
            }
            return name;
        }
        #endregion GetEnumDescription
    }
}
