/*
 * Keeps Data Extraction settings with an AutoCAD table by storing them as Xrecords in the table's
 * extension dictionary, under a header entry, a template entry and an optional tracking entry.
 * Create reads those entries into a wrapper, reading the header first because the stored Version
 * decides how the tracking entry is decoded. SaveDxData writes them back in one transaction and
 * creates the dictionary and any missing entries. The set of tracked block records
 * (m_blockRecords) is rebuilt from the template's tracking DataTable whenever the template is
 * assigned or the tracking data is saved. ClearData removes all three entries, and IsDxTable
 * checks whether a table carries readable Dx data for the current drawing.
 */
namespace Autodesk.AutoCAD.DataExtraction
{
    #region Namespaces Imported

    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Internal;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.Runtime;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Drawing.Design;

    #endregion
    /// <summary>
    /// Wraps one table's ObjectId together with the header fields, template and tracked block
    /// records read from or written to its extension dictionary; instances come from the static
    /// Create methods because the constructor is protected.
    /// </summary>
    public class DxTableWrapper
    {
        /// <summary>
        /// Bit flags that choose which parts Copy and ReadDxData take from another wrapper;
        /// dxReadAll (0x07) is the three single bits combined.
        /// </summary>
        private enum DxTableReadOptions
        {
            dxReadHeader = 0x01,
            dxReadTemplate = 0x02,
            dxReadTrackingTable = 0x04,
            dxReadAll = dxReadHeader | dxReadTemplate | dxReadTrackingTable
        }
        /// <summary>
        /// Bit flags that choose which Xrecords SaveDxData writes; dxCalcChecksum (0x08) only
        /// affects WriteDxHeader, and dxSaveAll (0x0F) sets every bit.
        /// </summary>
        private enum DxTableSaveOptions
        {
            dxSaveHeader = 0x01,
            dxSaveTemplate = 0x02,
            dxSaveTrackingTable = 0x04,
            dxCalcChecksum = 0x08,
            dxSaveAll = dxSaveHeader | dxSaveTemplate | dxSaveTrackingTable | dxCalcChecksum
        }
        //
        // Dx extension dictionary names
        //
        private static readonly string m_sDictHeaderName        = "ADSK_DXHEADER";
        /// <summary>
        /// Together with the header key above, this entry must exist for Create and IsDxTable to
        /// accept the table; the tracking key below is optional.
        /// </summary>
        private static readonly string m_sDictTemplateName      = "ADSK_DXTEMPLATE";
        private static readonly string m_sDictTrackingTableName = "ADSK_DXTRACKING";
        /// <summary>
        /// Header format written by WriteDxHeader; ReadDxHeader and ReadDxTrackingTable branch on
        /// stored versions below 4, 6 and 7 to read older layouts.
        /// </summary>
        private static readonly int    m_nCurrentVersion = 7;

        //
        // Private member variables
        //
        private int m_nVersion;
        /// <summary>
        /// Id of the wrapped table; every read, save and clear opens the table through this id.
        /// </summary>
        private ObjectId m_tableId;
        private string m_strTitle;
        private uint m_nCheckSum;
        private bool m_bNotificationEnabled;
        private bool m_bDirty;

        /// <summary>
        /// Starts as a new Template so a wrapper built for a table without an extension dictionary
        /// still has settings to save.
        /// </summary>
        private Template m_template = new Template();

        /// <summary>
        /// Stays true when a header older than version 4 is read, because such headers do not store
        /// this flag.
        /// </summary>
        private bool m_bNotificationActive = true;

        /// <summary>
        /// Like m_bNotificationActive, keeps its default of true for headers older than version 4.
        /// </summary>
        private bool m_bAutoUpdate = true;

        /// <summary>
        /// Empty until read from a version 6 or later header, or until WriteDxHeader fills it from
        /// the table's database; IsDxTable only compares it when its length is not zero.
        /// </summary>
        private string m_strDwgFingerprintGuid = "";

        /// <summary>
        /// Block table records tracked by this table, held as XrefObjectId so entries inside
        /// external references can be found again; it is cleared and refilled by each of the read
        /// and rebuild methods.
        /// </summary>
        private SetCollection m_blockRecords = new SetCollection();
        //
        // Constructors/Destructors
        //
        protected DxTableWrapper(ObjectId tableId)
        {
            // A new wrapper claims the current version, so SaveDxData does not force a full save
            // for it unless a read header sets Version lower.
            m_nVersion = m_nCurrentVersion;
            m_tableId = tableId;
        }
        //
        // Static methods for instantiating the class
        //
        public static DxTableWrapper Create(ObjectId id)
        {
            // An invalid id gives null without touching the database; otherwise the table is
            // opened read-only in the working database and passed to Create(Table).
            if (!DxUtil.IsValidObjectId(id))
            {
                return null;
            }
            Database db = HostApplicationServices.WorkingDatabase;

            using (ReadOnlyTransaction tr = new ReadOnlyTransaction(db))
            {
                using (Table table = (Table)tr.GetObject(id))
                {
                    return Create(table);
                }
            }
        }

