/*
 * Caches summary data for each drawing so it is gathered only once per Database.
 * DwgSummaryCacheItem takes a snapshot when it is constructed: file-system facts about the DWG
 * file, the drawing's summary fields, its total editing time and its custom properties.
 * DwgSummaryCache maps each Database to its item and builds the item on the first GetInfo call for
 * that Database. On that first build, each custom property key not seen before gets a
 * DwgCustomPropertyDescriptor in a second static map shared across all drawings. Clear removes
 * those descriptors from the DBObject type descriptor and then empties both maps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.DatabaseServices.DatabaseConnectivity;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.ComponentModel;

using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.IO;

namespace Autodesk.AutoCAD.DataExtraction
{
    /// <summary>
    /// Container for basic information about a DWG database file.  We were going to
    /// use the BriefFileInfo property, but it seems to be opening the associated
    /// DataLinks and hanging, and the information contained isn't available via
    /// the API.
    /// </summary>
    internal class DwgSummaryCacheItem
    {
        /// <summary>
        /// Every value is copied at construction time, so later edits to the drawing or its file
        /// are not reflected in this item.
        /// </summary>
        public DwgSummaryCacheItem(Database db)
        {
            System.IO.FileInfo fi = new System.IO.FileInfo(DxUtil.GetDatabaseFilename(db));

            // When the file does not exist on disk, the filename, directory, times and size keep
            // their defaults: null strings, DateTime.MinValue and 0.
            if (fi != null && fi.Exists)
            {
                m_strFilename = fi.Name;
                m_strDirectory = fi.DirectoryName;
                m_dtAccess = fi.LastAccessTime;
                m_dtCreate = fi.CreationTime;
                m_dtWrite = fi.LastWriteTime;
                m_nSize = fi.Length;
            }

            m_strTitle = db.SummaryInfo.Title;
            m_strSubject = db.SummaryInfo.Subject;
            m_strAuthor = db.SummaryInfo.Author;
            m_strKeywords = db.SummaryInfo.Keywords;
            m_strComments = db.SummaryInfo.Comments;
            m_strHyperlinkBase = db.SummaryInfo.HyperlinkBase;
            m_strLastSavedBy = db.SummaryInfo.LastSavedBy;
            m_strRevisionNumber = db.SummaryInfo.RevisionNumber;

            // Editing time is stored as fractional minutes. For example, 1 hour 30 minutes becomes
            // 90.0.
            m_nTotalMinutes = db.Tdindwg.TotalMinutes;

            // The dictionary is created lazily, so CustomProperties stays null for a drawing with
            // no custom properties. Keys and values are stored as their ToString() text, and a
            // repeated key overwrites the earlier value.
            System.Collections.IDictionaryEnumerator hashEnum = db.SummaryInfo.CustomProperties;
            while (hashEnum.MoveNext())
            {
                if (m_customProps == null)
                {
                    m_customProps = new Dictionary<string, string>();
                }
                m_customProps[hashEnum.Key.ToString()] = hashEnum.Value.ToString();
            }
        }

        /// <summary>
        /// Returns an empty string both for a missing key and when there are no custom properties,
        /// so callers cannot tell an absent property from one whose value is empty.
        /// </summary>
        public string GetCustomProperty(string key)
        {
            if (m_customProps != null && m_customProps.ContainsKey(key))
            {
                return m_customProps[key];
            }

            return string.Empty;
        }

        #region Public Properties

        public string Filename
        {
            get { return m_strFilename; }
        }
        
        public string Directory
        {
            get { return m_strDirectory; }
        }
        
        public DateTime AccessTime
        {
            get { return m_dtAccess; }
        }
        
        public DateTime CreationTime
        {
            get { return m_dtCreate; }
        }

        public DateTime WriteTime
        {
            get { return m_dtWrite; }
        }

        public long Filesize
        {
            get { return m_nSize; }
        }

        public string DwgTitle
        {
            get { return m_strTitle; }
        }

        public string DwgSubject
        {
            get { return m_strSubject; }
        }

        public string DwgAuthor
        {
            get { return m_strAuthor; }
        }

        public string DwgKeywords
        {
            get { return m_strKeywords; }
        }

        public string DwgComments
        {
            get { return m_strComments; }
        }

        public string DwgHyperlinkBase
        {
            get { return m_strHyperlinkBase; }
        }

        public string DwgLastSavedBy
        {
            get { return m_strLastSavedBy; }
        }

        public string DwgRevisionNumber
        {
            get { return m_strRevisionNumber; }
        }

        public double DwgTotalEditingTime
        {
            get { return m_nTotalMinutes; }
        }

        /// <summary>
        /// May be null, as set up in the constructor. Callers get the item's own dictionary, not a
        /// copy.
        /// </summary>
        public Dictionary<string, string> CustomProperties
        {
            get { return m_customProps; }
        }

        #endregion

        #region Private members

        private string m_strFilename;
        private string m_strDirectory;
        
        private DateTime m_dtAccess;
        private DateTime m_dtCreate;
        private DateTime m_dtWrite;
        
        private long m_nSize;

        private string m_strTitle;
        private string m_strSubject;
        private string m_strAuthor;
        private string m_strKeywords;
        private string m_strComments;
        private string m_strHyperlinkBase;
        private string m_strLastSavedBy;
        private string m_strRevisionNumber;
        private double m_nTotalMinutes;

        private Dictionary<string, string> m_customProps;

        #endregion Private members
    }

    /// <summary>
    /// Container for the summary cache items.  Having to iterate all of the available
    /// maps to find the associated Summary Info data is overhead we'd like to avoid
    /// remembering the density of our queries.
    /// </summary>
    internal class DwgSummaryCache
    {
        /// <summary>
        /// The descriptors must be removed from the DBObject type descriptor before
        /// m_customProperties is cleared. Once that map is emptied, nothing here still refers to
        /// them.
        /// </summary>
        public static void Clear()
        {
            ITypeDescriptor dbobjTypeDesc = TypeManager.Instance[typeof(DBObject)];
            foreach(DwgCustomPropertyDescriptor desc in m_customProperties.Values)
            {
                dbobjTypeDesc.RemoveProperty(desc);
            }
            m_customProperties.Clear();
            m_cache.Clear();
        }

        public static DwgSummaryCacheItem GetInfo(Database db)
        {
            DwgSummaryCacheItem sci;

            // Only a cache miss builds an item and registers descriptors. Repeat calls for the
            // same Database return the stored snapshot until Clear runs.
            if (!m_cache.TryGetValue(db, out sci))
            {
                sci = new DwgSummaryCacheItem(db);
                m_cache.Add(db, sci);
                if (null != sci.CustomProperties)
                {
                    foreach (string key in sci.CustomProperties.Keys)
                    {
                        // There is one descriptor per key name across all drawings. For example,
                        // two drawings that both define "Client" share a single descriptor, and it
                        // is created by whichever drawing is queried first.
                        if(!m_customProperties.ContainsKey(key))
                        {
                            m_customProperties.Add(key, new DwgCustomPropertyDescriptor(key));
                        }
                    }
                }
            }
            return sci;
        }

        /// <summary>
        /// Both maps are static, so every caller shares them, and entries live until Clear is
        /// called.
        /// </summary>
        protected static Dictionary<Database, DwgSummaryCacheItem> m_cache = new Dictionary<Database, DwgSummaryCacheItem>();
        protected static Dictionary<string, DwgCustomPropertyDescriptor> m_customProperties = new Dictionary<string, DwgCustomPropertyDescriptor>();
    }

}
