/*
 * Loads a tool catalog scheme and indexes the items of each high-level catalog by lowercase ID.
 * LoadSheme must succeed before IndexCatalogs, which reads Scheme. Indexing builds, per catalog,
 * one table of first occurrences and one of duplicated IDs. GetItemByID and ValidateItem then
 * query either every catalog or only the one in CurrentCatalogItem. Dispose unloads and releases
 * the scheme.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows.ToolPalette;
using Autodesk.AutoCAD.CustomMigrator;

namespace Autodesk.AutoCAD.ValraTro
{
    public class CatalogHelper : IDisposable
    {
        public Scheme Scheme
        {
            set;
            get;
        }

        /// <summary>
        /// Per catalog: lowercase ID text mapped to the first item found with that ID in the
        /// catalog's tree.
        /// </summary>
        protected GuidHashTable GuidTable
        {
            set;
            get;
        }

        /// <summary>
        /// Per catalog: IDs seen more than once, mapped to the last duplicate found; the first
        /// occurrence stays in GuidTable.
        /// </summary>
        protected GuidHashTable ConflictedGuidTable
        {
            set;
            get;
        }
        protected CatalogMigrationLogHelper LogHelper
        {
            private set;
            get;
        }
        /// <summary>
        /// Chooses the tables that non-global lookups use. It must be a catalog indexed by
        /// IndexCatalogs, because a null or unindexed key makes the dictionary indexer throw.
        /// </summary>
        public CatalogItem CurrentCatalogItem { set; get; }
        /// <summary>
        /// The outer key is a high-level catalog; the inner dictionary maps lowercase ID strings to
        /// items.
        /// </summary>
        public class GuidHashTable : Dictionary<CatalogItem, Dictionary<string, CatalogItem>>
        {

        }
        public static void SetMajorMinorVersion(int majorVer,int minorVer)
        {
            Util.SetHostInfo(majorVer, minorVer, false);
            Util.SetSettings(AcTcSettings.VersionMigrator);
        }
        public CatalogHelper(IFileLog logger)
        {
            GuidTable = new GuidHashTable();
            ConflictedGuidTable = new GuidHashTable();
            CurrentCatalogItem = null;
            LogHelper = new CatalogMigrationLogHelper(logger);
        }
        /// <summary>
        /// Select the scheme to be migrated
        /// </summary>
        /// <param name="si">scheme information</param>
        public bool LoadSheme(SchemeInfo si)
        {
            if(si == null)
            {
                return false;
            }
            // Any exception from building the scheme or loading its sets becomes false. Scheme may
            // then hold a partly loaded scheme, which Dispose still releases.
            try
            {
                this.Scheme = new Scheme(si.SchemeName);
                LoadCatalogSets(this.Scheme, si);
            }
            catch(System.Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Catalogs are unloaded before the scheme is disposed, and the field is cleared so a
        /// second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (null != this.Scheme)
            {
                this.Scheme.UnloadCatalogs();
                this.Scheme.Dispose();
                this.Scheme = null;
            }
        }

        /// <summary>
        /// Sets load in the order shapes, stock tools, high-level, and any set whose path is null
        /// or empty is skipped.
        /// </summary>
        private void LoadCatalogSets(Scheme sheme, SchemeInfo si)
        {
            if (false == string.IsNullOrEmpty(si.ShapeCatalogFile))
            {
                this.LoadCatalogSet(sheme.GetCatalogSet(CatalogTypeFlags.Shapes), si.ShapeCatalogFile);
            }
            if (false == string.IsNullOrEmpty(si.StockToolCatalogPath))
            {
                this.LoadCatalogSet(sheme.GetCatalogSet(CatalogTypeFlags.StockTools), si.StockToolCatalogPath);
            }
            if (false == string.IsNullOrEmpty(si.CatalogPath))
            {
                this.LoadCatalogSet(sheme.GetCatalogSet(CatalogTypeFlags.Highlevel), si.CatalogPath);
            }
        }

        private void LoadCatalogSet(CatalogSet set, string strSetPath)
        {
            // A null set is skipped without error.
            if (null != set)
            {
                // The path is assigned first so LoadCatalogs loads from the given location.
                set.CatalogPath = strSetPath;
                set.LoadCatalogs();
            }
        }

        /// <summary>
        /// Index all catalog items belonging to the high-level catalogs of the scheme
        /// </summary>
        public void IndexCatalogs()
        {
            // Needs a loaded Scheme, otherwise this throws. Indexing again replaces each catalog's
            // tables instead of merging them.
            CatalogSet set = this.Scheme.GetCatalogSet(CatalogTypeFlags.Highlevel);
            foreach (CatalogItem item in set.Catalogs)
            {
                Dictionary<string, CatalogItem> guidTable = new Dictionary<string,CatalogItem>();
                Dictionary<string, CatalogItem> conflictedGuidTable = new Dictionary<string, CatalogItem>();
                IndexCatalogItems(item, guidTable, conflictedGuidTable);
                this.GuidTable[item] = guidTable;
                this.ConflictedGuidTable[item] = conflictedGuidTable;                
            }
        }

        /// <summary>
        /// Depth-first walk that records the item itself before its children. Example: root R with
        /// children A and B, where B has A's ID. A goes into guidTable; B is logged and stored in
        /// conflictedGuidTable under the same key. A third copy would overwrite B there.
        /// </summary>
        private void IndexCatalogItems(CatalogItem item, Dictionary<string, CatalogItem> guidTable, Dictionary<string, CatalogItem> conflictedGuidTable)
        {
            if (guidTable.ContainsKey(item.ID.ToLowerString()))
            {
                this.LogHelper.LogMessage("Another item with the same ID[{0}] already exists.", item.ID);
                conflictedGuidTable[item.ID.ToLowerString()] = item;
            }
            else
            {
                guidTable.Add(item.ID.ToLowerString(), item);
            }

            if(item.HasChildren)
            {
                for (int i = 0; i < item.ChildCount; i++ )
                {
                    IndexCatalogItems(item.GetChild(i), guidTable, conflictedGuidTable);
                }                
            }
        }

        /// <summary>
        /// Get item using specificed item ID
        /// </summary>
        /// <param name="id"></param>
        /// <param name="bGlobally">Indicates whether we should search in whole Scheme and ignore what item as the container</param>
        public CatalogItem GetItemByID(Guid id, bool bGlobally)
        {
            // A global search returns the match from whichever catalog's table the enumeration
            // reaches first.
            CatalogItem item = null;
            if (bGlobally)
            {
                foreach (Dictionary<string, CatalogItem> value in this.GuidTable.Values)
                {
                    if (value.TryGetValue(id.ToLowerString(), out item))
                    {
                        return item;
                    }
                }
                return null;
            }
            // Non-global lookup has the CurrentCatalogItem precondition. An absent ID returns
            // null, because TryGetValue leaves item null.
            this.GuidTable[this.CurrentCatalogItem].TryGetValue(id.ToLowerString(), out item);
            return item;
        }

        /// <summary>
        /// An item is valid when its ID is not among the duplicates. Globally, a duplicate in any
        /// catalog makes it invalid even if it is unique in its own.
        /// </summary>
        public bool ValidateItem(CatalogItem item, bool bGlobally)
        {
            if(bGlobally)
            {
                foreach(Dictionary<string, CatalogItem> value in this.ConflictedGuidTable.Values)
                {
                    if(value.ContainsKey(item.ID.ToLowerString()))
                    {
                        return false;
                    }
                }
                return true;
            }

            // Same CurrentCatalogItem precondition as GetItemByID.
            return !(this.ConflictedGuidTable[this.CurrentCatalogItem].ContainsKey(item.ID.ToLowerString()));
        }
    }    
}