        /// <summary>
        /// Returns a wrapper with default values when the table has no extension dictionary, but
        /// null when the dictionary exists and lacks the header or template entry, when either
        /// entry fails to parse, or when an exception is thrown.
        /// </summary>
        public static DxTableWrapper Create(Table table)
        {
            DxTableWrapper dxTable = new DxTableWrapper(table.ObjectId);

            // A table without Dx data still gets a usable wrapper, so callers can fill it in and
            // save it to make the table a Dx table.
            if (table.ExtensionDictionary.IsNull)
            {
                return dxTable;
            }
            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                using (ReadOnlyTransaction tr = new ReadOnlyTransaction(db))
                {
                    DBDictionary extDict = tr.GetObject(table.ExtensionDictionary) as DBDictionary;

                    DebugUtil.Assert((extDict != null));
                    if (extDict == null)
                    {
                        return null;
                    }
                    // Both required entries must be present; a dictionary holding only one of them
                    // counts as not being a Dx table.
                    if (!extDict.Contains(m_sDictHeaderName) ||
                        !extDict.Contains(m_sDictTemplateName))
                    {
                        return null;
                    }
                    ObjectId objId = extDict.GetAt(m_sDictHeaderName);

                    Xrecord rec = tr.GetObject(objId) as Xrecord;

                    // The header is read first because ReadDxTrackingTable depends on the Version
                    // it sets.
                    if (!dxTable.ReadDxHeader(rec))
                    {
                        return null;
                    }
                    objId = extDict.GetAt(m_sDictTemplateName);
                    rec = tr.GetObject(objId) as Xrecord;
                    if (!dxTable.ReadDxTemplate(rec))
                    {
                        return null;
                    }

                    // The tracking entry is optional, since SaveDxData removes or skips it when
                    // there is nothing to track.
                    if (extDict.Contains(m_sDictTrackingTableName))
                    {
                        objId = extDict.GetAt(m_sDictTrackingTableName);
                        rec = tr.GetObject(objId) as Xrecord;
                        if (!dxTable.ReadDxTrackingTable(rec))
                        {
                            return null;
                        }
                    }
                    return dxTable;
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception)
            {
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false,
                    "AcDx Exception:\n" + ex.Message + "\n", ex.StackTrace);
            }
            // Reached after either catch block, so any exception during reading makes Create
            // return null rather than propagate.
            return null;
        }

        private void Copy(
            DxTableWrapper dxTable
        )
        {
            // Copies everything; ReadDxData passes its own options instead.
            Copy(dxTable, DxTableReadOptions.dxReadAll);
        }

        private void Copy(
            DxTableWrapper dxTable,
            DxTableReadOptions opts
        )
        {
            // The table id is always copied, whatever options are given.
            Table = dxTable.Table;

            if ((opts & DxTableReadOptions.dxReadHeader) == DxTableReadOptions.dxReadHeader)
            {
                Version = dxTable.Version;
                Title = dxTable.Title;
                CheckSum = dxTable.CheckSum;
                IsNotificationActive = dxTable.IsNotificationActive;
                IsNotificationEnabled = dxTable.IsNotificationEnabled;
                IsDirty = dxTable.IsDirty;
                AutoUpdate = dxTable.AutoUpdate;
                DwgFingerprintGuid = dxTable.DwgFingerprintGuid;
            }

            if ((opts & DxTableReadOptions.dxReadTemplate) == DxTableReadOptions.dxReadTemplate)
            {
                // Goes through the Template setter, which rebuilds m_blockRecords from the new
                // template's tracking DataTable; with dxReadTrackingTable set, the clone below
                // then replaces that rebuilt list with the source's records.
                Template = dxTable.Template;
            }
            if ((opts & DxTableReadOptions.dxReadTrackingTable) ==
                DxTableReadOptions.dxReadTrackingTable)
            {
                // Cloned so the two wrappers do not share one collection, since the read methods
                // clear and refill it.
                m_blockRecords = dxTable.m_blockRecords.Clone();
            }
        }
        //
        //
        // Public properties
        //
        public Template Template
        {
            get
            {
                return m_template;
            }

            set
            {
                m_template = value;
                // Assigning a template always rebuilds the tracked block records from its tracking
                // DataTable; ReadDxTemplate sets the field directly and so keeps the records read
                // from the Xrecord.
                ReadObjectIdsFromTrackingTable();
            }
        }
        private int Version
        {
            get
            {
                return m_nVersion;
            }
            set
            {
                m_nVersion = value;
            }
        }
        public ObjectId Table
        {
            get
            {
                return m_tableId;
            }
            set
            {
                m_tableId = value;
            }
        }
        private string Title
        {
            get
            {
                return m_strTitle;
            }
            set
            {
                m_strTitle = value;
            }
        }
        private uint CheckSum
        {
            get
            {
                return m_nCheckSum;
            }
            set
            {
                m_nCheckSum = value;
            }
        }

