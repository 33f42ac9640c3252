// Written for the build: LAYISO asks whether the current viewport shows a 3D visual style and can switch it
// to 2D wireframe, through this class, which was not in the sources. Only the members LAYISO uses are here.
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.LayerTools
{
    /// <summary>
    /// The visual style of the editor's current viewport. On the model tab there is no viewport object, so
    /// the style counts as 2D there.
    /// </summary>
    internal static class EditorVisualStyle
    {
        /// <summary>True when the current viewport shows any visual style but 2D wireframe.</summary>
        public static bool IsVS3dType
        {
            get
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                ObjectId vpId = doc.Editor.CurrentViewportObjectId;
                if (vpId.IsNull)
                    return false;
                using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                {
                    Viewport vp = t.GetObject(vpId, OpenMode.ForRead) as Viewport;
                    if (vp == null || vp.VisualStyleId.IsNull)
                        return false;
                    DBVisualStyle style = t.GetObject(vp.VisualStyleId, OpenMode.ForRead) as DBVisualStyle;
                    return style != null && style.Type != VisualStyleType.Wireframe2D;
                }
            }
        }

        /// <summary>Gives the current viewport the drawing's 2D wireframe visual style (made when missing).</summary>
        public static void setCvpVS2d()
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            ObjectId vpId = doc.Editor.CurrentViewportObjectId;
            if (vpId.IsNull)
                return;
            using (Transaction t = db.TransactionManager.StartTransaction())
            {
                Viewport vp = t.GetObject(vpId, OpenMode.ForWrite, false, true) as Viewport;
                if (vp == null)
                    return;
                DBDictionary styles = (DBDictionary)t.GetObject(db.VisualStyleDictionaryId, OpenMode.ForRead);
                ObjectId wireframe = ObjectId.Null;
                foreach (DBDictionaryEntry entry in styles)
                {
                    DBVisualStyle style = t.GetObject(entry.Value, OpenMode.ForRead) as DBVisualStyle;
                    if (style != null && style.Type == VisualStyleType.Wireframe2D)
                    {
                        wireframe = entry.Value;
                        break;
                    }
                }
                if (wireframe.IsNull)
                {
                    DBVisualStyle style = new DBVisualStyle();
                    style.Name = "2dWireframe";
                    style.Type = VisualStyleType.Wireframe2D;
                    styles.UpgradeOpen();
                    wireframe = styles.SetAt(style.Name, style);
                    t.AddNewlyCreatedDBObject(style, true);
                }
                vp.VisualStyleId = wireframe;
                t.Commit();
            }
        }
    }
}
