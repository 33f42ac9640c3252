/*
 * Copies files while remembering each source and destination pair already handled, so repeated
 * requests from different migrators cause only one copy. The memory is one static list shared by
 * the whole process, and it lasts until ClearCache is called. All Copy overloads lead to the
 * four-argument one, which checks the list, copies through CopyFile and then records the pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Use this class to copy files grouped by different migrator.
    /// The benifits is that it caches files that has been copied to 
    /// its destination, so no need to make many copies. 
    /// </summary>
    public static class CachedFileCopier
    {
        static readonly List<string> Cache = new List<string>();

        static string FormatKey(string srcFile, string dstFile)
        {
            return srcFile + "," + dstFile;
        }

        public static void Copy(string srcFile, string dstFile)
        {
            Copy(srcFile, dstFile, false);
        }

        public static void Copy(string srcFile, string dstFile, bool overwrite)
        {
            Copy(srcFile, dstFile, overwrite, false);
        }

        public static void Copy(string srcFile, string dstFile, bool overwrite, bool removeReadOnly)
        {
            // Matching ignores case, so "C:\A.lin,D:\A.lin" and "c:\a.lin,d:\a.lin" count as the
            // same pair. The lookup is a linear scan of the list.
            if (Cache.Contains(FormatKey(srcFile, dstFile), StringComparer.InvariantCultureIgnoreCase))
                return;
            CopyFile(srcFile, dstFile, overwrite, removeReadOnly);
            // The pair is recorded only after CopyFile returns, so a copy that throws is tried
            // again next time. A missing source is also recorded, and later calls for that pair
            // then do nothing.
            Cache.Add(FormatKey(srcFile, dstFile));
        }

        /// <summary>
        /// Called by Copy to copy a file from the source release to the current release,
        /// creating the destination folder when needed.
        /// </summary>
        /// 
        /// <param name="strSourceFileName">Full pathname of the source file to be copied.</param>
        /// 
        /// <param name="strDestFileName">Full pathname of the destination file.</param>
        /// 
        static void CopyFile(string strSourceFileName, string strDestFileName, bool bOverwrite, bool bRemoveReadOnly)
        {
            if (File.Exists(strSourceFileName))
            {
                string dir = Path.GetDirectoryName(strDestFileName);
                if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                    Directory.CreateDirectory(dir);
                // When bOverwrite is false and the destination already exists, File.Copy throws an
                // IOException.
                File.Copy(strSourceFileName, strDestFileName, bOverwrite);
                if (bRemoveReadOnly)
                {
                    FileInfo info = new FileInfo(strDestFileName);
                    if (info.IsReadOnly) info.IsReadOnly = false; // make it writable (clear read-only attribute)
                }
            }
        }

        public static void ClearCache()
        {
            Cache.Clear();
        }
    }
}
