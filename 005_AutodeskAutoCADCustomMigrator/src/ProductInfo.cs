using System;
using System.Globalization;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.AutoCAD.AcZipInterface;
using Autodesk.AutoCAD.Customization;
using Version = Autodesk.AutoCAD.Customization.Version;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public class ProductInfo
    {
        #region AutoCAD version numbers to version name mappings.
        /// <summary>
        /// Pairs each full-edition release number with the light-edition number of the same
        /// release, e.g. 19.1 with 20.0.
        /// </summary>
        private class ACADVersionNumber
        {
            public double ACADVer { get; set; }
            public double LTVer { get; set; }

            /// <summary>
            /// Filled by the static Register calls below, in the order the fields are initialised.
            /// </summary>
            public static List<ACADVersionNumber> AutoCADVersions = new List<ACADVersionNumber>();

            public static ACADVersionNumber Register(double acadVersion, double ltVersion)
            {
                ACADVersionNumber version = new ACADVersionNumber();
                version.ACADVer = acadVersion;
                version.LTVer = ltVersion;

                AutoCADVersions.Add(version);

                return version; 
            }
            /// <summary>
            /// Returns 0 for an unregistered light number, which the Version getter then turns into
            /// version 0.0.
            /// </summary>
            public static double LtVersionToAcadVersion(double ltVersion)
            {
                foreach (var version in AutoCADVersions)
                {
                    // Exact double comparison; it works because both sides come from the same
                    // decimal literals or parsed text, such as 15.0.
                    if (version.LTVer == ltVersion)
                        return version.ACADVer;
                }

                return 0;
            }
        }

        // AutoCAD 2004 | R16.0  AutoCAD LT 2004 | R9
        private static readonly ACADVersionNumber RedDeer2004 = ACADVersionNumber.Register(16.0, 9.0);

        private static readonly ACADVersionNumber Rio2006 = ACADVersionNumber.Register(16.2, 11.0);

        private static readonly ACADVersionNumber PostRio2007 = ACADVersionNumber.Register(17.0, 12.0);

        private static readonly ACADVersionNumber Spago2008 = ACADVersionNumber.Register(17.1, 13.0);

        private static readonly ACADVersionNumber Raptor2009 = ACADVersionNumber.Register(17.2, 14.0);

        private static readonly ACADVersionNumber Gator2010 = ACADVersionNumber.Register(18.0, 15.0);

        private static readonly ACADVersionNumber Hammer2011 = ACADVersionNumber.Register(18.1, 16.0);

        private static readonly ACADVersionNumber Ironman2012 = ACADVersionNumber.Register(18.2, 17.0);

        private static readonly ACADVersionNumber Jaws2013 = ACADVersionNumber.Register(19.0, 18.0);

        /// <summary>
        /// The light numbers skip 19.0, so between these two releases the light editions are one
        /// number ahead rather than fixed.
        /// </summary>
        private static readonly ACADVersionNumber Keystone2014 = ACADVersionNumber.Register(19.1, 20.0);

        private static readonly ACADVersionNumber Longbow2015 = ACADVersionNumber.Register(20.0, 21.0);

        #endregion

        /// <summary>
        /// Version Migration Category
        /// </summary>
        /// 
        public enum MigrationType
        {
            Registry,
            Machine,
            // The exchange-file side of an export or import is the machine side.
            ExportCfg = Machine,
            Import = Machine,
            ImportCfg = Machine
        }

        public MigrationType m_migrationType;

        /// <summary>
        /// Migration data file <see cref="DataFile"/>
        /// </summary>
        public DataFile dataFile;

        /// <summary>
        /// Zip file interface
        /// </summary>
        public ZipInterface zipInt;

        /// <summary>
        /// Temporary folder where we extract the zip file to
        /// </summary>
        public string 	m_zipExtractDir;

        /// <summary>
        /// Zip file name
        /// </summary>
        public string 	m_zipFileName;

        /// <summary>
        /// Product Identifier
        /// </summary>
        public string 	m_product; 

        /// <summary>
        /// Product name
        /// </summary>
        public string 	m_productName; 

        /// <summary>
        /// Version identifier (x.y)
        /// </summary>
        public string   m_version; 
        /// <summary>
        /// Numeric form of m_version; for the light edition it is the light release number, not the
        /// full one.
        /// </summary>
        public double 	m_dVersion;

        /// <summary>
        /// Product Identifier (e.g. ACAD, ACLT)
        /// </summary>
        public string 	m_productId; 

        /// <summary>
        /// Unique product tag (that we put, to be displayed in the UI)
        /// </summary>
        public string 	m_productTag; 

        /// <summary>
        /// Language tag
        /// </summary>
        public string 	m_languageTag; 

        /// <summary>
        /// Product display name <see cref="ToString"/>
        /// </summary>
        public string 	m_displayName; 

        /// <summary>
        /// Product registry root key
        /// </summary>
        public string 	m_regRootKey; 

        /// <summary>
        /// Product language folder
        /// </summary>
        public string 	m_languagefolder; 

        /// <summary>
        /// Environment variable mapping
        /// </summary>
        private EnvVar  _envVars;

        /// <summary>
        /// Initializes an empty class instance
        /// </summary>
        public ProductInfo()
        {
            _envVars = new EnvVar();
        }

        /// <summary>
        /// List of environment variables
        /// </summary>
        public EnvVar EnvVars
        {
            get { return _envVars; }
        }

        /// <summary>
        /// Retrieve if isAcad
        /// </summary>
        public bool isAcad
        {
            get { 
                if (m_productId == null) 
                {
                    return false;
                }

                return (String.Compare(this.m_productId, "ACAD", true, CultureInfo.InvariantCulture) == 0);
            }
        }

        /// <summary>
        /// Retrieve if isLT
        /// </summary>
        public bool isLT
        {
            get {
                if (m_productId == null) 
                {
                    return false;
                }
                if ( (String.Compare(this.m_productId, "ACLT", true, CultureInfo.InvariantCulture) == 0) || 
                     (String.Compare(this.m_productId, "ACADLT", true, CultureInfo.InvariantCulture) == 0)) 
                {
                    return true;
                } 
                return false;
            }
        }

        /// <summary>
        /// Retrieve product version
        /// </summary>
        public Version Version
        {
            // Maps the release number to a compatibility version; light numbers are first turned
            // into full ones, e.g. LT 21.0 becomes 20.0, then major 20 and minor 0. Any parse
            // failure leaves VersionNone.
            get { 
                Version version = Version.VersionNone;
                try 
                {
                    double nVersionNumber = this.m_dVersion;
                    if (isLT)
                    {
                        nVersionNumber = ACADVersionNumber.LtVersionToAcadVersion(m_dVersion);
                    }

                    // Format with the en-US culture so that "." is the decimal separator
                    NumberFormatInfo provider = new CultureInfo("en-US", false).NumberFormat;

                    // The "f1" format keeps one decimal digit, so 16.2 gives major 16 and minor 2.
                    string sPartialVersion = nVersionNumber.ToString("f1", provider);
                    string [] aParts = sPartialVersion.Split(new char[] { '.' });
                    var revision = new Revision(Int32.Parse(aParts[0]), Int32.Parse(aParts[1]), 0);
                    version = revision.Compatibility;
                }
                catch {}
                return version;
            }
        }

        /// <summary>
        /// Comparison of the  Product id by consider AcLt and AcadLt the same
        /// </summary>
        /// <param name="prodId">Specify the product id</param>
        /// <returns>Return true if the product ids match, treating AcLt and AcadLt as equal</returns>
        public bool idEquals(string prodId)
        {
            if (m_productId == null || prodId == null) 
            {
                return false;
            }
            // ACLT and ACADLT are treated as the same product in both directions; every other id
            // is compared without regard to case.
            if(m_productId.ToUpper() == "ACLT" && prodId.ToUpper() == "ACADLT") 
            {
                return true;
            }
            if (m_productId.ToUpper() == "ACADLT" && prodId.ToUpper() == "ACLT") 
            {
                return true;
            }

            return (String.Compare(this.m_productId, prodId, true, CultureInfo.InvariantCulture) == 0);
        }

        public override string ToString()
        {
            return this.m_displayName;
        }


        /// <summary>
        /// Copies the product settings from the data file and binds its
        /// registry nodes and environment variables to this product
        /// </summary>
        public void PostProcessDataFile() 
        {
            // Copy the migration environment settings
            m_productId      = dataFile.ProductID;
            // m_dVersion is not set here, so the release checks below depend on whoever fills it
            // separately.
            m_productName    = dataFile.ProductName;
            m_version        = dataFile.Version;
            m_regRootKey     = dataFile.RegRootKey;
            m_productTag     = dataFile.ProductTag;
            m_languageTag    = dataFile.Language;

            // Need to store the prodInfo in the keys (sometimes we need to compare the key value
            // with the file values)
            foreach (RegEntry entry in dataFile.RegNodes)
                entry._prodInfo = this; 

            // The same thing for the envvars
            foreach (string key in dataFile.EnvVars.Keys)
                EnvVars.Add(key, dataFile.EnvVars[key], true);
        }

        /// <summary>
        /// Get the RegEntry for the associated reg node
        /// </summary>
        /// <param name="regNode">Specify the registry node key</param>
        /// <returns>Return the registry entry</returns>
        public RegEntry GetRegEntryFromFile(string regNode) {
            // Returns the first node whose name matches exactly, case included, or null when none
            // does.
            foreach (RegEntry entry in dataFile.RegNodes) 
            {
                if (entry.NodeName == regNode) 
                {
                    return entry;
                }
            }
            return null;
        }

        /// <summary>
        /// Each check compares against the full-edition number for the full edition and the light
        /// number for the light edition. Any other product id always returns false.
        /// </summary>
        public bool IsBeforeLongbow()
        {
            if ((this.isAcad && m_dVersion < Longbow2015.ACADVer) || (isLT && m_dVersion < Longbow2015.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeKeyStone()
        {
            if ((this.isAcad && m_dVersion < Keystone2014.ACADVer) || (isLT && m_dVersion < Keystone2014.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeJaws()
        {
            if ((this.isAcad && m_dVersion < Jaws2013.ACADVer) || (isLT && m_dVersion < Jaws2013.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeIronman()
        {
            if ((this.isAcad && m_dVersion < Ironman2012.ACADVer) || (isLT && m_dVersion < Ironman2012.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeHammer()
        {
            if ((this.isAcad && m_dVersion < Hammer2011.ACADVer) || (isLT && m_dVersion < Hammer2011.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeGator()
        {
            if ((this.isAcad && m_dVersion < Gator2010.ACADVer) || (isLT && m_dVersion < Gator2010.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeRaptor()
        {
            if ((this.isAcad && m_dVersion < Raptor2009.ACADVer) || (isLT && m_dVersion < Raptor2009.LTVer))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Exact match on the release number, unlike the before-checks, which use less than.
        /// </summary>
        public bool IsRaptor()
        {
            if ((this.isAcad && Raptor2009.ACADVer == m_dVersion) || (isLT && Raptor2009.LTVer == m_dVersion))
            {
                return true;
            }
            return false;
        }
        
        public bool IsBeforeSpago()
        {
            if ((this.isAcad && m_dVersion < Spago2008.ACADVer) || (isLT && m_dVersion < Spago2008.LTVer))
            {
                return true;
            }
            return false;
        }
        
        public bool IsBeforePostRio()
        {
            if ((this.isAcad && m_dVersion < PostRio2007.ACADVer) || (isLT && m_dVersion < PostRio2007.LTVer))
            {
                return true;
            }
            return false;
        }
  
        public bool IsBeforeRio()
        {
            if ((this.isAcad && m_dVersion < Rio2006.ACADVer) || (isLT && m_dVersion < Rio2006.LTVer))
            {
                return true;
            }
            return false;
        }

        public bool IsBeforeRedDeer()
        {
            if ((this.isAcad && m_dVersion < RedDeer2004.ACADVer) || (isLT && m_dVersion < RedDeer2004.LTVer))
            {
                return true;
            }
            return false;
        }
    }
}
