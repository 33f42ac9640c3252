/*
 * Maps file names and extensions to underlay file types and derives from each type its dialog
 * filter, resource key, command name, dialog name, underlay host and filter index. Each type's
 * extension list is parsed from its localized open-dialog filter, or from the image extensions
 * Internal.AttachUtil reports. The list is then cached in a static field, so later lookups reuse
 * it. GetFileTypeFromFileName and GetFileTypeFromExt identify a type by testing the cached lists
 * in a fixed order. CheckFileExtType instead tests a path against one chosen type.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Autodesk.AutoCAD.Underlay
{
    public class ValidateFileType
    {
        /// <summary>
        /// ekImage through ekAll take the values 0 to 7 in declaration order. These values double
        /// as file-dialog filter indexes in FilterIndexOfType and TypeOfFilterIndex, so reordering
        /// or inserting members shifts those indexes.
        /// </summary>
        public enum FileType
        {
            ekUnknow = -1,  // Unknown
            ekImage = 0,   //Image type
            ekDwf,      // Dwf or Dwfx
            ekDgn,      // Dgn
            ekAllDgn,   // DGN import
            ekPdf,      // Pdf
            ekAdPointCloud,      // PointCloud with .rcp, itp or .rcs files.
            ekDwg,      // Dwg
            ekAll       // All 
        }

        /// <summary>
        /// Per-type extension caches, each null until the first lookup for that type fills it
        /// through GetExtensionList. A null result stays null, so the load is tried again on the
        /// next call.
        /// </summary>
        private static string[] m_ImageExt, m_DwfExt, m_DgnExt, m_PdfExt, m_AdPointCloudExt, m_DwgExt;

        /// <summary>
        /// Image caches filled lazily by GetImageFileExtensions, GetImageFileExtList and
        /// GetImageFilterString and reused by later calls.
        /// </summary>
        private static string _imageExtensions = null;
        private static string[] _imageExtList = null;
        private static string _imageFilterString = null;

        /// <summary>
        /// Expects the extension without its dot and matches case-insensitively. Lists are tried in
        /// the order DWF, DWG, PDF, point cloud, image, DGN, and the first hit wins. A list holding
        /// the "*.*" catch-all therefore claims every extension and hides the types after it.
        /// </summary>
        public static FileType GetFileTypeFromExt(string fileExt)
        {
            if (string.IsNullOrEmpty(fileExt))
                return FileType.ekUnknow;

            if (m_DwfExt == null)
                m_DwfExt = GetExtensionList(FileType.ekDwf);
            if (ContainExt(fileExt, m_DwfExt))
                return FileType.ekDwf;

            if (m_DwgExt == null)
                m_DwgExt = GetExtensionList(FileType.ekDwg);
            if (ContainExt(fileExt, m_DwgExt))
                return FileType.ekDwg;

            if (m_PdfExt == null)
                m_PdfExt = GetExtensionList(FileType.ekPdf);
            if (ContainExt(fileExt, m_PdfExt))
                return FileType.ekPdf;

            if (m_AdPointCloudExt == null)
                m_AdPointCloudExt = GetExtensionList(FileType.ekAdPointCloud);
            if (ContainExt(fileExt, m_AdPointCloudExt))
                return FileType.ekAdPointCloud;

            if (m_ImageExt == null)
                m_ImageExt = GetExtensionList(FileType.ekImage);
            if (ContainExt(fileExt, m_ImageExt))
                return FileType.ekImage;

            if (m_DgnExt == null)
                m_DgnExt = GetExtensionList(FileType.ekDgn);
            if (ContainExt(fileExt, m_DgnExt))
                return FileType.ekDgn;

            return FileType.ekUnknow;
        }

        public static bool CheckFileExtType(string filePath, FileType fileType)
        {
            string ext = Path.GetExtension(filePath);
            // Path.GetExtension includes the dot, so a bare "." is rejected and the dot is dropped
            // before matching. For example, "site.DWFx" is matched as "DWFx".
            if (string.IsNullOrEmpty(ext) || ext.Length < 2)
                return false;

            ext = ext.Substring(1);
        
            switch (fileType)
            {
                case FileType.ekDwf:
                    if (m_DwfExt == null)
                        m_DwfExt = GetExtensionList(FileType.ekDwf);

                    if (ContainExt(ext, m_DwfExt))
                        return true;

                    break;

                case FileType.ekDwg:
                    if (m_DwgExt == null)
                        m_DwgExt = GetExtensionList(FileType.ekDwg);

                    if (ContainExt(ext, m_DwgExt))
                        return true;

                    break;

                case FileType.ekPdf:
                    if (m_PdfExt == null)
                        m_PdfExt = GetExtensionList(FileType.ekPdf);

                    if (ContainExt(ext, m_PdfExt))
                        return true;

                    break;

                case FileType.ekAdPointCloud:
                    if (m_AdPointCloudExt == null)
                        m_AdPointCloudExt = GetExtensionList(FileType.ekAdPointCloud);

                    if (ContainExt(ext, m_AdPointCloudExt))
                        return true;

                    break;

                // Image, DGN-import and all-files types accept any non-empty extension without
                // consulting a list. ekUnknow falls through to false.
                case FileType.ekImage:
                    return true;

                case FileType.ekDgn:
                    if (m_DgnExt == null)
                        m_DgnExt = GetExtensionList(FileType.ekDgn);

                    if (ContainExt(ext, m_DgnExt))
                        return true;

                    break;

                case FileType.ekAllDgn:
                    return true;

                case FileType.ekAll:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Compares case-insensitively against each entry. An entry equal to "*.*" matches any
        /// non-empty extension, which is how catch-all patterns from GetExtensionList take effect.
        /// </summary>
        public static bool ContainExt(string fileExt, string[] extList)
        {
            if (string.IsNullOrEmpty(fileExt))
                return (false);

            foreach (string str in extList)
            {
                if (string.Compare(fileExt, str, true) == 0)
                    return true;

                if (string.Compare(str, "*.*", true) == 0)
                    return true;
            }

            return false;
        }

        public static FileType GetFileTypeFromFileName(string fileName) 
        {
            string fileExt = Path.GetExtension(fileName);

            if (string.IsNullOrEmpty(fileExt) || fileExt.Length < 2)
                return FileType.ekUnknow;

            fileExt = fileExt.Substring(1);

            FileType fileType = GetFileTypeFromExt(fileExt);
            // For "plan.PDF", "PDF" matches the PDF list and yields ekPdf. Only an unrecognised
            // extension leads to the Internal.AttachUtil.CheckImageFile test on the full name,
            // which can still turn the result into ekImage.
            if (fileType == FileType.ekUnknow && Internal.AttachUtil.CheckImageFile(fileName))
                fileType = FileType.ekImage;

            return fileType;
        }

        /// <summary>
        /// Images use the filter built from the reported image extensions. Other types read a
        /// localized filter keyed by display name; for example, ekPdf reads
        /// "IDS_PDF_FILEOPEN_EXT_FLTR", while ekAllDgn reads "IDS_ALLDGN_FILEOPEN_EXT_FLTR". Any
        /// exception is swallowed and, like ekUnknow, gives null.
        /// </summary>
        public static string GetFileExtFilterFromType(FileType fileType)
        {
            try
            {
                string key = null;

                switch (fileType)
                {
                    case FileType.ekImage:
                        return GetImageFilterString();

                    case FileType.ekDwf:
                    case FileType.ekDgn:
                    case FileType.ekPdf:
                    case FileType.ekAdPointCloud:
                    case FileType.ekDwg:
                    case FileType.ekAll:
                        key = GetDisplayNameFromType(fileType);
                        break;

                    case FileType.ekAllDgn:
                        key = "ALLDGN";
                        break;

                    default:
                        return null;
                }
                return LocalResources.GetString(string.Format("IDS_{0}_FILEOPEN_EXT_FLTR", key));
            }
            catch
            { }

            return null;
        }

        public static string GetImageFileExtensions()
        {
            try
            {
                if (_imageExtensions == null)
                {
                    string extStr = Internal.AttachUtil.GetImageFileExtensions();
                    if (!string.IsNullOrEmpty(extStr))
                    {
                        // Trim strips ';', '*' and '.' only from the two ends of the string,
                        // keeping any separators inside it.
                        char[] charsToTrim = { ';', '*', '.' };
                        _imageExtensions = extStr.Trim(charsToTrim);
                    }
                }
                // An empty result throws on purpose. The catch below also handles failures of the
                // reported lookup, and substitutes and caches the localized IDS_IMAGE_EXTENSIONS
                // default.
                if (string.IsNullOrEmpty(_imageExtensions))
                    throw new Autodesk.AutoCAD.Runtime.Exception(Autodesk.AutoCAD.Runtime.ErrorStatus.InvalidInput);

                return _imageExtensions;
            }
            catch (System.Exception)
            {
                // Get the default image extensions
                _imageExtensions = LocalResources.GetString("IDS_IMAGE_EXTENSIONS");
                return _imageExtensions;
            }
        }

        public static string[] GetImageFileExtList()
        {
            if (_imageExtList == null)
            {
                string imgExtStr = GetImageFileExtensions();
                // Returns null without caching, so a later call retries.
                if (string.IsNullOrEmpty(imgExtStr))
                    return null;

                char[] delimiterChars = { ';' };

                // RemoveEmptyEntries drops blanks from doubled or trailing separators, so
                // "bmp;;jpg" gives two entries.
                _imageExtList = imgExtStr.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);
            }

            return _imageExtList;
        }

        public static string GetImageFilterString()
        {
            if (_imageFilterString == null)
            {
                string exStr = GetImageFileExtensions();

                if (string.IsNullOrEmpty(exStr))
                    return null;

                // Each separator gains "*." for the following extension, and the first extension
                // gets it from the concatenation below. So "bmp;jpg" becomes the IDS_ALLIMAGES
                // text followed by "|*.bmp;*.jpg".
                exStr = exStr.Replace(";", ";*.");
                _imageFilterString = LocalResources.GetString("IDS_ALLIMAGES") + "|*." + exStr;
            }

            return _imageFilterString;
        }

        /// <summary>
        /// These names serve as resource-key parts and as command and dialog name prefixes.
        /// ekAllDgn shares "DGN", and ekUnknow gives null.
        /// </summary>
        public static string GetDisplayNameFromType(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ekImage:
                    return "IMAGE";

                case FileType.ekDwf:
                    return "DWF";

                case FileType.ekDgn:
                case FileType.ekAllDgn:
                    return "DGN";

                case FileType.ekPdf:
                    return "PDF";

                case FileType.ekAdPointCloud:
                    return "POINTCLOUD";

                case FileType.ekDwg:
                    return "DWG";

                case FileType.ekAll:
                    return "ALL";
            }

            return null;
        }

        /// <summary>
        /// ekPdf gives "PDFATTACH", ekAllDgn gives "DGNATTACH" and ekDwg gives "XATTACH".
        /// ekAdPointCloud is not listed and returns null.
        /// </summary>
        public static string GetCmdNameFromType(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ekDwf:
                case FileType.ekPdf:
                case FileType.ekImage:
                    return GetDisplayNameFromType(fileType) + "ATTACH";

                case FileType.ekDgn:
                case FileType.ekAllDgn:
                    return GetDisplayNameFromType(FileType.ekDgn) + "ATTACH";

                case FileType.ekDwg:
                    return "XATTACH";
                
                case FileType.ekUnknow:
                case FileType.ekAll:
                    return "ATTACH";
            }

            return null;
        }

        public static string GetDialogName(FileType fileType)
        {
            // ekPdf gives "PDFopenDialog". When the display name is null, C# concatenates it as
            // empty, giving "openDialog".
            return GetDisplayNameFromType(fileType) + "openDialog";
        }
        public static string GetSingleFileDialogName()
        {
            return "BrowseropenDialog";
        }

        /// <summary>
        /// Only DWF, PDF and DGN map to a host; ekAllDgn and every other type give null.
        /// </summary>
        public static Autodesk.AutoCAD.DatabaseServices.UnderlayHost GetHost(FileType fileType)
        {
            switch (fileType)
            {
                case FileType.ekDwf:
                    return Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DwfHost;

                case FileType.ekPdf:
                    return Autodesk.AutoCAD.DatabaseServices.UnderlayHost.PdfHost;

                case FileType.ekDgn:
                    return Autodesk.AutoCAD.DatabaseServices.UnderlayHost.DgnDocHost;
            }

            return null;
        }

        private static string[] GetExtensionList(FileType fileType)
        {
            if (fileType == FileType.ekImage)
                return GetImageFileExtList();

            string filterStr = GetFileExtFilterFromType(fileType);
            if (string.IsNullOrEmpty(filterStr))
                return null;

            string subStr = filterStr;
            List<string> extList = new List<string>();

            // Each pass skips past the next ")|", which the parsing relies on to end a
            // description. It then takes the pattern up to the following '|' and keeps the rest
            // for the next pass. Tracing "A (*.a)|*.a|All (*.*)|*.*", pass one yields "*.a" and
            // pass two yields "*.*".
            while (!string.IsNullOrEmpty(subStr))
            {
                int pos = subStr.IndexOf(")|") + 2;

                subStr = subStr.Substring(pos);
                pos = subStr.IndexOf('|');

                string str = subStr;

                if (pos > 0)
                {
                    str = subStr.Remove(pos);
                    subStr = subStr.Substring(pos + 1);
                }
                else
                {
                    subStr = string.Empty;
                }

                // Replacing "*." with ';' and splitting strips the wildcard prefixes, so
                // "*.dwf;*.dwfx" gives "dwf" and "dwfx". The catch-all "*.*" reduces to "*" and is
                // mapped back to "*.*" so ContainExt recognises it.
                str = str.Replace("*.", ";");
                char[] delimiterChars = { ';' };

                string[] strs = str.Split(delimiterChars, System.StringSplitOptions.RemoveEmptyEntries);

                foreach (string s in strs)
                {
                    extList.Add((s == "*" ? "*.*" : s));
                }
            }

            return extList.ToArray();
        }
        /// <summary>
        /// Values out of range, including ekUnknow, fall back to the ekAll index 7; ekPdf gives 4.
        /// </summary>
        public static int FilterIndexOfType(FileType fileType)
        {
            if (fileType <= FileType.ekUnknow || fileType > FileType.ekAll)
                return Convert.ToInt32(FileType.ekAll);

            return Convert.ToInt32(fileType);
        }

        /// <summary>
        /// Reverses FilterIndexOfType for indexes 0 through 7, so 4 gives ekPdf; anything else
        /// gives ekUnknow.
        /// </summary>
        public static FileType TypeOfFilterIndex(int index)
        {
            if (index < 0 || index > FilterIndexOfType(FileType.ekAll))
                return FileType.ekUnknow;

            return (FileType)index;
        }
    }
}
