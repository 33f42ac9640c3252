/*
 * Shows a modal dialog that lists the underlay references in the active drawing and lets the user
 * turn each underlay's layers on or off, with a live preview. The constructor starts a transaction
 * on the active document and keeps it open for the dialog's lifetime. Selecting an underlay in the
 * owner-drawn combo box fills the checkbox list view through LayerFilterManager and
 * UnderlayRefInfoItem's per-layer filter flags. Each check change writes the layer state into the
 * underlay at once and toggles a per-layer change flag. On close, OK commits the edits as they
 * are, while any other result first flips every flagged layer back and then commits.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Internal.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.EditorInput;

using Autodesk.Internal.Windows;
#endregion

namespace Autodesk.AutoCAD.Underlay
{
    #region class UnderlayLayersDialog
    public partial class UnderlayLayersDialog : Form
    {
        #region private members
        private const string HIDC_LAYERMANAGER_QUICKFILTER_TEXTBOX = "HIDC_LAYERMANAGER_QUICKFILTER_TEXTBOX";
        private const string HIDC_UNDERLAYLAYERS_STATECOLUMNHEADER = "HIDC_UNDERLAYLAYERS_STATECOLUMNHEADER";
        private const string HIDC_UNDERLAYLAYERS_NAMECOLUMNHEADER = "HIDC_UNDERLAYLAYERS_NAMECOLUMNHEADER";
        /// <summary>
        /// The underlay whose layers are currently shown; stays null until the combo box selects an
        /// item with a non-null UnderlayReference, and every handler checks for that.
        /// </summary>
        private UnderlayRefInfoItem m_curUnderlayRef = null;
        /// <summary>
        /// Starts at -1 so that the first SelectedIndexChanged, including index 0, is never skipped
        /// by the same-index check.
        /// </summary>
        private int m_LastSelectedIndex = -1;
        /// <summary>
        /// Being static, the id outlives this dialog instance, so the next dialog opened in the
        /// same process reselects the same underlay unless a new id is passed in.
        /// </summary>
        private static ObjectId m_underlayIdLast = ObjectId.Null;//restore last selected underlay item
        /// <summary>
        /// Opened in the constructor and completed only in Commit from OnClosed; every layer edit
        /// made while the dialog is open lives in this transaction.
        /// </summary>
        private Transaction m_activeTransaction = null; 
        /// <summary>
        /// Set in OnClosed so that DrawItem and TextChanged events raised while the form tears down
        /// do nothing.
        /// </summary>
        private bool m_bDialogClosed = false;
        /// <summary>
        /// True only while UpdateLayersListView rebuilds the list, so that setting item.Checked
        /// there is not treated as a user edit in layerListView_ItemChecked.
        /// </summary>
        private bool m_bListViewChanged = false;
        private ListViewColumnSorter m_lvwColumnSorter;
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider m_helpProvider;
        /// <summary>
        /// Holds the current quick-filter text; one instance serves every underlay in the combo
        /// box.
        /// </summary>
        private LayerFilterManager m_layerFilterMgr = new LayerFilterManager();
        private Autodesk.Internal.Windows.ControlToolTip m_tooltip = new Autodesk.Internal.Windows.ControlToolTip();
        #endregion

        #region construction
        /// <summary>
        /// Builds the list columns and sorter, sets the help prefix, opens the transaction and
        /// fills the combo box, restoring the last used underlay where possible.
        /// </summary>
        internal UnderlayLayersDialog(ObjectId id, ValidateFileType.FileType fileType)
        {
            InitializeComponent();
            this.SuspendLayout();
            this.layerListView.Columns.AddRange(new ExColumnHeader[] { this.layerStateColumnHeader, this.layerNameColumnHeader });
            m_lvwColumnSorter = new ListViewColumnSorter();
            // Column 1 holds the layer name, so the list starts sorted by name in ascending order.
            m_lvwColumnSorter.SortColumn = 1;
            this.layerListView.ListViewItemSorter = m_lvwColumnSorter;
            this.ResumeLayout();

            this.layerListView.ShowItemToolTips = false;
            m_tooltip.SetToolTipForChildItems(layerListView);
            comboBoxUnderlay.Tooltip = m_tooltip;

            // Opened before the combo box is filled, because selecting an item below can lead to
            // layer edits that must fall inside this transaction.
            m_activeTransaction = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction();
            m_helpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            this.Text = string.Format(LocalResources.GetString("IDS_LAYERDIALOGTITLE")); 
            // ekAll leaves HelpPrefix unset; DGN and DWF get their own prefixes and every other
            // specific type gets the PDF one.
            if (fileType != ValidateFileType.FileType.ekAll)
            {
                if (fileType == ValidateFileType.FileType.ekDgn)
                {
                    m_helpProvider.HelpPrefix = "DGNL";
                }
                else if (fileType == ValidateFileType.FileType.ekDwf)
                {
                    m_helpProvider.HelpPrefix = "DWFL";
                }
                else
                {
                    m_helpProvider.HelpPrefix = "PDFL";
                }
            }
            m_helpProvider.HelpTopic = "UnderlayLayersDialog";
            // A null id keeps whichever underlay was chosen the last time the dialog was used.
            if (!id.IsNull)
            {
                m_underlayIdLast = id;
            }
            List<UnderlayRefInfoItem> underlayList = GetAllUnderlayRef();
            if (underlayList != null && underlayList.Count > 0)
            {
                int selectedIndex = 0;
                //restore last selected underlay item
                if (m_underlayIdLast != ObjectId.Null)
                {
                    // Looks for the remembered RefId; if nothing matches, selectedIndex stays 0
                    // and the first underlay is shown.
                    for (int i = 0; i < underlayList.Count; i++)
                    {
                        UnderlayRefInfoItem itmp = underlayList[i];
                        if ((null != itmp) && itmp.RefId == m_underlayIdLast)
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                }
                // Setting DataSource and then SelectedIndex raises SelectedIndexChanged, which
                // fills the layer list for the chosen underlay.
                this.comboBoxUnderlay.DataSource = underlayList;
                this.comboBoxUnderlay.SelectedIndex = selectedIndex;
            }
            else
            {
                // With no underlays there is nothing to choose or filter, so both inputs are
                // disabled and the list stays empty.
                comboBoxUnderlay.Enabled = false;
                layerSearchBox.Enabled = false;
            }
            m_helpProvider.Add(this.layerSearchBox, HIDC_LAYERMANAGER_QUICKFILTER_TEXTBOX);
            m_helpProvider.Add(this.layerStateColumnHeader, HIDC_UNDERLAYLAYERS_STATECOLUMNHEADER);
            m_helpProvider.Add(this.layerNameColumnHeader, HIDC_UNDERLAYLAYERS_NAMECOLUMNHEADER);
        }

        /// <summary>
        /// Clears any filter text, then hooks ItemCheck only after the constructor has filled the
        /// list, so that first fill cannot reach the edit handler.
        /// </summary>
        private void UnderlayLayersDialog_Load(object sender, EventArgs e)
        {            
            ClearSearchBox();
            this.layerListView.ItemCheck += layerListView_ItemChecked;
        }
        #endregion

        #region UI events
        /// <summary>
        /// Shows the full name of the current underlay in a tooltip while the pointer rests on the
        /// combo box.
        /// </summary>
        private void comboBoxUnderlay_MouseHover(object sender, EventArgs e)
        {
            if (m_curUnderlayRef != null)
            {
                this.m_tooltip.Content = m_curUnderlayRef.Name;
                this.m_tooltip.Show();
            }
        }

        private void comboBoxUnderlay_MouseLeave(object sender, EventArgs e)
        {
            if (this.m_tooltip.IsOpen)
            {
                this.m_tooltip.Close(true);
            }
        }
        /// <summary>
        /// Switches the list view to the newly chosen underlay, reapplying the current quick-filter
        /// text to its layers.
        /// </summary>
        private void comboBoxUnderlay_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_LastSelectedIndex == comboBoxUnderlay.SelectedIndex)
            {
                return; //If the underlay doesn't change - do nothing
            }
            UnderlayRefInfoItem info = comboBoxUnderlay.SelectedItem as UnderlayRefInfoItem;
            // Items without an UnderlayReference are ignored: the current underlay and the list
            // stay as they were, but the index is still recorded below.
            if (info != null && info.UnderlayRef != null)
            {
                m_curUnderlayRef = info;
                m_underlayIdLast = info.RefId;
                if (null != m_curUnderlayRef.LayerCollection && 
                    m_curUnderlayRef.LayerCollection.Count > 0)
                {
                    this.layerSearchBox.Enabled = true;
                    this.labelNoLayers.Visible = false;
                    // FilterLayers does nothing when the text has not changed, so the text is
                    // saved, the manager is reset to null, and the same text is passed again; this
                    // forces the filter flags of the new underlay to be rebuilt.
                    string filterText = m_layerFilterMgr.FilterString;
                    m_layerFilterMgr.Reset();
                    m_layerFilterMgr.FilterLayers(filterText ?? String.Empty, m_curUnderlayRef);
                    UpdateLayersListView();
                }
                else
                {
                    // An underlay with no layers shows the "no layers" label in place of an empty
                    // list and disables the search box.
                    this.layerListView.Items.Clear();
                    this.layerSearchBox.Enabled = false;
                    this.labelNoLayers.Visible = true;
                }
            }
            m_LastSelectedIndex = comboBoxUnderlay.SelectedIndex;
        }

        /// <summary>
        /// Rebuilds the list from the current underlay, adding only layers with a non-empty name
        /// whose filter flag is true.
        /// </summary>
        private void UpdateLayersListView()
        {
            m_bListViewChanged = true;
            this.layerListView.Items.Clear();
            if (m_curUnderlayRef != null)
            {
                UnderlayLayerCollection layerCol = m_curUnderlayRef.LayerCollection;
                if (layerCol != null && layerCol.Count > 0)
                {
                    // Has one entry per layer, because LayersFilterState is built from the same
                    // collection and is non-null whenever Count is above zero.
                    List<bool> filterState = m_curUnderlayRef.LayersFilterState;
                    for (int i = 0; i < layerCol.Count; i++)
                    {
                        UnderlayLayer layer = layerCol[i];
                        if ((layer.Name.Length > 0) && filterState[i])
                        {
                            // The item's own text stays empty, so column 0 is blank and the sorter
                            // orders that column by check state; the name goes in subitem 1 and in
                            // Name, which ItemChecked uses to find the layer.
                            ListViewItem item = new ListViewItem();
                            item.Checked = (layer.State == UnderlayLayerState.On);
                            item.SubItems.Add(layer.Name);
                            item.Name = layer.Name;
                            this.layerListView.Items.Add(item);
                        }
                    }
                }
            }
            m_bListViewChanged = false;
        }

        /// <summary>
        /// Sets the height of an owner-drawn combo row to the icon height, plus SeparatorHeight
        /// when the item carries a separator; for example a 16-pixel icon gives 16 + 5 = 21.
        /// </summary>
        private void comboBoxUnderlay_MeasureItem(object sender, MeasureItemEventArgs e)
        {
            UnderlayRefInfoItem info = comboBoxUnderlay.Items[e.Index] as UnderlayRefInfoItem;
            if (info != null)
            {
                info.Height = info.IconSize.Height;
                if (info.WithSeparator)
                {
                    info.Height += UnderlayRefInfoItem.SeparatorHeight;
                }
                e.ItemHeight = info.Height;//paint innormal item, especially with the final separator
            }
        }

        /// <summary>
        /// Draws one combo row: the file-type icon, the name centred vertically, and a separator
        /// line in the spare strip below when the item has one.
        /// </summary>
        private void comboBoxUnderlay_DrawItem(object sender, DrawItemEventArgs e)
        {
            if (m_bDialogClosed || e.Index == -1)
            {
                return;
            }
            UnderlayRefInfoItem info = comboBoxUnderlay.Items[e.Index] as UnderlayRefInfoItem;
            if (info == null)
            {
                return;
            }
            e.DrawBackground();
            Rectangle bounds = e.Bounds;
            // Takes the separator strip off the bottom of the row, so the icon and text stay in
            // the part that MeasureItem sized for the icon.
            if (info.WithSeparator)
            {
                bounds.Height -= UnderlayRefInfoItem.SeparatorHeight;
            }

            //Draw the icon
            if (info.FileIcon != null)
            {
                Rectangle rect = new Rectangle(bounds.Left + UnderlayRefInfoItem.BorderGap, bounds.Top,
                    info.IconSize.Width, info.IconSize.Height);
                e.Graphics.DrawImage(info.FileIcon, rect);
            }
            //Draw the text
            Size threshold = TextRenderer.MeasureText(info.Name, comboBoxUnderlay.Font);
            // Text starts after the left gap, the icon and the image-text gap; with the default
            // gaps of 4 and 10 and a 16-pixel icon, textLeft is 4 + 16 + 10 = 30.
            int textLeft = UnderlayRefInfoItem.BorderGap + info.IconSize.Width + UnderlayRefInfoItem.ImageTextGap;
            Rectangle txtRect = new Rectangle(bounds.Left + textLeft, bounds.Top, bounds.Width - textLeft, threshold.Height);
            // Centres the text rectangle vertically inside the row area left after the separator
            // strip is removed.
            txtRect.Y += (bounds.Height - txtRect.Height) / 2;
            // Worked out once per item: the tooltip holds the name only when the measured text is
            // wider than the space available, and an empty string otherwise, so later draws skip
            // the measurement.
            if(info.ToolTipText == null)
            {
                if (threshold.Width > txtRect.Width)
                {
                    info.ToolTipText = info.Name;
                }
                else
                {
                    info.ToolTipText = "";
                }
            }
            using (Brush fontBrush = new SolidBrush(e.ForeColor))
            {
                StringFormat format = new StringFormat();
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Near;
                e.Graphics.DrawString(info.Name, e.Font, fontBrush, txtRect, format);
            }
            //draw separator
            if (info.WithSeparator && (e.State & DrawItemState.ComboBoxEdit) != DrawItemState.ComboBoxEdit)
            {
                Rectangle fillBounds = new Rectangle(e.Bounds.Left, bounds.Bottom, e.Bounds.Width, e.Bounds.Height - bounds.Height);
                using (Brush bck = new SolidBrush(comboBoxUnderlay.BackColor))
                {
                    e.Graphics.FillRectangle(bck, fillBounds);
                }
                int yLine = fillBounds.Top + UnderlayRefInfoItem.SeparatorHeight / 2;
                e.Graphics.DrawLine(SystemPens.ControlText, fillBounds.Left + UnderlayRefInfoItem.BorderGap, yLine,
                    fillBounds.Width - UnderlayRefInfoItem.BorderGap * 2, yLine);
            }
        }
        #endregion

        #region QFilter support

        /// <summary>
        /// Applies the search-box text as a quick filter to the current underlay and rebuilds the
        /// list only when the filter actually changed.
        /// </summary>
        private void SearchBox_TextChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (m_bDialogClosed)
                {
                    return;
                }
                string filterText = null;
                // An empty editor means no filter, and a null FilterString lets every layer
                // through DoQuickFilter.
                if (layerSearchBox.IsEditEmpty)
                {
                    filterText = null;
                }
                else                 
                {
                    filterText = this.layerSearchBox.Text;
                }
                if (m_curUnderlayRef != null && m_layerFilterMgr.FilterLayers(filterText, m_curUnderlayRef))
                {
                    UpdateLayersListView();
                }
                // Keeps the box text in step with the filter string the manager holds whenever a
                // filter text is in use.
                if (filterText != null && this.layerSearchBox.Text != m_layerFilterMgr.FilterString)
                {
                    this.layerSearchBox.Text = m_layerFilterMgr.FilterString;
                }
            }
            catch { }
        } 

        /// <summary>
        /// Resets the stored filter to null and empties the search box, with grey text for its
        /// empty look.
        /// </summary>
        internal void ClearSearchBox()
        {
            if (m_layerFilterMgr != null)
            {
                m_layerFilterMgr.Reset();
            }
            if (layerSearchBox != null)
            {
                layerSearchBox.ClearEditor();                
                layerSearchBox.ForeColor = Color.FromKnownColor(KnownColor.GrayText);                
            }
        }
             
        #endregion

        // Implements the manual sorting of items by columns.
        class ListViewColumnSorter : System.Collections.IComparer
        {
            int col;
            SortOrder order = SortOrder.Ascending;

            public int Compare(Object x, Object y)
            {
                string itemA = ((ListViewItem)x).SubItems[col].Text;
                string itemB = ((ListViewItem)y).SubItems[col].Text;
                int n;
                // Both cells are blank in the state column, so items are ordered by check state:
                // unchecked sorts before checked in ascending order, and equal states compare as
                // 0.
                if (0 == col && itemA.Length == 0 && itemB.Length == 0) //Sort State
                {
                    if (((ListViewItem)x).Checked == ((ListViewItem)y).Checked)
                    {
                        n = 0;
                    }
                    else if(((ListViewItem)x).Checked)
                    {
                        n = 1;
                    }
                    else
                    {
                        n = -1;
                    }
                }
                else
                {
                    // Any other column, or a state cell with text, is compared as layer names
                    // using Utils.LayerNameCompareNatural.
                    n = Autodesk.AutoCAD.Internal.Utils.LayerNameCompareNatural(itemA, itemB);
                }
                // Descending order flips the sign of the result, so the same comparison gives
                // either direction.
                if (order != SortOrder.Ascending)
                {
                    return -n;
                }
                return n;
            }

            public int SortColumn
            {
                set
                {
                    col = value;
                }
                get
                {
                    return col;
                }
            }

            public SortOrder Order
            {
                set
                {
                    order = value;
                }
                get
                {
                    return order;
                }
            }
        }

        /// <summary>
        /// A click on the column already sorted toggles the direction; a click on a different
        /// column sorts it ascending.
        /// </summary>
        private void layerListView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            if (e.Column == m_lvwColumnSorter.SortColumn)
            {
                if (m_lvwColumnSorter.Order == SortOrder.Ascending)
                {
                    m_lvwColumnSorter.Order = SortOrder.Descending;
                }
                else
                {
                    m_lvwColumnSorter.Order = SortOrder.Ascending;
                }
            }
            else
            {
                m_lvwColumnSorter.SortColumn = e.Column;
                m_lvwColumnSorter.Order = SortOrder.Ascending;
            }
            layerListView.Sort();
        }         
        
        /// <summary>
        /// The menu opens only when the underlay has layers, some rows are selected, and the
        /// right-click lands below the header; otherwise opening is cancelled.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            if (this.m_curUnderlayRef != null &&
                this.m_curUnderlayRef.LayerCollection != null &&
                this.m_curUnderlayRef.LayerCollection.Count > 0 &&
                this.layerListView.Columns.Count > 0 &&
                this.layerListView.SelectedItems.Count > 0)
            {
                Point pos = this.layerListView.PointToClient(Cursor.Position);                
                if (pos.Y > this.layerListView.HeaderHeight)
                {
                    e.Cancel = false;
                    return;
                }
            }
            e.Cancel = true;            
        }

        /// <summary>
        /// Setting Checked raises ItemCheck for each selected row, so each layer is switched on in
        /// the underlay through layerListView_ItemChecked.
        /// </summary>
        private void layersOnToolStripMenuItem_Click(object sender, EventArgs e)
        {   
            foreach (ListViewItem item in this.layerListView.SelectedItems)
            {
                item.Checked = true;
            }             
        }
      
        /// <summary>
        /// Like the On command, each unchecked row goes through layerListView_ItemChecked, which
        /// switches that layer off in the underlay.
        /// </summary>
        private void layersOffToolStripMenuItem_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in this.layerListView.SelectedItems)
            {
                item.Checked = false;
            }            
        }

        /// <summary>
        /// Applies one check change to the underlay at once, opening it for write, and records the
        /// change so Cancel can undo it.
        /// </summary>
        private void layerListView_ItemChecked(object sender, ItemCheckEventArgs e)
        {
            // Ignores the check events raised while UpdateLayersListView fills the list.
            if (m_bListViewChanged)
            {
                return;
            }
            if (this.m_curUnderlayRef != null)
            {
                bool applied = false;
                try
                {
                    m_curUnderlayRef.UpgradeOpen();
                    ListViewItem item = this.layerListView.Items[e.Index];
                    if (item != null)
                    {  
                        UnderlayLayerCollection lc = m_curUnderlayRef.LayerCollection;
                        int j = 0;
                        bool changeState;
                        // The list item holds only the name, so its position j in the collection
                        // is found by matching names; the first layer with that name is used.
                        foreach (UnderlayLayer layer in lc)
                        {
                            if (item.Name == layer.Name)
                            {                                
                                layer.State = e.NewValue == CheckState.Checked ? UnderlayLayerState.On : UnderlayLayerState.Off;
                                // The changed layer is assigned back at index j so the new state
                                // is stored in the collection.
                                lc[j] = layer;
                                changeState = m_curUnderlayRef.LayersChangeState[j];
                                // The flag is toggled, not set, so after an even number of changes
                                // it is false again and Commit(false) leaves that layer alone.
                                m_curUnderlayRef.LayersChangeState[j] = !changeState;
                                applied = true;
                                // Redraws the underlay and refreshes the screen so the drawing
                                // shows the change while the dialog is still open.
                                m_curUnderlayRef.UnderlayRef.Draw();
                                Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();
                                break;
                            }
                            j++;
                        }                        
                    }                   
                }
                catch
                {
                    // If the layer state was not applied before the exception, the checkbox keeps
                    // its old value so the list still matches the drawing.
                    if (!applied)
                    {
                        e.NewValue = e.CurrentValue;
                    }
                }
            }            
        }

        /// <summary>
        /// Places the "no layers" label over the list: centred horizontally and at half the list's
        /// height. For example, a 300-pixel list and a 200-pixel label give xShift 50; if the label
        /// is as wide as the list or wider, it is shrunk to the list width minus 5 and placed 5
        /// pixels in.
        /// </summary>
        private void UnderlayLayersDialog_Paint(object sender, PaintEventArgs e)
        {
            if (labelNoLayers.Visible)
            {
                int xShift = (layerListView.Width - labelNoLayers.Width) / 2;
                if (xShift <= 0)
                {
                    //Set the width of label to fit layerListView
                    labelNoLayers.Width = layerListView.Width - 5;
                    xShift = 5;
                }
                Point pt = layerListView.Location;
                labelNoLayers.Location = new Point(pt.X + xShift, pt.Y + layerListView.Height / 2);
            }
        }
       
        private void buttonOK_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// OK keeps the edits; any other result, such as Cancel or closing the window, rolls the
        /// edits back inside Commit. Both paths end the transaction.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            if (this.DialogResult == DialogResult.OK)
            {
                this.Commit(true);
            }
            else
            {
                this.Commit(false);
            }
            m_bDialogClosed = true;
            base.OnClosed(e);
        }

        /// <summary>
        /// Ends the dialog's transaction. With bCommit false it first flips back every layer whose
        /// change flag is true, in every listed underlay, and then commits anyway.
        /// </summary>
        private void Commit(bool bCommit)
        {
            if (m_activeTransaction != null)
            {
                if (!bCommit)
                {
                    for (int i = 0; i < comboBoxUnderlay.Items.Count; i++)
                    {
                        UnderlayRefInfoItem info = comboBoxUnderlay.Items[i] as UnderlayRefInfoItem;
                        if (info != null)
                        {
                            UnderlayLayerCollection lc = info.LayerCollection;
                            if (lc != null && lc.Count > 0)
                            {                                
                                List<bool> listChanged = info.LayersChangeState;
                                int j = 0;
                                foreach (UnderlayLayer layer in lc)
                                {
                                    // A true flag means the layer was toggled an odd number of
                                    // times, so one more flip restores it: a layer turned Off once
                                    // goes back to On, while one turned Off and then On again is
                                    // skipped.
                                    if (listChanged[j])
                                    {
                                        layer.State = layer.State == UnderlayLayerState.Off ? UnderlayLayerState.On : UnderlayLayerState.Off;
                                        lc[j] = layer;
                                    }
                                    j++;
                                }
                            }
                        }
                    }
                }
                m_activeTransaction.Commit();
                Autodesk.AutoCAD.ApplicationServices.Core.Application.UpdateScreen();
            }
        }

        private void buttonHelp_Click(object sender, System.EventArgs e)
        {
            m_helpProvider.InvokeHelp();
        }

        private void UnderlayLayersDialog_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            m_helpProvider.InvokeHelp();
        }

        /// <summary>
        /// Besides the designer components, disposes the dialog's transaction, the item wrappers in
        /// the combo box, the filter manager and the search box.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
                if (m_activeTransaction != null)
                {
                    m_activeTransaction.Dispose();
                }
                if (layerListView != null)
                {
                    layerListView.Clear();
                }
                if (comboBoxUnderlay != null && comboBoxUnderlay.Items.Count > 0)
                {
                    for (int i = 0; i < comboBoxUnderlay.Items.Count; i++)
                    {
                        UnderlayRefInfoItem info = comboBoxUnderlay.Items[i] as UnderlayRefInfoItem;
                        if (info != null)
                        {
                            info.Dispose();
                        }
                    }
                }               
                if (m_layerFilterMgr != null)
                {
                    m_layerFilterMgr.Dispose();
                }
                if (layerSearchBox != null)
                {
                    layerSearchBox.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Designer Generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonHelp;
        private LayerListView layerListView;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem layersOnToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem layersOffToolStripMenuItem;
        private Autodesk.AutoCAD.Internal.Forms.ExColumnHeader layerStateColumnHeader;
        private Autodesk.AutoCAD.Internal.Forms.ExColumnHeader layerNameColumnHeader;
        private System.Windows.Forms.Label labelSelectUnderlay;
        private System.Windows.Forms.Label labelRefName;
        private Autodesk.AutoCAD.Underlay.ToolTipComboBox comboBoxUnderlay;
        private Autodesk.AutoCAD.Internal.SearchBox layerSearchBox;
        private System.Windows.Forms.Label labelNoLayers;

        /// <summary>
        /// Creates and wires the controls; buttonCancel is the CancelButton with
        /// DialogResult.Cancel, so Escape or Cancel closes through OnClosed's rollback path.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UnderlayLayersDialog));
            buttonOK = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            buttonHelp = new System.Windows.Forms.Button();
            layerListView = new LayerListView();
            contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(components);
            layersOnToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            layersOffToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            imageList1 = new System.Windows.Forms.ImageList(components);
            layerStateColumnHeader = new Autodesk.AutoCAD.Internal.Forms.ExColumnHeader();
            layerNameColumnHeader = new Autodesk.AutoCAD.Internal.Forms.ExColumnHeader();
            labelSelectUnderlay = new System.Windows.Forms.Label();
            labelRefName = new System.Windows.Forms.Label();
            comboBoxUnderlay = new Autodesk.AutoCAD.Underlay.ToolTipComboBox();
            layerSearchBox = new Autodesk.AutoCAD.Internal.SearchBox();
            labelNoLayers = new System.Windows.Forms.Label();
            contextMenuStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(buttonOK, "buttonOK");
            buttonOK.Name = "buttonOK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new System.EventHandler(buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(buttonCancel, "buttonCancel");
            buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            buttonCancel.Name = "buttonCancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonHelp
            // 
            resources.ApplyResources(buttonHelp, "buttonHelp");
            buttonHelp.Name = "buttonHelp";
            buttonHelp.UseVisualStyleBackColor = true;
            buttonHelp.Click += new System.EventHandler(buttonHelp_Click);
            // 
            // layerListView
            // 
            resources.ApplyResources(layerListView, "layerListView");
            layerListView.CheckBoxes = true;
            layerListView.ContextMenuStrip = contextMenuStrip1;
            layerListView.DoubleClickActivation = false;
            layerListView.FullRowSelect = true;
            layerListView.HeaderContextMenu = null;
            layerListView.LastRightClickedColumn = -1;
            layerListView.Name = "layerListView";
            layerListView.ShowItemToolTips = true;
            layerListView.SortColumn = -1;
            layerListView.SortOnColumnClick = true;
            layerListView.StateImageList = imageList1;
            layerListView.UseCompatibleStateImageBehavior = false;
            layerListView.View = System.Windows.Forms.View.Details;
            layerListView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(layerListView_ColumnClick);
            // 
            // contextMenuStrip1
            // 
            contextMenuStrip1.DropShadowEnabled = false;
            contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { layersOnToolStripMenuItem, layersOffToolStripMenuItem });
            contextMenuStrip1.Name = "contextMenuStrip1";
            contextMenuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            contextMenuStrip1.ShowImageMargin = false;
            resources.ApplyResources(contextMenuStrip1, "contextMenuStrip1");
            contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(contextMenuStrip1_Opening);
            // 
            // layersOnToolStripMenuItem
            // 
            layersOnToolStripMenuItem.Name = "layersOnToolStripMenuItem";
            resources.ApplyResources(layersOnToolStripMenuItem, "layersOnToolStripMenuItem");
            layersOnToolStripMenuItem.Click += new System.EventHandler(layersOnToolStripMenuItem_Click);
            // 
            // layersOffToolStripMenuItem
            // 
            layersOffToolStripMenuItem.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            layersOffToolStripMenuItem.Name = "layersOffToolStripMenuItem";
            resources.ApplyResources(layersOffToolStripMenuItem, "layersOffToolStripMenuItem");
            layersOffToolStripMenuItem.Click += new System.EventHandler(layersOffToolStripMenuItem_Click);
            // 
            // imageList1
            // 
            imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList1.ImageStream");
            imageList1.TransparentColor = System.Drawing.Color.Transparent;
            imageList1.Images.SetKeyName(0, "icon1.ico");
            imageList1.Images.SetKeyName(1, "Icon2.ico");
            // 
            // layerStateColumnHeader
            // 
            layerStateColumnHeader.AllowCellEdit = false;
            resources.ApplyResources(layerStateColumnHeader, "layerStateColumnHeader");
            // 
            // layerNameColumnHeader
            // 
            layerNameColumnHeader.AllowCellEdit = false;
            resources.ApplyResources(layerNameColumnHeader, "layerNameColumnHeader");
            // 
            // labelSelectUnderlay
            // 
            resources.ApplyResources(labelSelectUnderlay, "labelSelectUnderlay");
            labelSelectUnderlay.Name = "labelSelectUnderlay";
            // 
            // labelRefName
            // 
            resources.ApplyResources(labelRefName, "labelRefName");
            labelRefName.Name = "labelRefName";
            // 
            // comboBoxUnderlay
            // 
            comboBoxUnderlay.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            comboBoxUnderlay.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            comboBoxUnderlay.FormattingEnabled = true;
            resources.ApplyResources(comboBoxUnderlay, "comboBoxUnderlay");
            comboBoxUnderlay.Name = "comboBoxUnderlay";
            comboBoxUnderlay.DrawItem += comboBoxUnderlay_DrawItem;
            comboBoxUnderlay.MeasureItem += comboBoxUnderlay_MeasureItem;
            comboBoxUnderlay.SelectedIndexChanged += comboBoxUnderlay_SelectedIndexChanged;
            comboBoxUnderlay.MouseHover += new System.EventHandler(comboBoxUnderlay_MouseHover);
            comboBoxUnderlay.MouseLeave += new System.EventHandler(comboBoxUnderlay_MouseLeave);            
            // 
            // layerSearchBox
            // 
            layerSearchBox.ForeColor = System.Drawing.SystemColors.GrayText;
            resources.ApplyResources(layerSearchBox, "layerSearchBox");
            layerSearchBox.Name = "layerSearchBox";
            layerSearchBox.TextChanged += new System.EventHandler(SearchBox_TextChanged);
            layerSearchBox.Notification = LocalResources.GetString("QuickFilterPrompt");
            layerSearchBox.DefaultText = "*";
            // 
            // labelNoLayers
            // 
            labelNoLayers.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(labelNoLayers, "labelNoLayers");
            labelNoLayers.Name = "labelNoLayers";
            // 
            // UnderlayLayersDialog
            // 
            AcceptButton = buttonOK;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            CancelButton = buttonCancel;
            Controls.Add(comboBoxUnderlay);            
            Controls.Add(layerSearchBox);
            Controls.Add(labelRefName);
            Controls.Add(labelSelectUnderlay);
            Controls.Add(labelNoLayers);
            Controls.Add(layerListView);
            Controls.Add(buttonHelp);
            Controls.Add(buttonCancel);
            Controls.Add(buttonOK);            
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "UnderlayLayersDialog";
            ShowInTaskbar = false;
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Load += UnderlayLayersDialog_Load;
            Paint += new System.Windows.Forms.PaintEventHandler(UnderlayLayersDialog_Paint);
            HelpRequested += new System.Windows.Forms.HelpEventHandler(UnderlayLayersDialog_HelpRequested);
            contextMenuStrip1.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion

        #region UnderlayItem

        /// <summary>
        /// Wraps one UnderlayReference for the combo box with its name and id, a file-type icon and
        /// per-layer filter and change flags; the flags are built on first use and have one entry
        /// per layer. The static icons and layout values are shared by every item.
        /// </summary>
        internal class UnderlayRefInfoItem : IComparable, IDisposable, IToolTipItem
        {
            private UnderlayReference _underlayRef;
            private Bitmap _fileIcon = null;
            private List<bool> _layersFilterState = null;
            public List<bool> _layersChangeState = null;
            private ValidateFileType.FileType _fileType = ValidateFileType.FileType.ekUnknow;
            private Size _iconSize = new Size();
            private bool _withSeparator;
            /// <summary>
            /// Loaded once when the type is first used and shared by every item, so no single item
            /// owns these bitmaps.
            /// </summary>
            private static Bitmap _dwfIcon = ((Icon)GlobalResources.GetObject("DWF_File_Icon")).ToBitmap();
            private static Bitmap _dgnIcon = ((Icon)GlobalResources.GetObject("DGN_File_Icon")).ToBitmap();
            private static Bitmap _pdfIcon = ((Icon)GlobalResources.GetObject("PDF_File_Icon")).ToBitmap();
            private static int _separatorHeight = 5;
            private static int _verticalPadding = 4;
            private static int _borderGap = 4;
            private static int _imageTextGap = 10;           

            #region constructor
            /// <summary>
            /// Only stores the reference and file type; icons, sizes and flag lists are worked out
            /// on first access.
            /// </summary>
            public UnderlayRefInfoItem(UnderlayReference underlayRef, ValidateFileType.FileType fileType)
            {
                _underlayRef = underlayRef;
                _fileType = fileType;
            }

            #endregion

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Clears only the filter-state list; the underlay reference and the shared icons are
            /// left alone.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_layersFilterState != null)
                    {
                        _layersFilterState.Clear();
                    }                    
                }                
            }

            #region public
            public UnderlayReference UnderlayRef
            {
                get
                {
                    return _underlayRef;
                }
            }

            public string Name
            {
                get
                {
                    return _underlayRef.Name;
                }
            }

            public ObjectId RefId
            {
                get
                {
                    return _underlayRef.Id;
                }
            }

            public UnderlayLayerCollection LayerCollection
            {
                get
                {
                    return _underlayRef.UnderlayLayerCollection;
                }
            }
              
            /// <summary>
            /// Built on first access with one true entry per layer, so a new underlay shows every
            /// layer until a filter runs; stays null when the underlay has no layers.
            /// </summary>
            public List<bool> LayersFilterState
            {
                get
                {
                    if (_layersFilterState == null)
                    {
                        UnderlayLayerCollection lc = _underlayRef.UnderlayLayerCollection;
                        if (null != lc && lc.Count > 0)
                        {
                            _layersFilterState = new List<bool>();
                            for (int i = 0; i < lc.Count; i++)
                            {
                                _layersFilterState.Add(true);
                            }
                        }
                    }
                    return _layersFilterState;
                }
            }

            /// <summary>
            /// Built on first access with one false entry per layer; ItemChecked toggles an entry
            /// on each edit and Commit(false) reverts the layers whose entry is true. Stays null
            /// when there are no layers.
            /// </summary>
            public List<bool> LayersChangeState
            {
                get
                {
                    if (_layersChangeState == null)
                    {
                        UnderlayLayerCollection lc = _underlayRef.UnderlayLayerCollection;
                        if (null != lc && lc.Count > 0)
                        {
                            _layersChangeState = new List<bool>();
                            for (int i = 0; i < lc.Count; i++)
                            {
                                _layersChangeState.Add(false);
                            }
                        }
                    }
                    return _layersChangeState;
                }
            }

            /// <summary>
            /// Picks the shared bitmap for DWF, DGN or PDF; any other file type gets no icon, and
            /// the lookup repeats on each call while the result is null.
            /// </summary>
            public System.Drawing.Bitmap FileIcon
            {
                get
                {
                    if (_fileIcon == null)
                    {
                        if (_fileType == ValidateFileType.FileType.ekDwf)
                        {
                            _fileIcon = _dwfIcon;
                        }
                        else if (_fileType == ValidateFileType.FileType.ekDgn)
                        {
                            _fileIcon = _dgnIcon;
                        }
                        else if (_fileType == ValidateFileType.FileType.ekPdf)
                        {
                            _fileIcon = _pdfIcon;
                        }
                    }
                    return _fileIcon;
                }
            }

            /// <summary>
            /// Cached from the icon the first time one exists; with no icon it stays an empty size,
            /// so rows and text start with no icon width.
            /// </summary>
            public Size IconSize
            {
                get
                {
                    if (_iconSize.IsEmpty && (FileIcon != null))
                    {
                        _iconSize = FileIcon.Size;
                    }
                    return _iconSize;
                }
            }
            public string ToolTipText { get; set; }
            public int Height { get; set; }

            /// <summary>
            /// Opens the underlay for write only if it is not already write-enabled, so it can be
            /// called before every edit.
            /// </summary>
            public void UpgradeOpen()
            {
                if (!_underlayRef.IsWriteEnabled)
                {
                    _underlayRef.UpgradeOpen();
                }
            }

            public override string ToString()
            {
                return Name;
            }
            #endregion

            #region Implementation of IComparable
            public bool WithSeparator //if WithSeparator is ture, this item has a separator
            {
                get
                {
                    return _withSeparator;
                }
                set
                {
                    _withSeparator = value;
                }
            }

            public static int SeparatorHeight
            {
                get
                {
                    return _separatorHeight;
                }
                set
                {
                    _separatorHeight = value;
                }
            }

            public static int VerticalPadding
            {
                get
                {
                    return _verticalPadding;
                }
                set
                {
                    _verticalPadding = value;
                }
            }

            public static int BorderGap
            {
                get
                {
                    return _borderGap;
                }
                set
                {
                    _borderGap = value;
                }
            }

            public static int ImageTextGap
            {
                get
                {
                    return _imageTextGap;
                }
                set
                {
                    _imageTextGap = value;
                }
            }

            /// <summary>
            /// Orders items by name using string.CompareTo; passing an object that is not an
            /// UnderlayRefInfoItem throws InvalidCastException from the cast.
            /// </summary>
            public int CompareTo(object obj)
            {
                UnderlayRefInfoItem info = (UnderlayRefInfoItem)obj;
                return Name.CompareTo(info.Name);
            }
            #endregion
        }

        #endregion

        #region LayerFilterManager

        /// <summary>
        /// Keeps the current quick-filter string and uses it to set each layer's filter flag on an
        /// UnderlayRefInfoItem.
        /// </summary>
        internal class LayerFilterManager : IDisposable
        {
            public LayerFilterManager()
            {

            }

            public void Dispose()
            {

            }

            public void Reset()
            {
                FilterString = null;                
            }

            public string FilterString { get; private set; }

            /// <summary>
            /// Returns true only when the new value differs from the stored string, which lets
            /// FilterLayers skip work when the text is unchanged.
            /// </summary>
            private bool InitFilterString(string value)
            {
                try
                {
                    if (this.FilterString != value)
                    {
                        this.FilterString = value;
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }

            /// <summary>
            /// Returns false, leaving the flags as they are, for a null item, an underlay with no
            /// layers, or an unchanged filter string; otherwise stores the string, recomputes every
            /// flag and returns true so the caller rebuilds the list.
            /// </summary>
            public bool FilterLayers(string filterString, UnderlayRefInfoItem underlayRef)
            {
                if (underlayRef == null)
                {
                    return false;
                }
                UnderlayLayerCollection layerCollection = underlayRef.LayerCollection;
                if (0 == layerCollection.Count || false == this.InitFilterString(filterString))
                {
                    return false;
                }
                List<bool> filterState = underlayRef.LayersFilterState;
                for (int j = 0; j < layerCollection.Count; j++)
                {
                    UnderlayLayer layer = layerCollection[j];
                    // Null layers keep their earlier flag.
                    if (null != layer)
                    {                        
                        filterState[j] = DoQuickFilter(layer);                        
                    }
                }
                return true;
            }

            /// <summary>
            /// An empty or null filter passes every layer; otherwise the layer name is matched
            /// against FilterString with Utils.WcMatchEx.
            /// </summary>
            private bool DoQuickFilter(UnderlayLayer layer)
            {
                if (String.IsNullOrEmpty(this.FilterString))
                {
                    return true;
                }
                return Autodesk.AutoCAD.Internal.Utils.WcMatchEx(layer.Name, this.FilterString, true);
            }
        }

        #endregion
    }
        #endregion
}
