// Stand-in for the CAD program's zip interface (Autodesk.AutoCAD.AcZipInterface.ZipInterface) that the
// settings program uses to write and read its settings packages. It hands the work to System.IO.Compression.
// An entry is named after the full path of the file it holds (drive colon dropped, '/' separators), so a
// file can be found again by its original path.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Autodesk.AutoCAD.AcZipInterface
{
    public class ZipInterface
    {
        private const string DataFileName = "MigrationDataFile.xml";
        private ZipArchive _writer;
        private readonly HashSet<string> _written = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private ZipArchive _reader;

        public static string EntryName(string path)
        {
            return path.Replace('\\', '/').Replace(":", "").TrimStart('/');
        }

        public void createZipFile(string zipFile)
        {
            closeZipFile();
            if (File.Exists(zipFile))
                File.Delete(zipFile);
            _writer = ZipFile.Open(zipFile, ZipArchiveMode.Create);
            _written.Clear();
        }

        /// <summary>Reads the file into the archive at once; 0 on success, -1 on failure.</summary>
        public int addFileToZip(string file)
        {
            if (_writer == null || string.IsNullOrEmpty(file) || !File.Exists(file))
                return -1;
            string name = EntryName(file);
            if (_written.Contains(name))
                return 0;
            try
            {
                using (var src = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var dst = _writer.CreateEntry(name).Open())
                    src.CopyTo(dst);
            }
            catch (IOException) { return -1; }
            catch (UnauthorizedAccessException) { return -1; }
            _written.Add(name);
            return 0;
        }

        public void closeZipFile()
        {
            if (_writer != null)
                _writer.Dispose();
            _writer = null;
        }

        /// <summary>Opens a package and puts its data file into dir: 0 ok, -1 not a readable zip, -2 not a settings package.</summary>
        public int initZipExtraction(string zipFile, string dir)
        {
            closeUnzip();
            try
            {
                _reader = ZipFile.OpenRead(zipFile);
                var entries = _reader.Entries;
            }
            catch (Exception)
            {
                closeUnzip();
                return -1;
            }
            ZipArchiveEntry data = _reader.Entries.FirstOrDefault(e => string.Equals(Path.GetFileName(e.FullName), DataFileName, StringComparison.OrdinalIgnoreCase));
            if (data == null)
            {
                closeUnzip();
                return -2;
            }
            try
            {
                Directory.CreateDirectory(dir);
                data.ExtractToFile(Path.Combine(dir, DataFileName), true);
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }

        public void closeUnzip()
        {
            if (_reader != null)
                _reader.Dispose();
            _reader = null;
        }

        /// <summary>Extracts the entry kept for the file at originalPath to target, overwriting it.</summary>
        public bool extractAndOverwriteFileByName(string originalPath, string target)
        {
            if (_reader == null)
                return false;
            ZipArchiveEntry entry = _reader.GetEntry(EntryName(originalPath));
            if (entry == null)
                return false;
            string dir = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            entry.ExtractToFile(target, true);
            return true;
        }
    }
}
