using System;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Underlay
{
    internal partial class AttachUnderlayDialog
    {
        /// <summary>
        /// What the dialog hands to the attach worker after OK: one entry per definition that
        /// btn_ok_Click made for a selected sheet, with its 1-based page, units and extents. The
        /// dialog's insertion, scale and rotation choices are stored as the worker's settings.
        /// Null when nothing was selected.
        /// </summary>
        public UnderlayAttachDlgParameters[] Result
        {
            get
            {
                if (m_SelectedSheetsKeys.Count == 0)
                    return null;

                Point3d insertion = new Point3d(Converter.StringToDistance(textBoxXpos.Text),
                    Converter.StringToDistance(textBoxYpos.Text), Converter.StringToDistance(textBoxZpos.Text));
                Scale3d scale = new Scale3d(Converter.StringToDistance(textBoxScale.Text));
                double rotation = Converter.StringToAngle(textBoxRotation.Text);
                UnderlayAttachDlgParameters.SetDlgSetting(checkBoxSpecifyInsertionPt.Checked, checkBoxSpecifyScale.Checked,
                    checkBoxSpecifyRotation.Checked, insertion, scale, rotation, MasterUnitsBtn.Checked, comboBoxName.SelectedValue as string);

                Transaction tr = TopTransaction;
                DBDictionary dic = GetUnderlayDefDict(false, OpenMode.ForRead);
                UnderlaySheets sheets = GetCurrentSheets();
                List<UnderlayAttachDlgParameters> result = new List<UnderlayAttachDlgParameters>();
                foreach (string key in m_SelectedSheetsKeys)
                {
                    if (null == dic || !dic.Contains(key))
                        continue;
                    UnderlayDefinition def = (UnderlayDefinition)tr.GetObject(dic.GetAt(key), OpenMode.ForRead);
                    UnderlayItem item = def.UnderlayItem;
                    if (null == item)
                        continue;
                    // the page is the sheet's position in the file, counted from 1
                    int page = 1;
                    for (int i = 0; null != sheets && i < sheets.Count; i++)
                    {
                        if (sheets[i].Name == item.Name)
                        {
                            page = i + 1;
                            break;
                        }
                    }
                    result.Add(new UnderlayAttachDlgParameters(page, key, item.Units, item.Extents));
                }
                return result.Count > 0 ? result.ToArray() : null;
            }
        }

        /// <summary>
        /// Another DGN model was chosen: the units group works for it and the model takes the
        /// master or sub units now chosen.
        /// </summary>
        private void DgnItemChangeHelper()
        {
            ConversionUnitsGroup.Enabled = true;
            SetUnitsInCurrentDefAndItem();
        }

        /// <summary>
        /// Applies the master/sub units choice to the selected file's definition and to the chosen
        /// model, so that the model's Units follow the choice.
        /// </summary>
        private void SetUnitsInCurrentDefAndItem()
        {
            DgnDefinition def = GetSelectedUnderlay() as DgnDefinition;
            UnderlaySheets sheets = GetCurrentSheets();
            if (null == def || null == sheets || sheetListBox.SelectedIndex < 0)
                return;

            bool bOldUpgradestate = false;
            if (!def.IsWriteEnabled)
            {
                def.UpgradeOpen();
                bOldUpgradestate = true;
            }
            def.UseMasterUnits = MasterUnitsBtn.Checked;
            def.SetUnderlayItem(def.SourceFileName, def.ActiveFileName, sheets[sheetListBox.SelectedIndex]);
            if (bOldUpgradestate)
                def.DowngradeOpen();
            m_bOldUseMasterUnits = MasterUnitsBtn.Checked;
        }
    }
}
