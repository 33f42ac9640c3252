/*
 * Finds the product installation the utility works on and prepares its folders. LoadAndValidate
 * reads the verified registry root key from the ini file, loads ProductInfo from it and checks the
 * language tag; BuildEnvironment then derives the roaming, Sync and log folders. ForceExit tells
 * the caller that a failure is fatal rather than recoverable. MutexStartupEnvironment adds a
 * per-session single-instance check before the base load. ProductName, ProductIsRunning,
 * SetupUICulture and LaunchProduct all read ThisProduct, so each needs a successful load first.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Globalization;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    public class StartupEnvironment
    {
        /// <summary>
        /// This is set for a missing or unset root key, a second running copy or a null root key. A
        /// missing ini file leaves it false.
        /// </summary>
        public bool ForceExit { get; protected set; }
        public string ProductRegRootKey { get; private set; }
        public ProductInfo ThisProduct { get; private set; }
        public string RoamingRootFolder { get; private set; }
        public string CustomizationSyncFolder { get;  private set; }
        public string MigrationFolder { get; private set; }
        public string ProductName
        {
            get { return ThisProduct.m_productName; }
        }

        public StartupEnvironment()
        {
            ForceExit = false;
        }

        public virtual bool LoadAndValidate()
        {
            if (!Load())
                return false;
            return Validate();
        }

        public virtual void BuildEnvironment()
        {
            // When the roaming root is empty, the Sync and migration folders stay null and no
            // directory is created.
            RoamingRootFolder = MigUtil.GetRoamableRootFolder(ProductRegRootKey);
            if (!String.IsNullOrEmpty(RoamingRootFolder))
            {
                CustomizationSyncFolder = Path.Combine(RoamingRootFolder, "Sync");
                MigrationFolder = Path.Combine(RoamingRootFolder, LocalResources.GetString("LOG_FOLDER"));
                if (!Directory.Exists(MigrationFolder))
                    Directory.CreateDirectory(MigrationFolder);
            }
        }

        private bool Load()
        {
            // The root key must be obtained first because InitCurrentProductInfo opens and parses
            // it.
            if (!InitProductRegRootKey())
                return false;
            if (!InitCurrentProductInfo())
                return false;
            return true;
        }

        private bool Validate()
        {
            // A language tag longer than three characters is rejected unless it equals the one
            // exact value listed here. Tags of up to three characters pass.
            if ((ThisProduct.m_languageTag.Length > 3) && (ThisProduct.m_languageTag != "24242424"))
            {
                MessageBox.Show(String.Format(LocalResources.GetString("ERROR_RK_INVALID"), ProductRegRootKey),
                                LocalResources.GetString("UI_TITLE"),
                                MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }
            return true;
        }

        public virtual bool ProductIsRunning
        {
            get
            {
                // GetProcessesByName matches the process name without its extension, using
                // m_productId as that name.
                Process[] productInstances = Process.GetProcessesByName(ThisProduct.m_productId);
                return (productInstances.Length > 0);
            }
        }

        public virtual void SetupUICulture()
        {
            // set UI culture if not already done.
            if (ThisProduct.m_languageTag.Length <= 3)
            {
                // A short tag is parsed as a hexadecimal culture id. For example, "409" becomes
                // 0x409, which is 1033; the true argument keeps the user's overrides of that
                // culture. Longer tags leave the UI culture unchanged.
                int langID = Int32.Parse(ThisProduct.m_languageTag, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(langID, true);
            }
        }

        public bool ProductRegRootKeyExists
        {
            get
            {
                // The WOW part is stripped before the key is looked up under the current user. The
                // key is disposed right away, and a missing key gives false.
                using (Microsoft.Win32.RegistryKey rootKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(ProductRegRootKey)))
                {
                    return (null != rootKey);
                }
            }
        }

        public virtual bool LaunchProduct()
        {
            // The executable name is chosen by ThisProduct.isAcad. The method returns false
            // without starting anything when that file is absent, and otherwise starts it without
            // waiting.
            string productPath = Path.Combine(MigUtil.GetAppInstallDir(ProductRegRootKey), (ThisProduct.isAcad ? "acad" : "acadlt") + ".exe");
            if (!File.Exists(productPath))
                return false;
            Process.Start(productPath);
            return true;
        }

        private bool InitProductRegRootKey()
        {
            // An empty key counts as failure just like an exception does.
            ProductRegRootKey = string.Empty;
            bool bProductRegRootKeyRetrievalSuccess = false;
            try
            {
                ProductRegRootKey = MigUtil.GetVerifiedRootKeyFromIni();
                bProductRegRootKeyRetrievalSuccess = !string.IsNullOrEmpty(ProductRegRootKey);
            }
            catch (IdentityIniParser.INIException e)
            {
                // Only the not-found and not-set problems are treated as fatal and shown to the
                // user. A missing ini file returns false silently with ForceExit left false. Other
                // exception types propagate to the caller.
                switch (e.Problem)
                {
                    case IdentityIniParser.IniProblemType.rkNotFound:
                        ForceExit = true;
                        MessageBox.Show(LocalResources.GetString("ERROR_RK_NF"),
                            LocalResources.GetString("UI_TITLE"),
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    case IdentityIniParser.IniProblemType.rkNotSet:
                        ForceExit = true;
                        MessageBox.Show(LocalResources.GetString("ERROR_INI_INVALID"),
                            LocalResources.GetString("UI_TITLE"),
                            MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    case IdentityIniParser.IniProblemType.iniNotFound:
                        // In vertical
                        ForceExit = false;
                        break;
                }
            }
            return bProductRegRootKeyRetrievalSuccess;
        }

        private bool InitCurrentProductInfo()
        {
            // ThisProduct is created only when the root key string is non-null. A failed registry
            // parse returns false without setting ForceExit.
            using (Microsoft.Win32.RegistryKey regRootKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ProductRegRootKey))
            {
                if (null == ProductRegRootKey)
                { 
                    ForceExit = true;
                    return false;
                }
                else
                {
                    ThisProduct = new ProductInfo();
                    if (!MigUtil.GetProductInfoFromRegistryString(ProductRegRootKey, ThisProduct))
                        return false;
                }

            }
            return true;
        }
    }

    public class MutexStartupEnvironment : StartupEnvironment
    {
        /// <summary>
        /// Holding the mutex in a property keeps it referenced for as long as this environment
        /// object lives.
        /// </summary>
        protected Mutex OneInstanceMutex { get; set; }

        public override bool LoadAndValidate()
        {
            // The instance check runs before the base load, so a second copy stops before reading
            // the registry or showing any load messages.
            if (!EnsureOneInstance())
            {
                ForceExit = true;
                return false;
            }
            return base.LoadAndValidate();
           
        }

        private bool EnsureOneInstance()
        {
            String strMutexName = "";
            try
            {
                // note on the mutex: For those developing 32 bit applications to excecute on 64 bit platforms, you may want to 
                // do something different here if that application is going to use this technique to ensure single instance.
                // e.g. your application may think that no other instance is running because it looks in the x32 mutex namespase.
                // whereas the other instance is launched from the x64 root registry key. 
                strMutexName = "Local\\" + Assembly.GetEntryAssembly().GetName().Name;
                // Requesting initial ownership makes the first copy the owner. The Local\ prefix
                // limits the name, taken from the entry assembly, to the current session.
                OneInstanceMutex = new Mutex(true, strMutexName);
            }
            catch (Exception)
            {
                // Problem in creating the mutex, so ignore.
            }
            // The owning copy gets true immediately because it already holds the mutex. A second
            // copy times out after 10 ms and gets false. If the mutex could not be created, the
            // check is skipped and startup continues.
            if (null != OneInstanceMutex && !OneInstanceMutex.WaitOne(10, true))
            {
                return false;
            }

            return true;
        }

    }
}