        /// <summary>
        /// Resolves each stored reference, which may lead into an external reference's database,
        /// and keeps only the ids that come out valid.
        /// </summary>
        private ObjectIdCollection GetBlockRecordIds()
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (XrefObjectId xrefId in m_blockRecords)
            {
                ObjectId id = xrefId.ResolveObjectId();
                if (DxUtil.IsValidObjectId(id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }

        /// <summary>
        /// Unlike GetBlockRecordIds, takes each entry's stored ObjectId without resolving it, so
        /// ids inside external references are not followed.
        /// </summary>
        private ObjectIdCollection GetLocalBlockRecordIds()
        {
            ObjectIdCollection ids = new ObjectIdCollection();
            foreach (XrefObjectId xrefId in m_blockRecords)
            {
                ObjectId id = xrefId.ObjectId;
                if (DxUtil.IsValidObjectId(id))
                {
                    ids.Add(id);
                }
            }
            return ids;
        }
        /// <summary>
        /// Reports true as soon as one tracked external reference cannot be opened as a block table
        /// record, or is an xref block that is unresolved or unloaded; it returns false when every
        /// entry passes or there are none.
        /// </summary>
        private bool HasUnresolvedXrefs()
        {
            Database db = HostApplicationServices.WorkingDatabase;
            using (ReadOnlyTransaction txn = new ReadOnlyTransaction(db))
            {
                foreach (XrefObjectId xrefId in m_blockRecords)
                {
                    // Only entries marked as xrefs are checked; block records of the drawing
                    // itself are skipped.
                    if (!xrefId.IsXref)
                    {
                        continue;
                    }
                    ObjectId id = xrefId.ObjectId;
                    if (DxUtil.IsValidObjectId(id))
                    {
                        BlockTableRecord btr = txn.GetObject(id) as
                            BlockTableRecord;
                        // An id that is valid but does not open as a BlockTableRecord is counted
                        // as unresolved.
                        if (btr == null)
                        {
                            return true;
                        }
                        if (btr.IsFromExternalReference)
                        {
                            // Both states make the referenced drawing's contents unavailable, so
                            // either one is enough.
                            if (!btr.IsResolved || btr.IsUnloaded)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }
        private bool IsNotificationEnabled
        {
            get
            {
                return m_bNotificationEnabled;
            }
            set
            {
                m_bNotificationEnabled = value;
            }
        }
        private bool IsDirty
        {
            get
            {
                return m_bDirty;
            }

            set
            {
                m_bDirty = value;
            }
        }
        private bool IsNotificationActive
        {
            get
            {
                return m_bNotificationActive;
            }

            set
            {
                m_bNotificationActive = value;
            }
        }
        private bool AutoUpdate
        {
            get
            {
                return m_bAutoUpdate;
            }

            set
            {
                m_bAutoUpdate = value;
            }
        }
        private string DwgFingerprintGuid
        {
            get
            {
                return m_strDwgFingerprintGuid;
            }

            set
            {
                m_strDwgFingerprintGuid = value;
            }
        }

        //
        // Dx header read/write methods
        //
        private void WriteDxHeader(
           Xrecord rec,
           DxTableSaveOptions opts
       )
        {
            // Without the header flag the Xrecord is left untouched.
            if ((opts & DxTableSaveOptions.dxSaveHeader) != DxTableSaveOptions.dxSaveHeader)
            {
                return;
            }

            // The checksum is recomputed only when asked for; otherwise the value read or copied
            // earlier is written back. GetCheckSum(Table) returns 0 for any table.
            if ((opts & DxTableSaveOptions.dxCalcChecksum) == DxTableSaveOptions.dxCalcChecksum)
            {
                CheckSum = GetCheckSum(m_tableId);
            }
            // Stamps the header with the database's fingerprint the first time it is saved, which
            // IsDxTable later compares to the open drawing's fingerprint.
            if (DwgFingerprintGuid.Length == 0)
            {
                DwgFingerprintGuid = Table.Database.FingerprintGuid;
            }
            // Field order and type codes must match ReadDxHeader: version, title, notification
            // enabled, dirty, checksum, then notification active and auto update (version 4 and
            // later), then the fingerprint (version 6 and later). The checksum is stored as a
            // signed Int32 and cast back to uint when read.
            rec.Data = new ResultBuffer (
                new TypedValue(Convert.ToInt32(DxfCode.Int16), m_nCurrentVersion),
                new TypedValue(Convert.ToInt32(DxfCode.Text), Title),
                new TypedValue(Convert.ToInt32(DxfCode.Bool), IsNotificationEnabled),
                new TypedValue(Convert.ToInt32(DxfCode.Bool), IsDirty),
                new TypedValue(Convert.ToInt32(DxfCode.Int32), (int)CheckSum),
                new TypedValue(Convert.ToInt32(DxfCode.Bool),IsNotificationActive),
                new TypedValue(Convert.ToInt32(DxfCode.Bool),AutoUpdate),
                new TypedValue(Convert.ToInt32(DxfCode.Text),DwgFingerprintGuid));

            // The record now holds the current layout, so the in-memory Version is raised to match
            // and later saves are not forced to write everything again.
            if (Version < m_nCurrentVersion)
            {
                Version = m_nCurrentVersion;
            }
        }
        /// <summary>
        /// Returns false for a missing record, too few values or a wrong type code, and reads only
        /// the fields that the stored version includes.
        /// </summary>
        private bool ReadDxHeader(
           Xrecord rec
       )
        {
            if (rec == null)
            {
                return false;
            }

            ResultBuffer rbuf = rec.Data;
            TypedValue[] filRec = rbuf.AsArray();

            // Every version has at least the five base fields, whose type codes are checked before
            // any conversion.
            if (filRec.Length < 5)
            {
                return false;
            }

            if (filRec[0].TypeCode != Convert.ToInt32(DxfCode.Int16) ||
               filRec[1].TypeCode != Convert.ToInt32(DxfCode.Text) ||
               filRec[2].TypeCode != Convert.ToInt32(DxfCode.Bool) ||
               filRec[3].TypeCode != Convert.ToInt32(DxfCode.Bool) ||
               filRec[4].TypeCode != Convert.ToInt32(DxfCode.Int32))
            {
                return false;
            }
            System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.InvariantCulture;

            Version = Convert.ToInt16(filRec[0].Value, ci);
            Title = filRec[1].Value.ToString();
            IsNotificationEnabled = Convert.ToBoolean(filRec[2].Value, ci);
            IsDirty = Convert.ToBoolean(filRec[3].Value, ci);
            CheckSum = (uint)Convert.ToInt32(filRec[4].Value, ci);
            // Versions 1 to 3 end after the checksum, so the notification-active, auto-update and
            // fingerprint fields keep their current values.
            if (Version < 4)
            {
                return true;
            }

            // From version 4 on, the two Bool fields are required; a version 4 or 5 header with
            // only five values is refused.
            if (filRec.Length < 7 ||
               filRec[5].TypeCode != Convert.ToInt32(DxfCode.Bool) ||
               filRec[6].TypeCode != Convert.ToInt32(DxfCode.Bool))
            {
                return false;
            }
            IsNotificationActive = Convert.ToBoolean(filRec[5].Value, ci);
            AutoUpdate = Convert.ToBoolean(filRec[6].Value, ci);
            // Versions 4 and 5 end before the fingerprint, so DwgFingerprintGuid keeps its current
            // value.
            if (Version < 6)
            {
                return true;
            }
            // From version 6 on, the eighth value must be the fingerprint text.
            if (filRec.Length < 8 ||
                filRec[7].TypeCode != Convert.ToInt32(DxfCode.Text))
            {
                return false;
            }

            DwgFingerprintGuid = filRec[7].Value.ToString();

            return true;
        }
        //
        // Dx template read/write methods. Not bulletproof.
        //

        // .RESBUF Record containing template data
        private void WriteDxTemplate(
           Xrecord rec,
           DxTableSaveOptions opts
       )
        {
            // The template is stored as its serialized bytes: one Int32 entry with the total
            // length, followed by BinaryChunk entries of at most 127 bytes each.
            if ((opts & DxTableSaveOptions.dxSaveTemplate) != DxTableSaveOptions.dxSaveTemplate)
            {
                return;
            }
            byte[] data = Template.ToByteArray();
            // Each chunk is at most this many bytes; the last chunk holds whatever is left over.
            const int maxStringLen = 127;
            ArrayList list = new ArrayList();
            list.Add(new TypedValue(Convert.ToInt32(DxfCode.Int32), data.Length));
            int ii = 0;
            // For 300 bytes: ii=0 and ii=127 each take a full 127-byte chunk, then at ii=254 the
            // 46 bytes left are fewer than 127, so a 46-byte chunk is added and the loop breaks.
            // For exactly 254 bytes, two full chunks are written and the loop ends when ii reaches
            // 254.
            while (ii < data.Length)
            {
                // True only when fewer than 127 bytes remain; when exactly 127 bytes remain, the
                // else branch writes them and the loop condition ends the loop.
                if (maxStringLen > (data.Length - ii))
                {
                    byte[] partial = new byte[(data.Length - ii)];
                    for (int jj = 0; jj < (data.Length - ii); jj++)
                    {
                        partial[jj] = data[ii + jj];
                    }
                    list.Add(new TypedValue(Convert.ToInt32(DxfCode.BinaryChunk),
                        partial));
                    break;
                }
                else
                {
                    byte[] partial = new byte[maxStringLen];
                    for (int jj = 0; jj < maxStringLen; jj++)
                    {
                        partial[jj] = data[ii + jj];
                    }
                    list.Add(new TypedValue(Convert.ToInt32(DxfCode.BinaryChunk),
                        partial));
                }
                ii += maxStringLen;
            }
            // The ArrayList of TypedValue entries becomes the record's new data, replacing
            // whatever it held.
            rec.Data = new ResultBuffer(list.ToArray(typeof(TypedValue)) as TypedValue[]);
        }

        /// <summary>
        /// Reverses WriteDxTemplate: it reads the length, allocates that many bytes and joins the
        /// chunks in order.
        /// </summary>
        private bool ReadDxTemplate(
           Xrecord rec
       )
        {
            if (rec == null)
            {
                return false;
            }
            ResultBuffer rbuf = rec.Data;
            TypedValue[] filRec = rbuf.AsArray();
            // A record needs the length entry and at least one chunk, so a record holding only the
            // length is refused.
            if (filRec.Length <= 1)
            {
                return false;
            }
            if (filRec[0].TypeCode != Convert.ToInt32(DxfCode.Int32))
            {
                return false;
            }
            // The buffer size comes from the stored length, not from the sum of the chunk sizes.
            int len = (int)filRec[0].Value;
            byte[] templ = new byte[len];
            int jj = 1;
            int kk = 0;
            // Each chunk is copied at offset kk, which grows by that chunk's length, so the chunks
            // are laid back in the order they were written.
            for (; jj < filRec.Length; jj++)
            {
                byte[] partial = (byte[])filRec[jj].Value;
                partial.CopyTo(templ, kk);
                kk += partial.Length;
            }
            // Assigns the field directly rather than going through the Template setter, so
            // m_blockRecords is not rebuilt here.
            m_template = Autodesk.AutoCAD.DataExtraction.Template.FromByteArray(templ);
            return true;
        }
        /// <summary>
        /// Returns false when the tracking flag is missing or when no tracked record serializes to
        /// any values; SaveDxData then removes the existing entry or discards the new record.
        /// </summary>
        private bool WriteDxTrackingTable(
            Xrecord rec,
            DxTableSaveOptions opts
        )
        {
            if ((opts & DxTableSaveOptions.dxSaveTrackingTable) != DxTableSaveOptions.dxSaveTrackingTable)
            {
                return false;
            }
            ResultBuffer dataBuf = new ResultBuffer();
            bool hasData = false;

            Database db = HostApplicationServices.WorkingDatabase;
            foreach (XrefObjectId xrefId in m_blockRecords)
            {
                // Entries whose references no longer resolve to a valid id are left out of the
                // saved data.
                ObjectId id = xrefId.ResolveObjectId();
                if (DxUtil.IsValidObjectId(id))
                {
                    ResultBuffer buf = xrefId.Serialize();

                    // serialize all edata from reference.
                    if (buf != null)
                    {
                        foreach(TypedValue typedValue in buf)
                        {
                            hasData = true;
                            dataBuf.Add(typedValue);
                        }
                    }
                }
            }
            // The record's data is replaced only when at least one value was produced; otherwise
            // it is left as it was.
            if (hasData)
            {
                rec.Data = dataBuf;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Decodes the tracking record according to the Version set by ReadDxHeader, so the header
        /// must be read before this method is called.
        /// </summary>
        private bool ReadDxTrackingTable(
            Xrecord rec
        )
        {
            if (rec == null)
            {
                return false;
            }
            // Any previous records are dropped even if this read fails.
            m_blockRecords.Clear();
            ResultBuffer buf = rec.Data;
            if (buf == null)
            {
                return false;
            }

            // Before version 5, the record held handle entries of objects in the working database;
            // each one is turned into an ObjectId and then converted to block records the same way
            // the tracking DataTable is.
            if (Version < 5)
            {
                //
                // Converting old format
                //
                Database db = HostApplicationServices.WorkingDatabase;
                if (db == null)
                {
                    return false;
                }

                ArrayList ids = new ArrayList();
                foreach (TypedValue rb in rec.Data)
                {
                    if (rb.TypeCode != Convert.ToInt32(DxfCode.Handle))
                    {
                        DebugUtil.Assert(false, "AcDx: Expected DxfCode.Handle type in extension dictionary");
                        continue;
                    }
                    // Each handle is looked up in the working database.
                    ObjectId id = (ObjectId)DxUtil.StringToObjectId(
                        db, rb.Value.ToString());
                    ids.Add(id);
                }
                // Replaces m_blockRecords with the block table records of the references found.
                ConvertReferencesToRecords(db, ids);
            }
            else if (Version < 7)
            {
                // Versions 5 and 6 stored soft-pointer ids of block records directly; values of
                // any other type are skipped.
                foreach (TypedValue rb in rec.Data)
                {
                    if (rb.TypeCode != Convert.ToInt32(DxfCode.SoftPointerId))
                    {
                        DebugUtil.Assert(false, "AcDx: Expected DxfCode.SoftPointerId type in extension dictionary");
                        continue;
                    }
                    // Only ids that are still valid are kept, each wrapped as a local
                    // XrefObjectId.
                    ObjectId id = (ObjectId)rb.Value;
                    if (DxUtil.IsValidObjectId(id))
                    {
                        m_blockRecords.Add(new XrefObjectId(id));
                    }
                }
            }
            else
            {
                // From version 7, Deserialize reads one entry from the front of buf and returns
                // the remaining values in rest; the loop goes on until rest comes back null.
                ResultBuffer rest = null;
                while (buf != null)
                {
                    // Each decoded entry is added as returned; no validity check is made here.
                    XrefObjectId xrefId = XrefObjectId.Deserialize(
                        buf, ref rest);
                    buf = rest;
                    m_blockRecords.Add(xrefId);
                }
            }
            return true;
        }

        /// <summary>
        /// Fills m_blockRecords from the template's tracking DataTable; with no DataTable or no
        /// working database the list is left empty.
        /// </summary>
        private void ReadObjectIdsFromTrackingTable()
        {
            m_blockRecords.Clear();
            // Rows are read from the AcDxHandleData column.
            DataTable tt = Template.ExtractSettings.TrackingTable;
            if (tt == null)
            {
                return;
            }
            Database db = HostApplicationServices.WorkingDatabase;
            if (db == null)
            {
                return;
            }
            ArrayList objIds = new ArrayList();
            foreach (DataRow row in tt.Rows)
            {
                // Only the first space-separated token is used as a handle; for a value such as
                // "2F 1" the handle string is "2F".
                string strval = row["AcDxHandleData"].ToString();
                string[] dat = strval.Split(new char[] { ' ' });
                strval = dat[0];
                DebugUtil.Assert((strval.Length > 0));
                if (strval.Length == 0)
                {
                    continue;
                }
                ObjectId id = DxUtil.StringToObjectId(db, strval);
                if (DxUtil.IsValidObjectId(id))
                {
                    objIds.Add(id);
                }
            }
            // Runs even when no ids were found, which leaves the record list empty.
            ConvertReferencesToRecords(db, objIds);
        }

        /// <summary>
        /// Turns object ids into tracked block records: an id from another database is tied to the
        /// xref block that owns it in db, and a local id must be a block reference, whose block
        /// table record is stored.
        /// </summary>
        private void ConvertReferencesToRecords(
            Database db,
            ArrayList refs
        )
        {
            // Clears the list first, so the result holds only the given references.
            m_blockRecords.Clear();
            try
            {
                using (ReadOnlyTransaction txn = new ReadOnlyTransaction(db))
                {
                    foreach (ObjectId id in refs)
                    {
                        XrefObjectId xrefId;
                        if (!DxUtil.IsValidObjectId(id))
                        {
                            continue;
                        }
                        // An id whose Database differs from db lies inside an external reference,
                        // so it is stored as the owning xref block record plus its handle within
                        // that drawing.
                        if (id.Database != db)
                        {
                            // an entity/block in an xref. convert to xrefObjectId
                            ObjectId ownerId = DxUtil.GetOwnerXrefBtrId(id, db);
                            xrefId = new XrefObjectId(ownerId, id.Handle);
                        }
                        else
                        {
                            // Local ids that do not open as a BlockReference are skipped.
                            BlockReference br = txn.GetObject(id) as BlockReference;
                            DebugUtil.Assert(
                                br != null, "AcDx: Failed to open block reference for read");
                            if (br == null)
                            {
                                continue;
                            }
                            // The block definition is tracked, not the reference itself.
                            ObjectId btrId = br.BlockTableRecord;
                            xrefId = new XrefObjectId(btrId);
                        }
                        m_blockRecords.Add(xrefId);
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception e)
            {
                DebugUtil.Assert(false,
                    "AcDx Runtime Exception:\n" + e.Message + "\n", e.StackTrace);
                // AutoCAD runtime exceptions are rethrown to the caller, while other exceptions
                // are only asserted and leave the records added so far.
                throw e;
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false,
                    "AcDx Exception:\n" + ex.Message + "\n", ex.StackTrace);
            }
        }

        // Checks if the table contains a valid Dx extension dictionary
        public static bool IsDxTable(ObjectId tableId)
        {
            // Opens the table read-only in the working database and delegates to IsDxTable(Table);
            // an invalid id, an object that is not a table or any exception gives false.
            if (!DxUtil.IsValidObjectId(tableId))
            {
                return false;
            }
            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                using (ReadOnlyTransaction txn = new ReadOnlyTransaction(db))
                {
                    using (Table table = txn.GetObject(tableId) as Table)
                    {
                        if (table == null)
                        {
                            return false;
                        }
                        return IsDxTable(table);
                    }
                }
            }
            catch (System.Exception ex)
            {
                DebugUtil.Assert(false,
                    "AcDx Exception:\n" + ex.Message + "\n", ex.StackTrace);
            }
            return false;
        }
        // Checks if the table contains a valid Dx extension dictionary
        public static bool IsDxTable(Table table)
        {
            // A table with no valid extension dictionary cannot hold Dx data.
            if (!DxUtil.IsValidObjectId(table.ExtensionDictionary))
            {
                return false;
            }
            try
            {
                using (ReadOnlyTransaction tr = new ReadOnlyTransaction(table.Database))
                {
                    DBDictionary extDict =
                        tr.GetObject(table.ExtensionDictionary) as DBDictionary;
                    if (extDict == null)
                    {
                        return false;
                    }
                    // Needs both required entries, as Create does.
                    if (!extDict.Contains(m_sDictHeaderName) ||
                        !extDict.Contains(m_sDictTemplateName))
                    {
                        return false;
                    }
                    // A temporary wrapper is used only to parse the header; the template and
                    // tracking entries are not read here.
                    DxTableWrapper dxTable = new DxTableWrapper(table.ObjectId);
                    ObjectId objId = extDict.GetAt(m_sDictHeaderName);
                    Xrecord rec = tr.GetObject(objId) as Xrecord;
                    if (!dxTable.ReadDxHeader(rec))
                    {
                        return false;
                    }
                    // When notifications are enabled and a fingerprint was stored, it must equal
                    // the fingerprint of the table's own database; a mismatch makes the table
                    // count as not a Dx table.
                    if (dxTable.IsNotificationEnabled &&
                        dxTable.DwgFingerprintGuid.Length != 0 &&
                        dxTable.DwgFingerprintGuid != table.Database.FingerprintGuid
                        )
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                DebugUtil.Assert(false,
                "AcDx Runtime Exception:\n" + ex.Message + "\n", ex.StackTrace);
                throw ex;
            }
        }

        /// <summary>
        /// Saves every part and recomputes the checksum.
        /// </summary>
        private bool SaveDxData()
        {
            return SaveDxData(DxTableSaveOptions.dxSaveAll);
        }

        private bool SaveDxData(
            DxTableSaveOptions opts
        )
        {
            // Nothing is saved for an invalid table id.
            if (!DxUtil.IsValidObjectId(m_tableId))
            {
                return false;
            }
            // At least one of the header, template or tracking flags is required; dxCalcChecksum
            // alone gives false.
            if ((opts & (DxTableSaveOptions.dxSaveHeader |
                      DxTableSaveOptions.dxSaveTemplate |
                      DxTableSaveOptions.dxSaveTrackingTable)) == 0)
            {
                return false;
            }

            // Version status.
            if (Version < m_nCurrentVersion)
            {
                // Update version from previous -- save everything!
                opts = DxTableSaveOptions.dxSaveHeader |
                       DxTableSaveOptions.dxSaveTemplate |
                       DxTableSaveOptions.dxSaveTrackingTable;
            }

            // When the stored Version is older than the current one, opts has just been replaced
            // by all three save flags, which also clears dxCalcChecksum.
            try
            {
                Database db = HostApplicationServices.WorkingDatabase;
                TransactionManager tm = db.TransactionManager;

                using (Transaction txn = tm.StartTransaction())
                {
                    // The table is opened for read, including when it is erased, and is upgraded
                    // only for the moment needed to create a missing extension dictionary.
                    Table table = (Table)tm.GetObject(m_tableId, OpenMode.ForRead, false, true);

                    // A table without a dictionary gets one here, so the branches below can always
                    // open it.
                    if (table.ExtensionDictionary.IsNull)
                    {
                        table.UpgradeOpen();
                        table.CreateExtensionDictionary();
                        table.DowngradeOpen();
                    }
                    DBDictionary extDict = (DBDictionary)tm.GetObject(table.ExtensionDictionary, OpenMode.ForRead);

                    // The header entry decides the branch: if present, the selected entries are
                    // updated in place; if absent, all entries are created from scratch.
                    if ((extDict.Contains(m_sDictHeaderName)))
                    {
                        DebugUtil.Assert(extDict.Contains(m_sDictTemplateName));
                        if ((opts & DxTableSaveOptions.dxSaveHeader)
                            == DxTableSaveOptions.dxSaveHeader)
                        {
                            ObjectId objId = extDict.GetAt(m_sDictHeaderName);
                            using (Xrecord rec = (Xrecord)txn.GetObject(objId, OpenMode.ForWrite))
                            {
                                WriteDxHeader(rec, opts);
                            }
                        }
                        if ((opts & DxTableSaveOptions.dxSaveTemplate) ==
                            DxTableSaveOptions.dxSaveTemplate)
                        {
                            ObjectId objId = extDict.GetAt(m_sDictTemplateName);
                            using (Xrecord rec = (Xrecord)txn.GetObject(objId, OpenMode.ForWrite))
                            {
                                WriteDxTemplate(rec, opts);
                            }
                        }
                        if ((opts & DxTableSaveOptions.dxSaveTrackingTable) ==
                            DxTableSaveOptions.dxSaveTrackingTable)
                        {
                            // The tracking entry is touched only when the template has a tracking
                            // DataTable; otherwise any existing entry is left as it is.
                            if (Template.ExtractSettings.TrackingTable != null)
                            {
                                // m_blockRecords is rebuilt from the DataTable before writing, so
                                // the saved tracking data follows the current template.
                                ReadObjectIdsFromTrackingTable();
                                if (extDict.Contains(m_sDictTrackingTableName))
                                {
                                    ObjectId objId = extDict.GetAt(m_sDictTrackingTableName);
                                    using (Xrecord rec = (Xrecord)txn.GetObject(objId, OpenMode.ForWrite))
                                    {
                                        // When nothing was written, the existing entry is removed
                                        // rather than kept with old data.
                                        if (!WriteDxTrackingTable(rec, opts))
                                        {
                                            extDict.UpgradeOpen();
                                            extDict.Remove(m_sDictTrackingTableName);
                                            extDict.DowngradeOpen();
                                        }
                                    }
                                    // modify existing tracking table
                                }
                                else
                                {
                                    // Add new tracking table
                                    Xrecord rec = new Xrecord();
                                    // The new record is added to the dictionary and the
                                    // transaction only when it received data; otherwise it is
                                    // disposed because nothing owns it.
                                    if (WriteDxTrackingTable(rec, opts))
                                    {
                                        extDict.UpgradeOpen();
                                        ObjectId objId = extDict.SetAt(m_sDictTrackingTableName, rec);
                                        txn.AddNewlyCreatedDBObject(rec, true);
                                        extDict.DowngradeOpen();
                                    }
                                    else
                                    {
                                        rec.Dispose();
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //
                        // Missing some new dictionaries. Create them now.
                        //
                        extDict.UpgradeOpen();

                        // The header and template records are always written here with dxSaveAll,
                        // whatever opts was passed.
                        Xrecord rec = new Xrecord();
                        WriteDxHeader(rec, DxTableSaveOptions.dxSaveAll);
                        extDict.SetAt(m_sDictHeaderName, rec);
                        txn.AddNewlyCreatedDBObject(rec, true);

                        rec = new Xrecord();
                        WriteDxTemplate(rec, DxTableSaveOptions.dxSaveAll);
                        extDict.SetAt(m_sDictTemplateName, rec);
                        txn.AddNewlyCreatedDBObject(rec, true);

                        // The tracking record is created only when the template has a tracking
                        // DataTable and there was data to write.
                        if (Template.ExtractSettings.TrackingTable != null)
                        {
                            rec = new Xrecord();
                            if (WriteDxTrackingTable(rec, DxTableSaveOptions.dxSaveAll))
                            {
                                extDict.SetAt(m_sDictTrackingTableName, rec);
                                txn.AddNewlyCreatedDBObject(rec, true);
                            }
                            else
                            {
                                rec.Dispose();
                            }
                        }

                        extDict.DowngradeOpen();
                    }
                    // All changes are committed together, so an exception before this line leaves
                    // the dictionary entries unchanged.
                    txn.Commit();
                    // table and db are released when transaction is disposed
                    return true;
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                DebugUtil.Assert(false,
                    "AcDx Runtime Exception:\n" + ex.Message + "\n", ex.StackTrace);
                throw ex;
            }
            catch (System.Exception e)
            {
                DebugUtil.Assert(false,
                    "AcDx Exception:\n" + e.Message + "\n", e.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Rereads all parts of the stored data into this wrapper.
        /// </summary>
        private bool ReadDxData()
        {
            return ReadDxData(DxTableReadOptions.dxReadAll);
        }
        /// <summary>
        /// Builds a fresh wrapper from the stored data and copies the selected parts into this one;
        /// returns false when the id is invalid or Create gives null.
        /// </summary>
        private bool ReadDxData(DxTableReadOptions opts)
        {
            if (!DxUtil.IsValidObjectId(Table))
            {
                return false;
            }
            DxTableWrapper dxTable = DxTableWrapper.Create(Table);
            if (dxTable == null)
            {
                return false;
            }
            // The table id is copied in every case, and the other fields only for the chosen
            // options.
            Copy(dxTable, opts);
            return true;
        }

        // Deletes data attached to table.
        public bool ClearData()
        {
            // A null, invalid or erased table id is refused before any transaction starts.
            if (m_tableId.IsNull || !m_tableId.IsValid ||
                m_tableId.IsEffectivelyErased || m_tableId.IsErased)
            {
                DebugUtil.Assert(false, "Invalid table");
                return false;
            }
            try
            {
                // Uses the table's own database rather than the working database.
                Database db = m_tableId.Database;
                if (null == db)
                {
                    DebugUtil.Assert(false, "Invalid database");
                    return false;
                }

                TransactionManager tm = db.TransactionManager;

                using (Transaction txn = tm.StartTransaction())
                {
                    // Unlike SaveDxData, the table is opened for write at once, and a table with
                    // no extension dictionary gives false.
                    Table table = (Table)tm.GetObject(m_tableId, OpenMode.ForWrite, false, true);
                    if (table.ExtensionDictionary.IsNull)
                    {
                        DebugUtil.Assert(false, "Invalid DX table");
                        return false;
                    }
                    DBDictionary extDict = (DBDictionary)tm.GetObject(table.ExtensionDictionary,
                                                          OpenMode.ForWrite);
                    using (extDict)
                    {
                        DebugUtil.Assert(extDict.Contains(m_sDictHeaderName),
                                          "Invalid DX table");

                        // Each entry is removed only if present, so a dictionary missing some
                        // entries is still cleared and the method returns true.
                        if ((extDict.Contains(m_sDictHeaderName)))
                        {
                            extDict.Remove(m_sDictHeaderName);
                        }
                        if ((extDict.Contains(m_sDictTemplateName)))
                        {
                            extDict.Remove(m_sDictTemplateName);
                        }
                        if ((extDict.Contains(m_sDictTrackingTableName)))
                        {
                            extDict.Remove(m_sDictTrackingTableName);
                        }
                    }
                    // Commits the removals; the extension dictionary itself is left on the table.
                    txn.Commit();
                    return true;
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                DebugUtil.Assert(false,
                    "AcDx Runtime Exception:\n" + ex.Message + "\n", ex.StackTrace);
                throw ex;
            }
            catch (System.Exception e)
            {
                DebugUtil.Assert(false,
                    "AcDx Exception:\n" + e.Message + "\n", e.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Returns 0 for an invalid id; otherwise opens the table read-only in the working database
        /// and delegates to GetCheckSum(Table).
        /// </summary>
        private static uint GetCheckSum(ObjectId tableId)
        {
            if (!DxUtil.IsValidObjectId(tableId))
            {
                DebugUtil.Assert(false);
                return 0;
            }

            Database db = HostApplicationServices.WorkingDatabase;

            using (ReadOnlyTransaction tr = new ReadOnlyTransaction(db))
            {
                using (Table table = (Table)tr.GetObject(tableId))
                {
                    return (GetCheckSum(table));
                }
            }
        }
        /// <summary>
        /// Returns 0 for every table, so the checksum written under dxCalcChecksum is 0.
        /// </summary>
        private static uint GetCheckSum(Table table)
        {
            return 0;
        }
    }
}
