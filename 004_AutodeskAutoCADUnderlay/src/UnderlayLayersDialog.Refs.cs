using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay
{
    public partial class UnderlayLayersDialog
    {
        /// <summary>
        /// Every DWF, DGN and PDF reference of the drawing (in any block), opened in the dialog's
        /// transaction: grouped by type in that order, sorted by name within a group, and the last
        /// item of a group that another group follows carries the separator.
        /// </summary>
        private List<UnderlayRefInfoItem> GetAllUnderlayRef()
        {
            Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
            ValidateFileType.FileType[] order = { ValidateFileType.FileType.ekDwf, ValidateFileType.FileType.ekDgn, ValidateFileType.FileType.ekPdf };
            List<UnderlayRefInfoItem>[] groups = { new List<UnderlayRefInfoItem>(), new List<UnderlayRefInfoItem>(), new List<UnderlayRefInfoItem>() };

            BlockTable bt = (BlockTable)m_activeTransaction.GetObject(db.BlockTableId, OpenMode.ForRead);
            foreach (ObjectId btrId in bt)
            {
                BlockTableRecord btr = (BlockTableRecord)m_activeTransaction.GetObject(btrId, OpenMode.ForRead);
                foreach (ObjectId id in btr)
                {
                    UnderlayReference underlayRef = m_activeTransaction.GetObject(id, OpenMode.ForRead) as UnderlayReference;
                    int group = underlayRef is DwfReference ? 0 : underlayRef is DgnReference ? 1 : underlayRef is PdfReference ? 2 : -1;
                    if (group >= 0)
                        groups[group].Add(new UnderlayRefInfoItem(underlayRef, order[group]));
                }
            }

            List<UnderlayRefInfoItem> result = new List<UnderlayRefInfoItem>();
            foreach (List<UnderlayRefInfoItem> group in groups)
            {
                if (group.Count == 0)
                    continue;
                if (result.Count > 0)
                    result[result.Count - 1].WithSeparator = true;
                group.Sort();
                result.AddRange(group);
            }
            return result;
        }
    }
}
