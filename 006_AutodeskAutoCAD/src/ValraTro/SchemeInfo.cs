/*
 * Holds the scheme name and three catalog paths that CatalogHelper.LoadSheme reads. A null or
 * empty path makes it skip that set: ShapeCatalogFile for shapes, StockToolCatalogPath for stock
 * tools, CatalogPath for high-level.
 */
using Autodesk.AutoCAD.Windows.ToolPalette;

namespace Autodesk.AutoCAD.ValraTro
{
    public class SchemeInfo
    {
        public string SchemeName
        {
            set;
            get;
        }

        /// <summary>
        /// Only this high-level set is indexed by CatalogHelper.IndexCatalogs.
        /// </summary>
        public string CatalogPath
        {
            set;
            get;
        }

        public string StockToolCatalogPath
        {
            set;
            get;
        }

        public string ShapeCatalogFile
        {
            set;
            get;
        }

        public SchemeInfo(string schemeName, string catalogPath, string stockToolCatalogPath, string shapeCatalogFile)
        {
            this.SchemeName = schemeName;
            this.CatalogPath = catalogPath;
            this.StockToolCatalogPath = stockToolCatalogPath;
            this.ShapeCatalogFile = shapeCatalogFile;            
        }
    }
}
