using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.Underlay
{
    internal class UnderlayFileInfo : IDisposable
    {
        #region Variables
        private UnderlayHost   _underlayHost;
        private UnderlaySheets _sheets;
        #endregion

        #region Properties
        /// <summary>
        /// the incoming file path the user selected
        /// </summary>
        public string IncomingPath { get; set; }

        /// <summary>
        /// the full path to the file
        /// </summary>
        public string FullPath { get; private set; }

        /// <summary>
        /// the key
        /// </summary>
        public string Key { get; private set; }

        /// <summary>
        /// filename only, no directory path
        /// </summary>
        public string NoPath
        {
            get
            {
                return Path.GetFileName(FullPath);
            }
        }

        /// <summary>
        /// the relative path to the drawing path if drawing path is set
        /// </summary>
        public string RelPath
        {
            get
            {
                // Database.Filename is used as the drawing path. A null value leaves no base to
                // work from, so null is returned.
                string currentDwg = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Filename;

                if (currentDwg != null)
                {
                    // Both paths are split only on Path.DirectorySeparatorChar, so a path written
                    // with the alternate separator is treated as a single segment.
                    string[] dwgDirs = currentDwg.Split(Path.DirectorySeparatorChar);
                    string[] fileDirs = FullPath.Split(Path.DirectorySeparatorChar);

                    // if the root directories don't match, there is no way to get a relative path so return null
                    if (dwgDirs[0] != fileDirs[0])
                    {
                        return null;
                    }

                    // find the first difference in path strings
                    int i = 1;
                    // Index 0 holds the root (for example a drive such as "C:"), which the check
                    // above has already matched, so the scan for the first differing directory
                    // starts at 1.
                    while (i < dwgDirs.Length
                        && i < fileDirs.Length
                        && dwgDirs[i] == fileDirs[i])
                    {
                        i++;
                    }

                    // prepend upper directory paths for all the non-common directories in the dwg path
                    string relativePath = "";
                    int j = i;
                    // The last entry of the drawing path is its file name, so only the directories
                    // from i up to that point each add one "..". For example, with C:\a\b\x.dwg
                    // and C:\a\c\f.pdf, i is 2 and one "..\" is added.
                    for (; j < dwgDirs.Length - 1; j++)
                    {
                        relativePath += ".." + Path.DirectorySeparatorChar;
                    }
                    // When the file sits at or below the drawing's folder, no ".." is added, so
                    // the path is given an explicit ".\" prefix instead.
                    if (relativePath == "")
                    {
                        relativePath = "." + Path.DirectorySeparatorChar;
                    }

                    // append the non-common directories of the file path
                    j = i;
                    // The file's remaining directories are joined with separators, and then its
                    // file name is added last. Continuing the example, this gives "..\c\f.pdf".
                    for (; j < fileDirs.Length - 1; j++)
                    {
                        relativePath += fileDirs[j] + Path.DirectorySeparatorChar;
                    }
                    relativePath += fileDirs[j];

                    return relativePath;
                }
                return null;
            }
        }

        /// <summary>
        /// underlay host
        /// </summary>
        private UnderlayHost UnderlayHost
        {
            get
            {
                // The host is looked up from FileType once and then reused. If the lookup gives
                // null, it is tried again on the next access.
                if (_underlayHost == null)
                {
                    _underlayHost = ValidateFileType.GetHost(FileType);
                }
                return _underlayHost;
            }
        }

        /// <summary>
        /// underlay sheets
        /// </summary>
        public UnderlaySheets Sheets
        {
            get
            {
                try
                {
                    if (_sheets == null)
                    {
                        // For DWF and PDF, the opened file stays alive inside the cached
                        // UnderlaySheets, which disposes it later. The sheets are built over the
                        // live item collection rather than a copy.
                        if (FileType == ValidateFileType.FileType.ekDwf
                            || FileType == ValidateFileType.FileType.ekPdf)
                        {
                            UnderlayFile file = GetUnderlayFile();
                            if (null != file)
                            {
                                _sheets = new UnderlaySheets(file, file.Items);
                                // A file with no sheets is not cached, so the next access tries to
                                // open the file again.
                                if (_sheets.Count == 0)
                                {
                                    _sheets = null;
                                }
                            }
                        }
                        else
                        {
                            // For the other types, the file is disposed as soon as its items are
                            // copied out. The result is returned without being cached, so each
                            // call opens the file and builds a new UnderlaySheets.
                            using (UnderlayFile file = GetUnderlayFile())
                            {
                                if (null != file)
                                {
                                    UnderlayItem[] items = new UnderlayItem[file.Items.Count];
                                    file.Items.CopyTo(items, 0);
                                    if (items.Length == 0)
                                    {
                                        // An empty item list is turned into an exception, and the
                                        // catch below converts it into a null result.
                                        throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput);
                                    }

                                    return new UnderlaySheets(items);
                                }
                            }
                        }
                    }
                    return _sheets;
                }
                catch (System.Exception)
                {
                    _sheets = null;
                    return _sheets;
                }
            }
            private set
            {
                _sheets = value;
            }
        }

        /// <summary>
        /// dispose
        /// </summary>
        public void Dispose()
        {
            if (_sheets != null)
            {
                _sheets.Dispose();
            }
        }

        /// <summary>
        /// underlay file type
        /// </summary>
        public ValidateFileType.FileType FileType { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="key">file key</param>
        /// <param name="fileType">file type</param>
        public UnderlayFileInfo(string path, string key, ValidateFileType.FileType fileType)
        {
            FullPath = path;
            Key = key;
            FileType = fileType;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="key">file key</param>
        /// <param name="fileType">file type</param>
        /// <param name="sheets">an underlay sheet collection</param>
        public UnderlayFileInfo(string path, string key, ValidateFileType.FileType fileType, UnderlaySheets sheets)
        {
            FullPath = path;
            Key = key;
            FileType = fileType;
            // These sheets are stored directly in the cache, and this object disposes them in
            // Dispose.
            Sheets = sheets;
        }
        #endregion

        #region Methods
        /// <summary>
        /// get a new UnderlayFile
        /// </summary>
        /// <returns>an UnderlayFile object</returns>
        public UnderlayFile GetUnderlayFile()
        {
            try
            {
                UnderlayFile underlayFile = null;
                if (UnderlayHost != null)
                {
                    underlayFile = UnderlayHost.GetFile(FullPath, null);

                }
                return underlayFile;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// to string
        /// </summary>
        /// <returns>a string representation of UnderlayFileInfo</returns>
        public override string ToString()
        {
            return "(" + FullPath + ", " + Key + ")";
        }

        /// <summary>
        /// test if underlay file infos are equal
        /// </summary>
        /// <param name="obj">the object to test</param>
        /// <returns>true if equal else false</returns>
        ///
        public override bool Equals(object obj)
        {
            // This direct cast throws when obj is not an UnderlayFileInfo, and Key is read from
            // both objects.
            UnderlayFileInfo ufi = (UnderlayFileInfo)obj;
            // Only the part of each Key before the sheet-key separator is compared, trimmed. A key
            // without the separator is used whole.
            int sepIndex = Key.IndexOf(LocalResources.GetString("IDS_SHEETKEYSEPARATOR"));
            string key = Key.Substring(0, sepIndex < 0 ? Key.Length : sepIndex).Trim();
            sepIndex = ufi.Key.IndexOf(LocalResources.GetString("IDS_SHEETKEYSEPARATOR"));
            string otherKey = ufi.Key.Substring(0, sepIndex < 0 ? ufi.Key.Length : sepIndex).Trim();
            return key == otherKey
               && ufi.FullPath != FullPath;
        }

        /// <summary>
        /// get the hashcode
        /// </summary>
        /// <returns>the hashcode</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }

    /// <summary>
    /// Wraps either a plain array of items or a live collection tied to an open UnderlayFile.
    /// _dataType records which of the two is in use.
    /// </summary>
    internal class UnderlaySheets : IDisposable
    {
        #region Variables
        private UnderlayItemCollection _itemCollection;
        private UnderlayItem[] _itemArray;
        private List<UnderlayItem> _disposableItems;
        #endregion

        #region Enum
        private enum DataTypes
        {
            Array,
            Collection
        }
        #endregion

        #region Variables2
        private DataTypes _dataType;
        private UnderlayFile _file;
        #endregion

        #region Dispose
        /// <summary>
        /// disposes unmanaged memory
        /// </summary>
        public void Dispose()
        {
            if (_itemArray != null)
            {
                // dispose underlay collection items
                foreach (UnderlayItem ui in _itemArray)
                {
                    if (null != ui)
                    {
                        ui.Dispose();
                    }
                }
                _itemArray = null;
            }
            if (_itemCollection != null)
            {
                _itemCollection = null;

                if (_disposableItems != null)
                {
                    foreach (UnderlayItem ui in _disposableItems)
                    {
                        ui.Dispose();
                    }
                    _disposableItems = null;
                }
            }
            if(null != _file)
            {
                _file.Dispose();
                _file = null;
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// create an underlay sheet collection on instantiation
        /// </summary>
        /// <param name="items">an array of underlay items</param>
        public UnderlaySheets(UnderlayItem[] items)
        {
            _itemArray = items;
            _dataType = DataTypes.Array;
        }

        /// <summary>
        /// create an underlay sheet collection on instantiation
        /// </summary>
        /// <param name="file">the underlay file</param>
        /// <param name="items">underlay item collection</param>
        public UnderlaySheets(UnderlayFile file, UnderlayItemCollection items)
        {
            _itemCollection = items;
            _dataType = DataTypes.Collection;
            _file = file;
        }
        #endregion

        #region Properties
        /// <summary>
        /// item count
        /// </summary>
        public int Count
        {
            get
            {
                int count = 0;
                if (_dataType == DataTypes.Array && _itemArray != null)
                {
                    count = _itemArray.Length;
                }
                else if (_itemCollection != null)
                {
                    count = _itemCollection.Count;
                }
                return count;
            }
        }

        /// <summary>
        /// item length
        /// </summary>
        public int Length
        {
        	get { return Count; }
        }


        /// <summary>
        /// indexed item
        /// </summary>
        /// <param name="i">the index</param>
        /// <returns>an underlay item</returns>
        public UnderlayItem this[int i]
        {
            get
            {
                // Out-of-range indexes return null instead of throwing.
                if (i < 0 || i >= Count)
                {
                    return null;
                }
                UnderlayItem item = null;
                if (_dataType == DataTypes.Array && _itemArray != null)
                {
                    item = _itemArray[i];
                }
                else if (_itemCollection != null)
                {
                    // Each read from the live collection is recorded so that Dispose can release
                    // it. This means repeated reads of the same index are each tracked.
                    if (_disposableItems == null)
                    {
                        _disposableItems = new List<UnderlayItem>();
                    }
                    item = _itemCollection[i];
                    _disposableItems.Add(item);
                }
                return item;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// copy to an array
        /// </summary>
        /// <param name="array">an array of underlay items</param>
        /// <param name="index">the index at which to start copying</param>
        public void CopyTo(UnderlayItem[] array, int index)
        {
            // Nothing is copied when index is outside 0..Count-1, including whenever the sheets
            // are empty.
            if (index < 0 || index >= Count)
            {
                return;
            }
            if (_dataType == DataTypes.Array && _itemArray != null)
            {
                _itemArray.CopyTo(array, index);
            }
            else if (_itemCollection != null)
            {
                _itemCollection.CopyTo(array, index);
            }
        }

        /// <summary>
        /// get an enumerator
        /// </summary>
        /// <returns>an enumerator</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            System.Collections.IEnumerator enumerator = null;
            if (_dataType == DataTypes.Array && _itemArray != null)
            {
                enumerator = _itemArray.GetEnumerator();
            }
            else if (_itemCollection != null)
            {
                enumerator = _itemCollection.GetEnumerator();
            }
            return enumerator;
        }
        #endregion
    }
}
