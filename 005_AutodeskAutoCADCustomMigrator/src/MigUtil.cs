/*
 * Utilities of the migration library (written for the build; defined nowhere else): the product's
 * identity (root key from the identity ini, product info parsed from its registration), its folders and
 * small file and registry helpers.
 *
 * The product's registration under HKEY_LOCAL_MACHINE (input, see the README):
 *   <names0>\<names1>\<product>\R<major.minor>                         a release
 *   <names0>\<names1>\<product>\R<major.minor>\<ID>-<R><tag>:<lang>    a product of that release, e.g. ACAD-E001:409
 *      values ProductName, AcadLocation (install folder), RoamableRootFolder, LocalRootFolder, AllUsersFolder
 * <R> is one letter for the release, <tag> the flavour (the same in every release), <lang> a hex LCID.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public static class MigUtil
    {
        /// <summary>The identity ini lies next to the program.</summary>
        public const string IdentityIniFileName = "Identity.ini";

        private static readonly Regex ReleaseSegment = new Regex(@"^R(\d+\.\d+)$", RegexOptions.IgnoreCase);
        private static readonly Regex ProductSegment = new Regex(@"^([^-]+)-(.)([^:]*):(.+)$");

        public static string GetVerifiedRootKeyFromIni()
        {
            string ini = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, IdentityIniFileName);
            string rootKey = new IdentityIniParser(ini).GetRootKey();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(rootKey))
            {
                if (key == null)
                    throw new IdentityIniParser.INIException(IdentityIniParser.IniProblemType.rkNotFound);
            }
            return rootKey;
        }

        /// <summary>Fills prodInfo from a release key or a product key of HKLM; false when the key is absent or not one of those.</summary>
        public static bool GetProductInfoFromRegistryString(string regKey, ProductInfo prodInfo)
        {
            if (string.IsNullOrEmpty(regKey))
                return false;
            string[] segments = regKey.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            int release = Array.FindLastIndex(segments, s => ReleaseSegment.IsMatch(s));
            if (release < 1 || release < segments.Length - 2)
                return false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(regKey))
            {
                if (key == null)
                    return false;
                prodInfo.m_regRootKey = regKey;
                prodInfo.m_product = segments[release - 1];
                prodInfo.m_version = ReleaseSegment.Match(segments[release]).Groups[1].Value;
                prodInfo.m_dVersion = double.Parse(prodInfo.m_version, CultureInfo.InvariantCulture);
                if (release == segments.Length - 1)
                    return true;
                Match m = ProductSegment.Match(segments[release + 1]);
                if (!m.Success)
                    return false;
                prodInfo.m_productId = m.Groups[1].Value;
                prodInfo.m_productTag = m.Groups[3].Value;
                prodInfo.m_languageTag = m.Groups[4].Value;
                prodInfo.m_productName = GetSafeRegString(key, "ProductName");
                prodInfo.m_displayName = prodInfo.m_productName;
            }
            return true;
        }

        public static string StripWOWFromCURegKey(string regKey)
        {
            if (regKey == null)
                return null;
            int i = regKey.IndexOf(@"\Wow6432Node", StringComparison.OrdinalIgnoreCase);
            return i < 0 ? regKey : regKey.Remove(i, @"\Wow6432Node".Length);
        }

        public static string GetSafeRegString(RegistryKey key, string valueName)
        {
            try
            {
                object value = key.GetValue(valueName);
                return value == null ? null : value.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string GetProductFolder(string rootKey, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(rootKey ?? string.Empty))
            {
                string folder = key == null ? null : GetSafeRegString(key, valueName);
                if (string.IsNullOrEmpty(folder))
                    return folder;
                char last = folder[folder.Length - 1];
                return (last == Path.DirectorySeparatorChar || last == '\\') ? folder : folder + Path.DirectorySeparatorChar;
            }
        }

        /// <summary>The install folder, ending with a separator.</summary>
        public static string GetAppInstallDir(string rootKey) { return GetProductFolder(rootKey, "AcadLocation"); }
        public static string GetRoamableRootFolder(string rootKey) { return GetProductFolder(rootKey, "RoamableRootFolder"); }
        public static string GetLocalRootFolder(string rootKey) { return GetProductFolder(rootKey, "LocalRootFolder"); }
        public static string GetAllUsersFolder(string rootKey) { return GetProductFolder(rootKey, "AllUsersFolder"); }

        public static string GetTempFolder()
        {
            return Path.GetTempPath();
        }

        /// <summary>The language folder of the UI culture, e.g. en-US.</summary>
        public static string GetProductLanguageFolder()
        {
            return CultureInfo.CurrentUICulture.Name;
        }

        public static string GetExecutingAssemblyFileVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version.ToString();
        }

        public static bool IsNetworkPath(string path)
        {
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\") || path.StartsWith("//"));
        }

        /// <summary>Returns the condition; a false one is traced.</summary>
        public static bool Verify(bool condition)
        {
            return Verify(condition, "Verification failed");
        }

        public static bool Verify(bool condition, string message)
        {
            if (!condition)
                Trace.TraceWarning(message);
            return condition;
        }

        /// <summary>Deletes the file if it is there; true when it is gone afterwards.</summary>
        public static bool DeleteFile(string file, bool removeReadOnly)
        {
            try
            {
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    return true;
                if (removeReadOnly)
                    File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>Reads the product's registry root key from the identity ini (a line RegistryRootKey=...).</summary>
    public class IdentityIniParser
    {
        public enum IniProblemType { rkNotFound, rkNotSet, iniNotFound }

        public class INIException : CustomMigrator.INIException
        {
            public IniProblemType Problem { get { return (IniProblemType)nProblem; } }

            public INIException(IniProblemType problem) : base((int)problem)
            {
            }
        }

        private readonly string _file;

        public IdentityIniParser(string file)
        {
            _file = file;
        }

        public string GetRootKey()
        {
            if (!File.Exists(_file))
                throw new INIException(IniProblemType.iniNotFound);
            foreach (string line in File.ReadAllLines(_file))
            {
                int eq = line.IndexOf('=');
                if (eq > 0 && line.Substring(0, eq).Trim().Equals("RegistryRootKey", StringComparison.OrdinalIgnoreCase)
                    && line.Substring(eq + 1).Trim().Length > 0)
                    return line.Substring(eq + 1).Trim();
            }
            throw new INIException(IniProblemType.rkNotSet);
        }
    }
}
