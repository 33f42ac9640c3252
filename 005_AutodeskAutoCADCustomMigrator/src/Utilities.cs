/*
 * Helpers the migration library and the settings program call (written for the build; defined nowhere
 * else): profiles and their storage files, the favourite material library, string and collection helpers,
 * extraction of packaged files, the vertical-product hook (no vertical product here), the rules-file
 * location and the profile-storage backup.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.AcZipInterface;
using Microsoft.Win32;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public static class ProfileUtil
    {
        public static string[] GetProfiles(string rootKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(rootKey) + @"\Profiles"))
                return key == null ? new string[0] : key.GetSubKeyNames();
        }

        /// <summary>The profile's storage file (XML holding its material browser state) in the roaming folder.</summary>
        public static string GetProfileStorageFile(string rootKey, string profile)
        {
            return Path.Combine(MigUtil.GetRoamableRootFolder(rootKey) ?? string.Empty, "Support", "Profiles", profile, "Profile.aws");
        }
    }

    public class ProfileStorageBackuper
    {
        /// <summary>Copies the storage folder of srcProfile to dstProfile when the source has one and the target has none.</summary>
        public void Backup(string rootKey, string srcProfile, string dstProfile)
        {
            string src = Path.GetDirectoryName(ProfileUtil.GetProfileStorageFile(rootKey, srcProfile));
            string dst = Path.GetDirectoryName(ProfileUtil.GetProfileStorageFile(rootKey, dstProfile));
            if (!Directory.Exists(src) || Directory.Exists(dst))
                return;
            Directory.CreateDirectory(dst);
            foreach (string file in Directory.GetFiles(src))
                File.Copy(file, Path.Combine(dst, Path.GetFileName(file)));
        }
    }

    public static class MatLibUtil
    {
        private const string FavoriteValue = "MyFavoriteMaterialLibrary";

        /// <summary>The favourite material library named in the product's settings, else its default one.</summary>
        public static string GetMyFavMatLib(string rootKey)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(MigUtil.StripWOWFromCURegKey(rootKey) + @"\FixedProfile\General"))
            {
                string lib = key == null ? null : MigUtil.GetSafeRegString(key, FavoriteValue);
                return string.IsNullOrEmpty(lib) ? GetDefaultMyFavoriteMatLib(rootKey) : lib;
            }
        }

        public static string GetDefaultMyFavoriteMatLib(string rootKey)
        {
            return Path.Combine(MigUtil.GetRoamableRootFolder(rootKey) ?? string.Empty, "Support", "MyFavorites.matlib");
        }

        public static bool SetMyFavoriteMatLibInRegistry(string rootKey, string matLib)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(MigUtil.StripWOWFromCURegKey(rootKey) + @"\FixedProfile\General"))
            {
                if (key == null)
                    return false;
                key.SetValue(FavoriteValue, matLib);
                return true;
            }
        }

        public static List<UserMatLibEntry> GetUserLibrariesFromProfileStorage(string storageFile)
        {
            var parser = new MaterialBrowserStateParser();
            parser.Parse(File.ReadAllText(storageFile));
            return parser.UserLibraries;
        }

        /// <summary>Writes the user-library list into the storage file; null clears it.</summary>
        public static void SetUserLibrariesToProfileStorage(string storageFile, List<UserMatLibEntry> libraries)
        {
            var parser = new MaterialBrowserStateParser();
            parser.Parse(File.ReadAllText(storageFile));
            parser.UserLibraries = libraries;
            parser.XmlDoc.Save(storageFile);
        }

        public static IEnumerable<string> GetDependencyFilesFromMatLib(string matLib)
        {
            return global::MaterialLibraryParser.MaterialLibraryFile.GetDependencyFiles(matLib);
        }
    }

    public static class StringUtil
    {
        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class SpecialHandleUtil
    {
        /// <summary>The name the 2D workspace has had since that release.</summary>
        public static readonly string Workspace2DNameAfterIronman = "Drafting & Annotation";

        /// <summary>True for the older name of the 2D workspace.</summary>
        public static bool Is2DWorkspace(string workspaceName)
        {
            return StringUtil.EqualsIgnoreCase(workspaceName, "2D Drafting & Annotation");
        }
    }

    public static class StringCollectionUtil
    {
        public static bool ContentEquals(StringCollection a, StringCollection b, bool ignoreOrder)
        {
            string[] x = ToStringArray(a), y = ToStringArray(b);
            if (x.Length != y.Length)
                return false;
            if (ignoreOrder)
            {
                x = x.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
                y = y.OrderBy(s => s, StringComparer.OrdinalIgnoreCase).ToArray();
            }
            return x.SequenceEqual(y, StringComparer.OrdinalIgnoreCase);
        }

        public static string[] ToStringArray(StringCollection sc)
        {
            string[] result = new string[sc == null ? 0 : sc.Count];
            if (sc != null)
                sc.CopyTo(result, 0);
            return result;
        }

        public static int IgnoreCaseIndex(StringCollection sc, string value)
        {
            for (int i = 0; i < sc.Count; i++)
                if (StringUtil.EqualsIgnoreCase(sc[i], value))
                    return i;
            return -1;
        }
    }

    public static class StringExtensionMethods
    {
        public static bool IsEqualNoCase(this string s, string other)
        {
            return StringUtil.EqualsIgnoreCase(s, other);
        }

        /// <summary>Adds the entry only when the key is not there yet.</summary>
        public static void SafeAdd(this StringDictionary dictionary, string key, string value)
        {
            if (!dictionary.ContainsKey(key))
                dictionary.Add(key, value);
        }
    }

    /// <summary>Extracts files kept in a settings package (by their original paths) to a temporary folder.</summary>
    public static class ZipExtractUtil
    {
        public class ExtractResult
        {
            public bool ContainsErrors { get { return FailedExtractFiles.Any(); } }
            public IList<string> FailedExtractFiles { get; private set; }
            /// <summary>The extracted paths, in the order of the files that did not fail.</summary>
            public IList<string> ExtractedFiles { get; private set; }

            public ExtractResult()
            {
                FailedExtractFiles = new List<string>();
                ExtractedFiles = new List<string>();
            }
        }

        public static string ExtractDir
        {
            get { return Path.Combine(Path.GetTempPath(), "ValraTroExtract"); }
        }

        /// <summary>The extracted copy of the file, or null when the package does not hold it.</summary>
        public static string ExtractFile(ZipInterface zip, string originalPath)
        {
            string target = Path.Combine(ExtractDir, ZipInterface.EntryName(originalPath));
            return zip.extractAndOverwriteFileByName(originalPath, target) ? target : null;
        }

        public static ExtractResult ExtractFiles(ZipInterface zip, StringCollection originalPaths)
        {
            var result = new ExtractResult();
            foreach (string file in originalPaths)
            {
                string extracted = ExtractFile(zip, file);
                if (extracted == null)
                    result.FailedExtractFiles.Add(file);
                else
                    result.ExtractedFiles.Add(extracted);
            }
            return result;
        }
    }

    public class DisposableContainer : IDisposable
    {
        private readonly List<IDisposable> _objects = new List<IDisposable>();

        public void AddDisposableObject(IDisposable o)
        {
            _objects.Add(o);
        }

        /// <summary>Disposes the objects in reverse order of adding.</summary>
        public void Dispose()
        {
            for (int i = _objects.Count - 1; i >= 0; i--)
                _objects[i].Dispose();
            _objects.Clear();
        }
    }

    /// <summary>Files shipped with the settings program (the rules file ValraTro.xml) lie next to it.</summary>
    public class ProductSpecificFilePaths
    {
        public static readonly ProductSpecificFilePaths Instance = new ProductSpecificFilePaths();

        public string GetProductSpecificFilePath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
        }
    }

    /// <summary>The hook a vertical product would use to extend migration. No vertical product is installed
    /// here, so no call is handled.</summary>
    public class VerticalMigratorManager
    {
        public const string AXN_GET_RESETSETTINGS_LAUNCHER = "GetResetSettingsLauncher";
        private static readonly VerticalMigratorManager Manager = new VerticalMigratorManager();

        public static VerticalMigratorManager GetManager()
        {
            return Manager;
        }

        public bool IsVerticalMigration
        {
            get { return false; }
        }

        /// <summary>True when a vertical product handled the call.</summary>
        public bool CallVerticalMigration(string action, object[] args)
        {
            return false;
        }

        public bool CallVerticalMigration(string action, object[] args, ref object result)
        {
            return false;
        }
    }
}
