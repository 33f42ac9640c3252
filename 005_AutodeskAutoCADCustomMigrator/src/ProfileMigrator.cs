using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
	/// <summary>
	/// Moves one product's user settings to another: it sets up folder variables for both sides,
	/// backs up the destination default profile if it is absent, then walks the source registry and
	/// lets a validator choose copy, migrate or ignore for each entry.
	/// </summary>
	public class ProfileMigrator
	{
		#region fields & properties
		private bool includeNetworkedFiles = true; // includeNetworkedFiles flag
		private ProductInfo m_destProdInfo; // ProdInfo for destination product
		private ProductInfo m_srcProdInfo; // ProdInfo for source product
		private string m_MigrationFileName; // Migration File Name
		/// <summary>
		/// Cleared only for the default-profile backup so that entries are copied raw there;
		/// Migrate sets it back to true right after.
		/// </summary>
		private bool m_bTranslateFilePath = true; //specifies whether or not we need to translate path
		private MigrationAppProfile m_SrcProfile; // Profile holding the registry entries read from the source
		private MigrationAppProfile m_DestProfile; // Profile from the migration file

		public bool MigrateToFile;

        internal static ValraTroResources LocalResources = new ValraTroResources();

		internal enum FileFormat
		{
			kUnknown = -1,
			kR12_dxf = 1,
			kR13_dwg = 4,
			kR13_dxf = 5,
			kR14_dwg = 8,
			kR14_dxf = 9,
			k2000_dwg = 12,
			k2000_dxf = 13,
			k2000_Template = 14,
			k2000_Standard = 15,
			k2000_xml = 16,
			k2004_dwg = 24,
			k2004_dxf = 25,
			k2004_Template = 26,
			k2004_Standard = 27,
			k2007_dwg = 36,
			k2007_dxf = 37,
			k2007_Template = 38,
			k2007_Standard = 39,
			/// <summary>
			/// kNative has the same value as k2007_dwg, so converting 36 back to a name can give
			/// either member.
			/// </summary>
			kNative = 36,
		}

		#region Properties
		public IFileLog Logger // Log to track progress
		{
			get; private set;
		}

		public string ProfileName = "";	// Profile Name
		public MigrationAppProfile SrcProfile
		{
			get { return m_SrcProfile; }
		}
		public MigrationAppProfile DestProfile
		{
			get { return m_DestProfile; }
		}

		public bool IncludeNetworkedFiles 
		{
			set {includeNetworkedFiles = value;}
			get {return includeNetworkedFiles;}
		}
		#endregion  // #region Properties

		/// <summary>
		/// These four return null when the product has no variable set, so callers must handle a
		/// null result as well as the expanded or encoded text.
		/// </summary>
		public string SourceExpand(string sVal)
		{
			if (m_srcProdInfo.EnvVars != null)
			{
				return (m_srcProdInfo.EnvVars.Expand(sVal));
			}
			return null;
		}

		public string SourceEncode(string sValue)
		{
			if (m_srcProdInfo.EnvVars != null)
			{
				return (m_srcProdInfo.EnvVars.Encode(sValue));
			}
			return null;
		}

		public string TargetExpand(string sVal)
		{
			if (m_destProdInfo.EnvVars != null)
			{
				return (m_destProdInfo.EnvVars.Expand(sVal));
			}
			return null;
		}

		public string TargetEncode(string sValue)
		{
			if (m_destProdInfo.EnvVars != null)
			{
				return (m_destProdInfo.EnvVars.Encode(sValue));
			}
			return null;
		}
		// *******************
		// This function is to convert the path in source into reasonable path in the destination
		// The path is encoded with the source migration variables and expanded with the destination ones
		public string TranslateFilePath(string srcPath)
		{
			if(!m_bTranslateFilePath) {
				return srcPath;
			}

			if(srcPath == null) {
				return null;
			}

			string sTmp = m_srcProdInfo.EnvVars.Encode(srcPath); 
			return (m_destProdInfo.EnvVars.Expand(sTmp));
		}
		public ProductInfo DestProdInfo
		{
			get { return m_destProdInfo; }
		}

		public ProductInfo SrcProdInfo
		{
			get { return m_srcProdInfo; }
		}
		#endregion //fields & properties

		// Migration File Name may contain no path, relative path or fully qualified path
		public ProfileMigrator(string MigrationFileName)
		{
			// Migration File Name
			m_MigrationFileName = MigrationFileName;
		}

		// srcInfo - specifies the source AutoCAD
		// destProd - specifies the destination AutoCAD
		// DestRootKey - Registry root key of the destination product
		public bool Migrate(ProductInfo srcInfo, ProductInfo destProd, string DestRootKey, IFileLog logger)
		{
			Logger = logger;

			// Migration Setting
			m_destProdInfo = destProd;
			m_srcProdInfo = srcInfo;

			string logMsg;

			string DestProdName = m_destProdInfo.m_product;
			string DestProdVersion = m_destProdInfo.m_version;

			// Get the full name of the product we will be migrating to.
			// destProd may be a filetype, and may not contain the full name of the
			// application when the user (incorrectly) chooses 'AutoCAD File' as the
			// destination.  Get the full app name from the registry.
			Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DestRootKey);
			// Throws if the destination key or its ProductName value is absent; nothing here
			// guards against either.
			string DestProdFullName = key.GetValue("ProductName").ToString();
			key.Close();

			// Read the migration file
			XmlSerializer oXmlSerializer = new XmlSerializer(typeof(Migration));
			// The reader is closed once the rules file has been read, whether or not it parsed.
			StreamReader fReader = new StreamReader(m_MigrationFileName);
			Migration Mig;
			try
			{
				Mig = (Migration)oXmlSerializer.Deserialize(fReader);
			}
			// Catch any syntax error in the xml file
			catch(InvalidOperationException ex)
			{
				logMsg = string.Format(LocalResources.GetString("ERROR_XML_SYNTAX_ERROR"), m_MigrationFileName, ex.Message);

				Logger.Log2File(logMsg);
				Logger.LogXMLElement(LogOperation.Registry, LogCategory.Error, logMsg);
				return false;
			}
			finally
			{
				fReader.Close();
			}

			// Log file header
			logMsg = string.Format(LocalResources.GetString("LOG_HEADER0"), DestProdFullName, m_srcProdInfo.m_productName, DateTime.Now, MigUtil.GetExecutingAssemblyFileVersion(), m_MigrationFileName, Mig.FileVersion); 

			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);

			// The source being the machine side means an import from a file, and the destination
			// being the machine side means an export to a file; the header text is chosen to
			// match.
			if (m_srcProdInfo.m_migrationType == ProductInfo.MigrationType.Machine) {
				logMsg = string.Format(LocalResources.GetString("LOG_HEADER1_IMPORT"), DestProdName); 
			} else if (m_destProdInfo.m_migrationType == ProductInfo.MigrationType.Machine) {
				logMsg = string.Format(LocalResources.GetString("LOG_HEADER1_EXPORT"), DestProdName); 
			} else {
				logMsg = string.Format(LocalResources.GetString("LOG_HEADER1"), DestProdName); 
			}

			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);

			//dont display this warning for LT
			if (!m_destProdInfo.isLT)
			{
				logMsg = LocalResources.GetString("LOG_HEADER2");
				logMsg = string.Format(logMsg, DestProdFullName, LocalResources.GetString("UNNAMED_PROFILE"));

				VerticalMigratorManager manager = VerticalMigratorManager.GetManager ();
				if (manager.IsVerticalMigration)
				{
					object [] args = {logMsg};
					// A vertical handler may rewrite the message in args[0]; a null there
					// suppresses the message entirely.
					if (manager.CallVerticalMigration ("MessageForUserToResetDefaultProfile", args))
					{
						if (args [0] == null)
						{
							logMsg = string.Empty;
						}
						else
						{
							logMsg = (string) args [0];
						}
					}
				}
				if (!string.IsNullOrEmpty(logMsg))
				{
					Logger.Log2File(logMsg); 
					Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
				}
			}

			logMsg = LocalResources.GetString("LOG_HEADER3");
			logMsg = string.Format(logMsg, DestProdFullName); 

			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
			RegWalker oWalker = new RegWalker(m_srcProdInfo, m_destProdInfo);
			string DefaultProfileName = LocalResources.GetString("UNNAMED_PROFILE");
			// The destination default profile is named "<<ProductName UnnamedProfile>>", and every
			// other lookup of that profile must build the name the same way.
			string DefaultProfileFullName = "<<" + DestProdFullName + " " + DefaultProfileName + ">>";
			string DefaultProfilePath = "\\Profiles\\" + DefaultProfileFullName;

			// Create default profile in the destination
			RegistryKey prfKey;
			// The backup runs only when that profile key does not exist yet, so an existing
			// default profile is never overwritten on later runs.
			prfKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(DestRootKey) + DefaultProfilePath);
			if(prfKey == null) {
				logMsg = string.Format(LocalResources.GetString("STATUS_BACKUP"), DefaultProfileName, DestProdFullName, DefaultProfileName);
				Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Registry, LogCategory.GeneralInfo, logMsg);

				// do not backup in case migration to machine 
				if (m_destProdInfo.m_migrationType != ProductInfo.MigrationType.Machine) {
					// Path translation is off during the backup because RegBlindCopy copies values
					// unchanged, and its encode/expand step would otherwise re-root them.
					m_bTranslateFilePath = false;
					oWalker.CreateBackup("\\Profiles\\" + "<<" +  DefaultProfileName  + ">>", DefaultProfilePath, new RegWalker.ValidateRegEntry(RegBlindCopy), false, this);
					m_bTranslateFilePath = true;
				}

				// backup .ini\ app data appropriately
				ProfileStorageBackuper storageBackuper = new ProfileStorageBackuper();
				storageBackuper.Backup(DestProdInfo.m_regRootKey, "<<" + DefaultProfileName  + ">>", DefaultProfileFullName);
			} 
			else {
				prfKey.Close();
			}

            // Only the first AppProfile in the rules file is used; the file must contain at least
            // one, or this throws.
            m_DestProfile = Mig.AppProfile[0];
			m_SrcProfile = new MigrationAppProfile(); // Dummy profile to hold all registry entries from reading the registry

			// log env vars
			logMsg = "";

			// Do not migrate/backup envars in case migration to machine
			if (m_srcProdInfo.m_migrationType != ProductInfo.MigrationType.Machine) {
				logMsg = LocalResources.GetString("LOG_MIGRATE_FROM");
				Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);

				// Older sources expose only the roamable root, so only that variable is registered
				// for them.
				if(m_srcProdInfo.IsBeforeRedDeer()) {
					logMsg = MigUtil.GetRoamableRootFolder(m_srcProdInfo.m_regRootKey);
					logMsg = string.Format(LocalResources.GetString("LOG_INSTALL_DIR"), m_srcProdInfo.m_productName, logMsg);
					Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
					m_srcProdInfo.EnvVars.Add("RoamableRootFolder", MigUtil.GetRoamableRootFolder(m_srcProdInfo.m_regRootKey), true);
				} 
				else {
					// Retrieve the install path - Source				
					logMsg = MigUtil.GetAppInstallDir(m_srcProdInfo.m_regRootKey);
					logMsg = string.Format(LocalResources.GetString("LOG_INSTALL_DIR"), m_srcProdInfo.m_productName, logMsg);
					Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
					m_srcProdInfo.EnvVars.Add("InstallFolder", MigUtil.GetAppInstallDir(m_srcProdInfo.m_regRootKey), true);

					// Retrieve the local data path - Source
					logMsg = MigUtil.GetLocalRootFolder(m_srcProdInfo.m_regRootKey);
					// Each folder is logged only when it differs from the install folder, but the
					// variable is registered in either case.
					if(!MigUtil.GetAppInstallDir(m_srcProdInfo.m_regRootKey).Equals(logMsg))
					{
						logMsg = string.Format(LocalResources.GetString("LOG_LOCALROOT_DIR"), m_srcProdInfo.m_productName, logMsg);
						Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
					}
					m_srcProdInfo.EnvVars.Add("LocalRootFolder", MigUtil.GetLocalRootFolder(m_srcProdInfo.m_regRootKey), true);

					// Retrieve the roaming data path - Source
					logMsg = MigUtil.GetRoamableRootFolder(m_srcProdInfo.m_regRootKey);
					if(!MigUtil.GetAppInstallDir(m_srcProdInfo.m_regRootKey).Equals(logMsg))
					{
						logMsg = string.Format(LocalResources.GetString("LOG_ROAMABLEROOT_DIR"), m_srcProdInfo.m_productName, logMsg);
						Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
					}
					m_srcProdInfo.EnvVars.Add("RoamableRootFolder", MigUtil.GetRoamableRootFolder(m_srcProdInfo.m_regRootKey), true);

					//	Retrieve the AllUsers folder path - Source
					logMsg = MigUtil.GetAllUsersFolder(m_srcProdInfo.m_regRootKey);
					if (!MigUtil.GetAppInstallDir(m_srcProdInfo.m_regRootKey).Equals(logMsg))
					{
						logMsg = string.Format(LocalResources.GetString("LOG_ALLUSERSROOT_DIR"), m_srcProdInfo.m_productName, logMsg);
						Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
					}
					m_srcProdInfo.EnvVars.Add("AllUsersRootFolder", MigUtil.GetAllUsersFolder(m_srcProdInfo.m_regRootKey), true);

					// Retrieve the current user profile folder 
					// **Note: This is strictly for VERTICAL RECON reasons.  It assumes the Vertical is already running
					// in the user's context to do the recon i.e. it resolves to the current user's profile
					logMsg = System.Environment.GetEnvironmentVariable("USERPROFILE");
					if (!string.IsNullOrEmpty (logMsg))
					{
						m_srcProdInfo.EnvVars.Add ("UserProfileFolder", logMsg, true);
					}
				}

				// Retrieve the tmp folder - Source
				logMsg = MigUtil.GetTempFolder();
				// Registered whenever the source is not the machine side; a file-based source
				// keeps the variables it already carries.
				m_srcProdInfo.EnvVars.Add("TempFolder", MigUtil.GetTempFolder(), true);
			} // migration to machine
			
			// Register environment variables from the profile migration value

			// we have to add the destproduct supplemental env vars so we can
			// properly write the migration/backup log
			if (m_DestProfile.EnvVar != null)
			{
				// Variables from the rules file are added before the fixed folders below. Whether
				// a later Add with the same name overrides one of these depends on EnvVars.Add,
				// which is not shown here.
				foreach (MigrationAppProfileEnvVar oVar in m_DestProfile.EnvVar)
				{
					m_destProdInfo.EnvVars.Add(oVar.Name, oVar.Value, true);
				}
			}


			// Retrieve the install path - Destination
			logMsg = LocalResources.GetString("LOG_MIGRATE_TO");
			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
			logMsg = string.Format(LocalResources.GetString("LOG_INSTALL_DIR"), DestProdFullName, MigUtil.GetAppInstallDir(DestRootKey));
			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
			m_destProdInfo.EnvVars.Add("InstallFolder", MigUtil.GetAppInstallDir(DestRootKey), true);
            
			// Retrieve the local data path - Destination  
			logMsg = MigUtil.GetLocalRootFolder(DestRootKey);
			logMsg = string.Format(LocalResources.GetString("LOG_LOCALROOT_DIR"), DestProdFullName, logMsg);
			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
			m_destProdInfo.EnvVars.Add("LocalRootFolder", MigUtil.GetLocalRootFolder(DestRootKey), true);

			// Retrieve the roaming data path - Destination
			logMsg = string.Format(LocalResources.GetString("LOG_ROAMABLEROOT_DIR"), DestProdFullName, MigUtil.GetRoamableRootFolder(DestRootKey));
			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
			m_destProdInfo.EnvVars.Add("RoamableRootFolder", MigUtil.GetRoamableRootFolder(DestRootKey), true);

			// Retrieve the AllUsers folder path - Destination
			logMsg = MigUtil.GetAllUsersFolder(DestRootKey);
			logMsg = string.Format(LocalResources.GetString("LOG_ALLUSERSROOT_DIR"), DestProdFullName, logMsg);
			Logger.Log2File(logMsg); Logger.LogXMLElement(LogOperation.Message, LogCategory.GeneralInfo, logMsg);
			m_destProdInfo.EnvVars.Add("AllUsersRootFolder", MigUtil.GetAllUsersFolder(DestRootKey), true);

			// Retrieve the tmp folder - Destination
			logMsg = MigUtil.GetTempFolder();
			m_destProdInfo.EnvVars.Add("TempFolder", MigUtil.GetTempFolder(), true);

			// Retrieve the current user profile folder - only to be used for generic vertical installations
			logMsg = System.Environment.GetEnvironmentVariable("UserProfile");
			if (!string.IsNullOrEmpty (logMsg))
			{
				m_destProdInfo.EnvVars.Add ("UserProfileFolder", logMsg, true);
			}

			// Delegate the decision to flag a certain registry entry as migrate/backup/copy wholesale or ignore
			// based on whether the product version (or file version) is same
			RegWalker.ValidateRegEntry rwValidator = new RegWalker.ValidateRegEntry(RegValidator);

			// Now migrate different pieces in finer details
			// 1. Part I is everything under the profiles key
			oWalker.Walk("\\Profiles", rwValidator, false, this);

			// 2. Part II is the fixed profile and variables nodes under the product key
			// Typical nodes in the second key - General, Editor Configuration etc

			string[] astrNodes = new string[] { @"\FixedProfile\Editor Configuration", @"\FixedProfile\General", @"\FixedProfile\General Configuration", @"\Variables"};

			// For a file-based source, existence is checked in the exchange file's entries rather
			// than in HKCU.
			bool bCheckInRegistry = (m_srcProdInfo.m_migrationType != ProductInfo.MigrationType.Machine); // determin whether to read from current user OR from file
			foreach (string strNode in astrNodes)
			{
				if (CheckExistence(bCheckInRegistry, m_srcProdInfo.m_regRootKey + strNode))
				{
					oWalker.Walk(strNode, rwValidator, true, this);
				}
			}

			return true;
		}

		// based on bCheckInRegistry, check whether strKeyPath exists in the current user registry, or exists in the src components file (user export/backup)
		private bool CheckExistence(bool bCheckInRegistry, string strKeyPath)
		{
			if (bCheckInRegistry) {
				using (Microsoft.Win32.RegistryKey prfKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(strKeyPath))
				{
					return (null != prfKey);
				}
			}

			// check the src components file - opened earlier
			return (null != SrcProdInfo.GetRegEntryFromFile(strKeyPath));
		}
		// This delegate decides to flag any certain registry entry as migrate/backup/copy wholesale or ignore
		public static RegWalker.RegEntryAction  RegBlindCopy(RegEntry oRegEntry, string DestRootKey, object Caller)
		{
			if (oRegEntry.eType == RegEntry.Type.Value) 
			{
				return RegWalker.RegEntryAction.Copy;
			}
			return RegWalker.RegEntryAction.Migrate;
		}

		// Check if the Key is registry which has multi-path support
		internal static bool IsMultiPath(RegEntry Key)
		{
			return ( (Key.RegKeyMatch (@"General\ACAD")) ||
				(Key.RegKeyMatch (@"General\Support")) ||
				(Key.RegKeyMatch (@"General\ColorBookLocation")) ||
				(Key.RegKeyMatch (@"General\ToolPalettePath")) ||
				(Key.RegKeyMatch (@"General\AuthorPalettePath")) ||
				(Key.RegKeyMatch (@"General\AVEMAPS")) ||
				(Key.RegKeyMatch (@"General\ACADDRV")) ||
				(Key.RegKeyMatch(@"General\PrinterConfigDir")) ||
				(Key.RegKeyMatch(@"General\PrinterStyleSheetDir")) ||
				(Key.RegKeyMatch(@"General\PrinterDescDir")) );
		}

		// Try get a default value for this Key - called only when source value is not found
		internal object GetDefaultEntry(RegEntry Key, string DestRootKey) 
		{
			object defaultValue = null;

            // Try Default Profile
            try
			{
				string DefaultProfileName = LocalResources.GetString("UNNAMED_PROFILE");

				RegistryKey oDestInstallKey = Registry.LocalMachine.OpenSubKey (DestRootKey);
				string DestProdFullName = oDestInstallKey.GetValue("ProductName").ToString();
				oDestInstallKey.Close();

				string srcKeyPath =  DestRootKey + "\\Profiles\\<<" +  DestProdFullName + " " + DefaultProfileName  + ">>";

				// The key string always contains \, but the valuename may not (but may contain \)
				string valueName = Key.NodeName.Substring(Key.NodeName.LastIndexOf("\\") + 1);
				// A value name may itself contain a backslash, as in "Sub\Name". The part before
				// it is appended as a subkey, so "General\Sub\Name" reads value "Name" under
				// ...\Sub.
				int pos = valueName.IndexOf("\\");
				if (pos > 0) {
					// Append to the source key
					srcKeyPath = srcKeyPath + "\\" + valueName.Substring(0, pos);
					valueName = valueName.Substring(pos+1);
				}

				// Try to get the destination's default value
				using(RegistryKey defValKey = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(srcKeyPath)))
				{
					if(null != defValKey) 
					{
						// Sometimes Value may not be valid, use Default as fallback
						defaultValue = defValKey.GetValue(valueName);
					}
				}
			}
			catch(Exception)
			{
			}
			// Try Hard coded Default values if nothing else is available
			if (null == defaultValue)
			{
				if ( (Key.RegKeyMatch (@"General\ACAD")) ||
					(Key.RegKeyMatch (@"General\Support")) )
				{
					string DefaultSupportPath = @"%RoamableRootFolder%support;";

					//  We need to take into account that we are migrating using the translated
					//  path stored in the environment variables.  The migrating product's support
					//  paths will have _already been translated by the migration mnu's and so
					//  we need to verify the source existence using the environment variables.
					//
					DefaultSupportPath += @"%InstallFolder%support;";

					//  Place the language specific support folder next.
					//
					DefaultSupportPath += @"%InstallFolder%support\" + MigUtil.GetProductLanguageFolder() + @";";

					DefaultSupportPath += @"%InstallFolder%fonts;%InstallFolder%help;";

					// The express folder is added only for non-LT sources, and the color folder
					// only if it exists on disk in the destination.
					if (!(m_srcProdInfo.isLT)) 
					{
						DefaultSupportPath += @"%InstallFolder%express;";
					}
					string colorPath = m_destProdInfo.EnvVars.Expand(@"%InstallFolder%support\color");
					if (System.IO.Directory.Exists(colorPath))
					{
						DefaultSupportPath += colorPath + ";";
					}

					return(m_destProdInfo.EnvVars.Expand(DefaultSupportPath));

				} 
				else if (Key.RegKeyMatch (@"General\ColorBookLocation")) 
				{
					return (m_destProdInfo.EnvVars.Expand(@"%InstallFolder%support\color"));
				} 
				else if (Key.RegKeyMatch (@"General\ToolPalettePath")) 
				{
					// These paths are returned unexpanded, unlike the support and color paths, so
					// they are compared in their %Var% form.
					return @"%RoamableRootFolder%Support\ToolPalette";
				} 
				else if (Key.RegKeyMatch (@"General\AuthorPalettePath")) 
				{
					return @"%RoamableRootFolder%Support\AuthorPalette";
				} 
				else if (Key.RegKeyMatch (@"General\PrinterConfigDir"))
				{
					return @"%RoamableRootFolder%Plotters";
				} 
				else if (Key.RegKeyMatch (@"General\PrinterStyleSheetDir")) 
				{
					return @"%RoamableRootFolder%Plotters\Plot Styles";
				} 
				else if (Key.RegKeyMatch (@"General\PrinterDescDir"))
				{
					return @"%RoamableRootFolder%Plotters\PMP Files";
				}
			}
			return defaultValue;
		}

		// This delegate decides to flag any certain registry entry as migrate/backup/copy wholesale or ignore
		public static RegWalker.RegEntryAction RegValidator(RegEntry oRegEntry, string DestRootKey, object Caller)
		{
			ProfileMigrator oCaller = (ProfileMigrator)Caller;
            ProductInfo oProdInfo = oCaller.m_srcProdInfo;
			foreach (MigrationAppProfileTransRule oTransRule in oCaller.m_DestProfile.TransRule)			// Check additional transitional rules
			{
				if (oRegEntry.NodeName == null || oRegEntry.NodeName.Length == 0)
					break;
				if (oRegEntry.RegKeyMatch(oTransRule.SrcRegKey))
				{
					switch(oTransRule.Action)
					{
						//
						// handle non-file-path keys below:
						//

						//If there is nothing to be done with the value, just migrate it (Writeback it) --
						//Useful when the registry key is migrated back to a new destination in a later call => it's a single entry
						//Such names as MENU, ACTIVEMENU, etc
						case MigrationAppProfileTransRuleAction.Migrate:
							return RegWalker.RegEntryAction.Migrate;

						case MigrationAppProfileTransRuleAction.ForceMigrate:
							return RegWalker.RegEntryAction.ForceMigrate;

						//If the value is copy, just copy it (without any translation - raw string copy) to the destination (Used for special entries, such as last search path, etc)
						case MigrationAppProfileTransRuleAction.Copy:
							return RegWalker.RegEntryAction.Copy;

						//If the value needs to be ignored - does not migrate for sure
						case MigrationAppProfileTransRuleAction.Ignore:
							return RegWalker.RegEntryAction.Ignore;

						// Migrate special keys such as Editor Configuration, which can only export it in the same zip file
						case MigrationAppProfileTransRuleAction.ZipMigrate:
							// Zip-based migration applies only when one side is an exchange file;
							// between two installed products these keys are ignored.
							if (oProdInfo.m_migrationType == ProductInfo.MigrationType.Machine || 
								oCaller.DestProdInfo.m_migrationType == ProductInfo.MigrationType.Machine)
							{
								return RegWalker.RegEntryAction.ZipMigrate;
							}
							else
							{
								return RegWalker.RegEntryAction.Ignore;
							}
					}
				}
			}

			if (oRegEntry.eType == RegEntry.Type.Value)
			{
                if (oRegEntry.CurrentValType == RegEntry.ValType.String)
                {
                    //
                    // handle all file-path keys below:
                    //
                    string srcValue = oRegEntry.StringVal;
                    string expandedValue = oProdInfo.EnvVars.Encode(srcValue);
                    // A value with no part the source variables can encode is treated as portable:
                    // it is ignored if it equals the destination default and copied otherwise.
                    // Values that did encode are ignored here and presumably handled elsewhere.
                    if (StringUtil.EqualsIgnoreCase(srcValue, expandedValue))
                    {
                        //path is expandable, so see if the value we found was the same as the default.  Is so, just ignore, otherwise Copy
                        string defaultValue = null;
                        if (oRegEntry.NodeName != null && oRegEntry.NodeName.Length > 0)
                        {
                            defaultValue = (string)oCaller.GetDefaultEntry(oRegEntry, DestRootKey);
                        }
                        if (defaultValue != null && StringUtil.EqualsIgnoreCase(defaultValue, srcValue))
                        {
                            return RegWalker.RegEntryAction.Ignore;
                        } 
                        return RegWalker.RegEntryAction.Copy;
                    }
                    else
                    {
                        return RegWalker.RegEntryAction.Ignore;
                    }
                }
                // Non-string values such as DWORD or binary are always copied raw.
                return RegWalker.RegEntryAction.Copy;
			}

			return RegWalker.RegEntryAction.Migrate;	// Always throw more options to the caller - let the caller decide what makes sense
        }
	}
}
