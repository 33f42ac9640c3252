/*
 * Shows a modal picker of block parameter properties, and for properties tables also attribute
 * definitions, that are not yet columns of the table being edited. The constructor chosen fixes
 * the mode through mForLookupTable. RefreshParameterList rebuilds the list by reading the block's
 * evaluation graph in a short transaction, and the radio buttons call it again to switch between
 * input and output candidates. When the dialog closes with OK, the Closing handler turns the
 * selected rows into Columns or ItemDescriptions and then saves the window bounds, column widths
 * and radio choice. A timer-driven tooltip explains the two column headers, but only in
 * properties-table mode.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using System.Text;
using Autodesk.AutoCAD.Internal.Windows;
using Autodesk.Windows;
using Autodesk.Internal.Windows;

namespace Autodesk.AutoCAD.AuthoringEnvironment {
    /// <summary>
    /// Summary description for AddParameterDialog.
    /// </summary>
    class AddParameterDialog : System.Windows.Forms.Form {

        #region Constructors(2)
        // constructor to create the dialog for a lookup table
        public AddParameterDialog(LookupTable lookupTable) {
            // Lookup mode: only mLookupTable is set and mBlockTable stays null, so every later
            // branch must test mForLookupTable before touching either table.
            mLookupTable = lookupTable;
            mForLookupTable = true;

            // InitializeComponent must run first because it creates the controls that the help
            // provider and the refresh below use.
            InitializeComponent();

            mHelpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            mHelpProvider.HelpTopic = "AddParameterPropertiesDialog";
            mHelpProvider.Add(ParameterList, HIDC_ADDPARAMDIALOG_PARAMETERLIST);
            mHelpProvider.Add(AddInputPropBtn, HIDC_ADDPARAMDIALOG_ADDINPUTPROP);
            mHelpProvider.Add(AddOutputPropBtn, HIDC_ADDPARAMDIALOG_ADDOUTPUTPROP);
            mHelpProvider.Add(OkBtn, HIDOK);
            mHelpProvider.Add(CancelBtn, HIDCANCEL);
            mHelpProvider.Add(HelpBtn, HIDHELP);

            // mnLastSel is static, so the output choice saved by the last dialog closed with OK
            // carries over to this one. Checking the radio button fires its CheckedChanged
            // handler, which builds the list for that choice.
            if (mnLastSel != 0)
                AddOutputPropBtn.Checked = true;

            // Builds the list for whichever radio button is now checked; the designer checks
            // AddInputPropBtn by default.
            RefreshParameterList();

            OkBtn.Enabled = ParameterList.SelectedItems.Count > 0;
        }

        // constuctor to create the dialog for a properties table
        public AddParameterDialog(BlockPropertiesTable blockTable) {
            // Properties mode: only mBlockTable is set. The input and output radio buttons are
            // hidden below, so the list always comes from RefreshParameterListForPropertiesTable.
            mBlockTable = blockTable;
            mForLookupTable = false;
            
            InitializeComponent();
            
            mHelpProvider = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
            mHelpProvider.HelpTopic = "AddParameterPropertiesDialog";
            mHelpProvider.Add(ParameterList, HIDC_ADDPARAMDIALOG_PARAMETERLIST);
            mHelpProvider.Add(OkBtn, HIDOK);
            mHelpProvider.Add(CancelBtn, HIDCANCEL);
            mHelpProvider.Add(HelpBtn, HIDHELP);
           
            // The header tooltips are set up only in this mode; in lookup mode mToolTipTimer stays
            // null and no hover handlers are attached.
            InitializeColumnHeaderToolTip();
            
            if (mnLastSel != 0)
                AddOutputPropBtn.Checked = true;

            // Remove the radion buttons for input and output parameters
            groupBox1.Visible = false;
            AddInputPropBtn.Visible = false;
            AddOutputPropBtn.Visible = false;

            // Resize the list view to take the space of the buttons
            ParameterList.Height += groupBox1.Bottom - ParameterList.Bottom;
            
            RefreshParameterList();

            OkBtn.Enabled = ParameterList.SelectedItems.Count > 0;
        }
        #endregion

        #region Overrides(1)
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // components also owns the tooltip timer, which InitializeColumnHeaderToolTip creates
            // with this container, so disposing it stops and releases that timer.
            if (disposing) {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Custom Methods(5)
        /// <summary>
        /// Single entry point for rebuilding the list, called from both constructors and both radio
        /// button handlers; it dispatches on the mode fixed at construction.
        /// </summary>
        private void RefreshParameterList() {
            if (mForLookupTable) {
                RefreshParameterListForLookupTable();
            }
            else {
                RefreshParameterListForPropertiesTable();
            }
        }

        /// <summary>
        /// Lists the properties of graph nodes that can become new input or output columns of
        /// mLookupTable, depending on AddOutputPropBtn. Each row's Tag holds an ItemDescription
        /// with the node id, descriptor and object id, which the Closing handler later turns into a
        /// LookupColumn.
        /// </summary>
        private void RefreshParameterListForLookupTable() {
            this.ParameterList.Items.Clear();

            bool bOutput = this.AddOutputPropBtn.Checked;
            Type blockLookupParamType = typeof(BlockLookupParameter);
            BlockLookupAction action = null;

            // The graph is reached through the lookup action's owner, so the action must still
            // exist in the database when the list is rebuilt.
            using (Transaction trans = mLookupTable.LookupActionId.Database.TransactionManager.StartTransaction()) {
                action = (BlockLookupAction)trans.GetObject(mLookupTable.LookupActionId, OpenMode.ForRead);
                EvalGraph graph = (EvalGraph)trans.GetObject(action.OwnerId, OpenMode.ForRead);
                Array nodes = graph.GetAllNodes();

                // Node ids are uint values; every candidate is opened through the graph inside
                // this same transaction and disposed after its checks.
                foreach (uint nodeId in nodes) {
                    using (DBObject obj = graph.GetNode(nodeId, OpenMode.ForRead, trans)) {
                        BlockParameter blockParameter = obj as BlockParameter;
                        if (blockParameter == null)
                            continue;

                        AcAeNetServices.BlockParameterType blockParameterType = AcAeNetServices.GetBlockParameterType(blockParameter);
                        // The equality test admits only parameters whose type is exactly Input
                        // combined with Output; a parameter with either flag alone, or with any
                        // extra flag, is skipped.
                        if (blockParameterType != (AcAeNetServices.BlockParameterType.InputParameter | AcAeNetServices.BlockParameterType.OutputParameter))
                            continue;

						// Only lookup parameters can be outputs, and lookup parameters cannot be inputs
                        if ((bOutput && obj.GetType() != blockLookupParamType) || (!bOutput && obj.GetType() == blockLookupParamType))
                            continue;
						
						// An output candidate is dropped if any other lookup action in the graph
						// already has a column whose ConnectableId is this node, so one lookup
						// parameter feeds at most one lookup table.
						if (bOutput)
						{
							// Check whether this parameter is already in any of the lookup table
							bool bIsInAnyLookupTable = false;
							foreach (uint idForLookupTableCheck in nodes)
							{
								if (nodeId != idForLookupTableCheck)
								{
									using (DBObject lookuptableCheckForLookup = graph.GetNode(idForLookupTableCheck, OpenMode.ForRead, trans))
									{
										// The action being edited is skipped here; its own columns
										// are filtered per property further down by
										// ContainsColumn.
										if (lookuptableCheckForLookup.Id == mLookupTable.LookupActionId)
											continue;

										BlockLookupAction lookuptableToCheckForLookup = lookuptableCheckForLookup as BlockLookupAction;
										if (lookuptableToCheckForLookup == null || lookuptableCheckForLookup.Id == mLookupTable.LookupActionId)
											continue;

										Array names = null;
										LookupColumnDescriptorCollection cols = null;
										// GetLookupTable fills both arguments by reference; only
										// the column descriptors are used.
										lookuptableToCheckForLookup.GetLookupTable(ref names, ref cols);
										foreach (LookupColumnDescriptor colDesc in cols)
										{
											if (colDesc.ConnectableId == nodeId)
											{
												bIsInAnyLookupTable = true;
												break;
											}
										}
									}

									if (bIsInAnyLookupTable)
										break;
								}
							}
							if (bIsInAnyLookupTable)
								continue;
						}

                        BlockParameterPropertyDescriptorCollection descs = blockParameter.PropertyDescription;
                        foreach (BlockParameterPropertyDescriptor desc in descs) {
                            string strPropertyConnectionName = blockParameter.GetPropertyConnectionName(desc.PropertyName);
                            // Skips properties that already form a column of this lookup table,
                            // and properties with an empty connection name, since they have no
                            // connection name to match or connect on.
                            if (this.mLookupTable.ContainsColumn(nodeId, strPropertyConnectionName) || strPropertyConnectionName == "")
                                continue;

                            // An input candidate is dropped if a BlockPropertiesTable node
                            // elsewhere in the graph already has a column for this object and
                            // property name, so the same property is not driven by both tables.
                            if (!bOutput) {
                                bool bIsOutputInAnyOtherNode = false;
                                foreach (uint idIndependent in nodes) {
                                    if (nodeId != idIndependent) {
                                        using (DBObject lookuptable = graph.GetNode(idIndependent, OpenMode.ForRead, trans)) {
                                            BlockPropertiesTable table = lookuptable as BlockPropertiesTable;
                                            if (table != null && table.Columns.ContainsColumn(obj.Id, desc.PropertyName))
                                                bIsOutputInAnyOtherNode = true;
                                        }
                                        if (bIsOutputInAnyOtherNode)
                                            break;
                                    }
                                }

                                if (bIsOutputInAnyOtherNode)
                                    continue;
                            }

                            // Only real, 16-bit integer, 32-bit integer and text properties are
                            // offered; any other data type falls to default and the loop moves on
                            // to the next descriptor.
                            switch ((DwgDataType)desc.PropertyType) {
                            case DwgDataType.DwgReal:
                            case DwgDataType.DwgInt16:
                            case DwgDataType.DwgInt32:
                            case DwgDataType.DwgText:
                                break;
                            default:
                                continue;
                            }

                            string sParamName = blockParameter.Name;
                            // An unnamed parameter is shown and stored as the literal
                            // "<ParamName>" so the second column is never blank.
                            if (sParamName == "")
                                sParamName = "<ParamName>";
                            // The first column shows the property name, or the connection name
                            // when the property name is empty.
                            ListViewItem li = new ListViewItem(desc.PropertyName != "" ? desc.PropertyName : strPropertyConnectionName);
                            li.SubItems.Add(sParamName);
                            ItemDescription itemDescr;
                            itemDescr.mNodeId = nodeId;
                            itemDescr.msParamName = sParamName;
                            itemDescr.mPropDesc = desc;
                            itemDescr.mObjId = obj.Id;
                            li.Tag = itemDescr;
                            this.ParameterList.Items.Add(li);
                        }
                    }
                }
                // Every object here is only read; committing just ends the transaction.
                trans.Commit();
            }

            // Autoselect the first element
            if (this.ParameterList.Items.Count > 0) {
                this.ParameterList.Items[0].Selected = true;
                this.ParameterList.Focus();
            }

            OkBtn.Enabled = ParameterList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Builds the properties-table candidates in two passes: attribute definitions in the
        /// current space's block record, then parameter properties from the table's evaluation
        /// graph. Rows carry the object id in the Tag, plus the property name for parameters and
        /// null for attributes.
        /// </summary>
        private void RefreshParameterListForPropertiesTable() {
            this.ParameterList.Items.Clear();

            Type blockLookupType = typeof(BlockPropertiesTable);

            using (Transaction trans = mBlockTable.Database.TransactionManager.StartTransaction()) {
                // The attributes come from the database's current space, so the dialog must be
                // opened while the block being authored is that space.
                ObjectId blockId = mBlockTable.Database.CurrentSpaceId;
                BlockTableRecord blockTableRecord = trans.GetObject(blockId, OpenMode.ForRead) as BlockTableRecord;
                if (blockTableRecord != null) {
                    foreach (ObjectId objId in blockTableRecord) {
                        using (DBObject obj = trans.GetObject(objId, OpenMode.ForRead)) {
                            AttributeDefinition attDef = obj as AttributeDefinition;
                            if (null != attDef) {
                                // GetParameterInterface yields the attribute's parameter view; an
                                // attribute without one is not listed, and the using block
                                // releases the interface.
                                using (IParameter param = obj.GetParameterInterface(string.Empty, false)) {
                                    if (null == param)
                                        continue;

                                    // An attribute column is keyed by object id with a null
                                    // property name, the same pair stored in the Tag below with
                                    // msParamName null.
                                    if (mBlockTable.Columns.ContainsColumn(objId, null))
                                        continue;

                                    ListViewItem li = new ListViewItem(param.Name);
                                    // Attributes get a fixed localized type label in the second
                                    // column instead of a parameter type name.
                                    li.SubItems.Add(LocalResources.GetString("ParameterTypeAttribute"));
                                    ItemDescription itemDescr;
                                    itemDescr.mObjId = objId;
                                    itemDescr.msParamName = null;
                                    itemDescr.mNodeId = 0;
                                    itemDescr.mPropDesc = null;
                                    li.Tag = itemDescr;
                                    this.ParameterList.Items.Add(li);
                                }
                            }
                        }
                    }
                }

                // The properties table's owner is the evaluation graph whose nodes supply the
                // parameter candidates.
                EvalGraph graph = (EvalGraph)trans.GetObject(mBlockTable.OwnerId, OpenMode.ForRead);
                Array nodes = graph.GetAllNodes();
                foreach (uint nodeId in nodes) {
                    using (DBObject obj = graph.GetNode(nodeId, OpenMode.ForRead, trans)) {
                        BlockParameter blockParameter = obj as BlockParameter;
                        if (null == blockParameter)
                            continue;

                        // Ignore lookuptables
                        if (obj.GetType() == blockLookupType)
                            continue;

                        // Ignore lookuptables no matter it is the independent one or the dependent other one
                        DBObject blockLookuptable = graph.GetNode(nodeId, OpenMode.ForRead, trans);
                        // Lookup parameters are never offered as properties-table columns,
                        // whatever their role in a lookup table.
                        BlockLookupParameter blockLookupParameter = blockLookuptable as BlockLookupParameter;
                        if (blockLookupParameter != null)
                            continue;

                        // Check whether every parameter is used in a block lookup table in any dependent node
                        if (IsUsedInAnyLookupTable(graph, nodes, nodeId, trans))
                            continue;

                        BlockParameterPropertyDescriptorCollection descs = blockParameter.PropertyDescription;
                        foreach (BlockParameterPropertyDescriptor desc in descs) {
                            string strPropertyConnectionName = blockParameter.GetPropertyConnectionName(desc.PropertyName);
                            // Here the existing-column test uses the parameter's object id and
                            // property name, the same pair stored in the Tag below.
                            if (this.mBlockTable.Columns.ContainsColumn(blockParameter.Id, desc.PropertyName) || strPropertyConnectionName == "")
                                continue;

                            switch ((DwgDataType)desc.PropertyType) {
                            case DwgDataType.DwgReal:
                            case DwgDataType.DwgInt16:
                            case DwgDataType.DwgInt32:
                            case DwgDataType.DwgText:
                                break;
                            default:
                                continue;
                            }

                            // The second column shows a localized parameter type name rather than
                            // the parameter's own name.
                            string sParamTypeName = GetBlockParameterTypeName(blockParameter);

                            ListViewItem li = new ListViewItem(desc.PropertyName != "" ? desc.PropertyName : strPropertyConnectionName);
                            li.SubItems.Add(sParamTypeName);
                            ItemDescription itemDescr;
                            itemDescr.mObjId = obj.Id;
                            // For parameters msParamName holds the property name, not the
                            // parameter name, and mNodeId and mPropDesc are left empty because
                            // properties-table items are identified by object id and property
                            // name.
                            itemDescr.msParamName = desc.PropertyName;
                            itemDescr.mNodeId = 0;
                            itemDescr.mPropDesc = null;
                            li.Tag = itemDescr;
                            this.ParameterList.Items.Add(li);
                        }
                    }
                }
                trans.Commit();
            }

            // Autoselect the first element
            if (this.ParameterList.Items.Count > 0) {
                this.ParameterList.Items[0].Selected = true;
                this.ParameterList.Focus();
            }

            OkBtn.Enabled = ParameterList.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Chooses a display label: if the UserDefinedPositionParameter flag is set, the resource
        /// "BlockParameterType." plus the enum's ToString text; otherwise the resource for the user
        /// parameter type, except for UserDistInvisible. If no resource is found or the type was
        /// skipped, it falls back to the parameter's Name.
        /// </summary>
        private string GetBlockParameterTypeName(BlockParameter parameter) {
            string sParamName = null;
            AcAeNetServices.BlockParameterType blockParameterType = AcAeNetServices.GetBlockParameterType(parameter);
            if ((blockParameterType & AcAeNetServices.BlockParameterType.UserDefinedPositionParameter) != 0) {
                sParamName = LocalResources.GetString("BlockParameterType." + blockParameterType.ToString());
            }
            else {
                AcAeNetServices.UserParameterType userParameterType = AcAeNetServices.GetUserParameterType(parameter);
                if (userParameterType != AcAeNetServices.UserParameterType.UserDistInvisible) {
                    sParamName = LocalResources.GetString("UserParameterType." + userParameterType.ToString());
                }
            }

            // Covers both a missing resource string and the UserDistInvisible case, where
            // sParamName is still null.
            if (String.IsNullOrEmpty(sParamName))
                sParamName = parameter.Name;

            return sParamName;
        }

        /// <summary>
        /// Returns true when some other node is a lookup action that has at least one output column
        /// and whose columns include one with ConnectableId equal to nodeId. The matching column
        /// may be an input or an output column; the output check only decides which actions are
        /// searched. An empty node array returns false.
        /// </summary>
        private static bool IsUsedInAnyLookupTable(EvalGraph graph, Array nodes, uint nodeId, Transaction trans) {
            foreach (uint idForProps in nodes) {
                if (nodeId != idForProps) {
                    using (DBObject lookuptableCheckForProps = graph.GetNode(idForProps, OpenMode.ForRead, trans)) {
                        BlockLookupAction lookuptable = lookuptableCheckForProps as BlockLookupAction;
                        if (lookuptable == null)
                            continue;

                        // Check whether this dependent node has an output parameter
                        // at all as it would otherwise not need us to check further for it
                        Array names = null;
                        LookupColumnDescriptorCollection cols = null;
                        lookuptable.GetLookupTable(ref names, ref cols);

                        bool bHasAnyOutputParameter = false;
                        // First pass: actions without any output column are skipped before their
                        // columns are scanned for nodeId.
                        foreach (LookupColumnDescriptor colDesc in cols) {
                            if (colDesc.IsOutputColumn) {
                                bHasAnyOutputParameter = true;
                                break;
                            }
                        }
                        if (!bHasAnyOutputParameter)
                            continue;

                        // It has at least one output parameter, 
                        // so check if our parameter is one of it.
                        foreach (LookupColumnDescriptor colDesc in cols) {
                            if (colDesc.ConnectableId == nodeId)
                                return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Writes to HKCU under the profile key, then Dialogs, then AddParameterDialog. The
        /// rectangle is stored as "left,top,width,height", e.g. "100,200,400,300", alongside the
        /// comma-joined column widths. It is called only when the dialog closes with OK, so
        /// cancelling keeps the previous settings and radio choice.
        /// </summary>
        private void SaveSettings() {
            try {
                string sPath = Util.GetProfileKey();
                sPath += "\\";
                sPath += RegistryKeys.Dialogs;
                sPath += "\\";
                sPath += msRegistryKeyName;
                RegistryKey myRegKey = Registry.CurrentUser;
                // CreateSubKey opens the key or creates it, so the first save on a new profile
                // does not fail on a missing key.
                using (RegistryKey dlgRegKey = myRegKey.CreateSubKey(sPath)) {
                    string data = string.Format("{0},{1},{2},{3}", this.DesktopBounds.Left, this.DesktopBounds.Top, this.DesktopBounds.Width, this.DesktopBounds.Height);
                    dlgRegKey.SetValue(RegistryKeys.DialogRectangle, data);
                    dlgRegKey.SetValue(RegistryKeys.ColumnWidths, GetColumnWidths());
                }

                // Stores the radio choice in the static field only, so it lasts for the process
                // and is not written to the registry; 1 means output, 0 means input.
                mnLastSel = this.AddOutputPropBtn.Checked ? 1 : 0;

            } catch (System.Security.SecurityException)
            {
                // user only influenced key, let throw.
                throw;
            }
        }

        /// <summary>
        /// Runs from the Load handler, after the constructor has built the list, and reapplies the
        /// saved bounds and column widths. A missing key means defaults are kept.
        /// </summary>
        private void RestoreSettings() {
            try {
                string sPath = Util.GetProfileKey();
                sPath += "\\";
                sPath += RegistryKeys.Dialogs;
                sPath += "\\";
                sPath += msRegistryKeyName;
                RegistryKey myRegKey = Registry.CurrentUser;
                using (RegistryKey dlgRegKey = myRegKey.OpenSubKey(sPath)) {
                if( null == dlgRegKey )
                    return;

                string sRect = (string)dlgRegKey.GetValue(RegistryKeys.DialogRectangle, "");
                if( null != sRect && sRect != "") {
                    string[] rect = sRect.Split(',');
                    // Bounds are applied only when the stored text splits into exactly four parts;
                    // any other count leaves the designer's position and size.
                    if( 4 == rect.Length)
                        this.DesktopBounds = new System.Drawing.Rectangle(
                            Convert.ToInt32( rect[0] ),
                            Convert.ToInt32( rect[1] ),
                            Convert.ToInt32( rect[2] ),
                            Convert.ToInt32( rect[3] )
                            );
                }

                string sWidths = (string)dlgRegKey.GetValue(RegistryKeys.ColumnWidths, "");
                // Widths are applied only if something was stored; SetColumnWidths handles the
                // parsing.
                if( sWidths.Length > 0 )
                    this.SetColumnWidths( sWidths );
                }

            } catch (System.Security.SecurityException )
            {
                // user only influenced key, let throw.
                throw;
            }
        }

        /// <summary>
        /// Joins the current widths in column order, PropertyName first, e.g. widths 120 and 80
        /// give "120,80"; with no columns it returns an empty string.
        /// </summary>
        public string GetColumnWidths()
        {
            if( this.ParameterList.Columns.Count < 1 )
                return "";
            string result = "";
            foreach( ColumnHeader col in this.ParameterList.Columns )
            {
                if( result.Length > 0 )
                    result += ",";
                result += col.Width.ToString();
            }
            return result;
        }

        /// <summary>
        /// Applies widths by position in the order GetColumnWidths wrote them. Surplus entries are
        /// ignored, missing ones leave later columns as they are, and an empty entry skips its
        /// column, e.g. ",90" keeps the first width and sets the second to 90.
        /// </summary>
        public void SetColumnWidths(string sWidths)
        {
            if( this.ParameterList.Columns.Count < 1 ||
                sWidths.Length < 1 )
                return;

            string[] widths = sWidths.Split(',');
            int n=0;
            foreach( ColumnHeader col in this.ParameterList.Columns )
            {
                if( n >= widths.Length )
                    break;
                string w = widths[n++];
                if( w.Length < 1 )
                    continue;
                col.Width = Convert.ToInt32( w );
            }
        }
        #endregion

        #region Event Handlers(9)
        /// <summary>
        /// Restoring at Load rather than in the constructor lets saved bounds override the
        /// designer's start position and size.
        /// </summary>
        private void AddParameterDialog_Load(object sender, System.EventArgs e) {
            RestoreSettings();
        }

        /// <summary>
        /// Switching radio buttons rebuilds the list, which also clears the current selection and
        /// reselects the first row.
        /// </summary>
        private void AddInputPropBtn_CheckedChanged(object sender, EventArgs e) {
            RefreshParameterList();
        }

        private void AddOutputPropBtn_CheckedChanged(object sender, EventArgs e) {
            RefreshParameterList();
        }

        // returns the columns that the user chose to create, or null 
        // if the user canceled out of the dialog.
        public LookupColumnCollection Columns {
            get {
                return mColumns;
            }
        }

        // returns the items that the user chose to add, or null 
        // if the user canceled out of the dialog.
        public ItemDescription[] ItemDescriptions {
            get {
                return mItems;
            }
        }

        /// <summary>
        /// Keeps OK usable only while at least one row is selected; the refresh methods set the
        /// same state after each rebuild.
        /// </summary>
        private void ParameterList_SelectedIndexChanged(object sender, System.EventArgs e) {
            OkBtn.Enabled = ParameterList.SelectedItems.Count > 0;
        }

        private void HelpBtn_Click(object sender, System.EventArgs e) {
            this.mHelpProvider.InvokeHelp();
        }

        /// <summary>
        /// A double-click accepts at once when a row is selected; Close then runs the Closing
        /// handler, which collects the results just as the OK button does.
        /// </summary>
        private void ParameterList_DoubleClick(object sender, System.EventArgs e) {
            if (ParameterList.SelectedItems.Count > 0) {
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        /// <summary>
        /// Sort order: the first click on a column sorts ascending, another click on the same
        /// ascending column switches to descending, and a click on a different column starts
        /// ascending again. The comparer is created once and reused across clicks.
        /// </summary>
        private void ParameterList_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e) {
            if (mListViewItemSorter == null)
                mListViewItemSorter = new ListViewItemComparer();

            if (mListViewItemSorter.ColumnIndex == e.Column &&
                mListViewItemSorter.SortOrder == SortOrder.Ascending)
                mListViewItemSorter.SortOrder = SortOrder.Descending;
            else
                mListViewItemSorter.SortOrder = SortOrder.Ascending;

            mListViewItemSorter.ColumnIndex = e.Column;

            // Assigning ListViewItemSorter makes the ListView sort right away, so Sort is needed
            // only on later clicks, once the comparer is already in place.
            if (this.ParameterList.ListViewItemSorter == null)
                this.ParameterList.ListViewItemSorter = mListViewItemSorter;
            else
                this.ParameterList.Sort();
        }

        private void AddParameterDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Results are built only for OK with a selection; on Cancel, or OK with nothing
            // selected, Columns and ItemDescriptions stay null and no settings are saved.
            if (DialogResult == DialogResult.OK) {
                if (this.ParameterList.SelectedItems.Count < 1)
                    return;
                if (mForLookupTable) {
                    // Every new lookup column takes its input or output role from the radio button
                    // at closing time, and each is tied to the lookup action being edited.
                    bool bOutput = this.AddOutputPropBtn.Checked;
                    mColumns = new LookupColumnCollection();
                    foreach (ListViewItem li in ParameterList.SelectedItems) {
                        ItemDescription itemDescr = (ItemDescription)li.Tag;
                        LookupColumn col = new LookupColumn(itemDescr.mNodeId, itemDescr.mPropDesc, bOutput, this.mLookupTable.LookupActionId);
                        mColumns.Add(col);
                    }
                }
                else {
                    // In properties mode the Tag structs are copied as they are, in selection
                    // order, for the caller to turn into columns.
                    mItems = new ItemDescription[ParameterList.SelectedIndices.Count];
                    for (int n = 0; n < mItems.Length; n++)
                        mItems[n] = (ItemDescription)ParameterList.SelectedItems[n].Tag;
                }

                // Saving here instead of in Load or on Cancel means only accepted sessions update
                // the stored bounds, widths and radio choice.
                SaveSettings();
            }
        }

        /// <summary>
        /// Wired to the list, all buttons and both radio buttons so plain F1 opens the same help as
        /// the Help button; with Shift, Ctrl or Alt held the key passes through.
        /// </summary>
        private void KeyDownForHelp(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.F1 && e.Modifiers == 0) {
                this.HelpBtn_Click(sender, e);
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Hover tooltips for the column headers are driven by a 500 ms polling timer. Mouse events
        /// on the form, the list and the label start polling when the cursor is over the header
        /// band and stop it when it is not. Temporary owner drawing captures the border and header
        /// sizes that the hit tests need.
        /// </summary>
        private void InitializeColumnHeaderToolTip()
        {
            if (components == null)
            components = new System.ComponentModel.Container();

            // Creating the timer in components ties its lifetime to the form's Dispose.
            mToolTipTimer = new System.Windows.Forms.Timer(this.components);
            mToolTipTimer.Interval = 500;
            mToolTipTimer.Tick += new EventHandler(mToolTipTimer_Tick);

            // leaveHandler runs on MouseLeave and starts tracking when the cursor is now over the
            // header band; enterHandler runs on MouseEnter and stops tracking if it was active.
            EventHandler leaveHandler = delegate { if( ColumnHeaderOwnsCursor ) ColumnHeaderEnter(); };
            EventHandler enterHandler = delegate { if( mbColumnHeaderOwns ) ColumnHeaderLeave(); };
            this.MouseLeave+= leaveHandler;
            this.MouseEnter+= enterHandler;
            ParameterList.MouseLeave+= leaveHandler;
            ParameterList.MouseEnter+= enterHandler;
            label1.MouseLeave += leaveHandler;
            label1.MouseEnter += enterHandler;

            // This is an extreme use of hide-&-seek just to get the size of the ListView border
            ParameterList.OwnerDraw = true;
            // Owner drawing is enabled only until the first header is painted; the handler below
            // measures and then turns it off.
            ParameterList.DrawColumnHeader += new DrawListViewColumnHeaderEventHandler(ParameterList_DrawColumnHeader);
        }

        /// <summary>
        /// Runs once, on the first header paint. The border is half the gap between outer size and
        /// client size, e.g. bounds 300x200 with client 296x196 give a border of 2 on each axis. It
        /// then unhooks itself, which works because a new delegate for the same method and target
        /// compares equal.
        /// </summary>
        private void ParameterList_DrawColumnHeader(Object sender, DrawListViewColumnHeaderEventArgs e)
        {
            Size delta = ParameterList.Bounds.Size - ParameterList.ClientSize;
            mnListViewBorderX = delta.Width/2;
            mnListViewBorderY = delta.Height/2;
            mnColumnHeaderHeight = e.Bounds.Height;

            ParameterList.OwnerDraw = false;
            ParameterList.DrawColumnHeader -= new DrawListViewColumnHeaderEventHandler(ParameterList_DrawColumnHeader);
        }

        private bool ColumnHeaderOwnsCursor
        {
            get
            {
                // The cursor is mapped to form client coordinates, the same space as
                // ParameterList.Bounds.
                Point ptCursor = this.PointToClient(Cursor.Position);
                Rectangle rtList = ParameterList.Bounds;
                // The band runs from the list's top edge down by the header height plus the
                // border, e.g. a list at y=40 with a 20-pixel header and a 2-pixel border covers
                // 40 to 61. Before the first header paint both values are 0, so the band has no
                // height and never contains the cursor.
                rtList.Height = mnColumnHeaderHeight + mnListViewBorderX;
                return rtList.Contains(ptCursor);
            }
        }

        /// <summary>
        /// Starts polling; the tooltip itself appears on a later tick, not at once.
        /// </summary>
        private void ColumnHeaderEnter()
        {
            mbColumnHeaderOwns = true;
            mToolTipTimer.Start();
        }
        
        private void ColumnHeaderLeave()
        {
            mbColumnHeaderOwns = false;
            // Clearing the current source makes the tooltip show again when the cursor comes back
            // to the same column.
            mCurToolTipSource = null;
            mToolTipTimer.Stop();
            if( mTooltip != null )
                mTooltip.Close();
        }

        /// <summary>
        /// On each tick, tracking stops if the cursor has left the band; otherwise the column under
        /// the cursor is found and a tooltip is shown only when that column differs from the last
        /// tick, so it is not reopened every 500 ms.
        /// </summary>
        private void mToolTipTimer_Tick(object sender, EventArgs e)
        {
            if (!ColumnHeaderOwnsCursor)
            {
                ColumnHeaderLeave();
                return;
            }

            Point ptCursor = ParameterList.PointToClient(Cursor.Position);
            // Subtracting the border turns list client x into header x. The hit test assumes
            // PropertyName is the first column, which matches the order given to Columns.AddRange.
            ptCursor.X -= mnListViewBorderX;
            ColumnHeader newToolTipSource = null;
            // With widths 120 and 80, x=130 gives 130-120=10, which is under 80, so ParameterName;
            // x=210 is past both columns and gives no source.
            if (ptCursor.X < PropertyName.Width)
                newToolTipSource = PropertyName;
            else if (ptCursor.X - PropertyName.Width < ParameterName.Width)
                newToolTipSource = ParameterName;

            // Over the empty header area past the last column, any open tooltip is closed.
            if( newToolTipSource == null )
            {
                if( mTooltip != null )
                    mTooltip.Close();
            }
            else if( (object)newToolTipSource != (object)mCurToolTipSource )
            {
                // One tooltip instance is created on first use and reused, changing only its
                // content.
                if( mTooltip == null )
                    mTooltip = new Autodesk.Internal.Windows.ToolTip();
                mTooltip.Content= LocalResources.GetString((object)newToolTipSource == (object)PropertyName ? "PropertyName.ToolTip" : "ParameterName.ToolTip");
                mTooltip.Show();
            }

            mCurToolTipSource = newToolTipSource;
        }
        #endregion

        #region Public Data(2)
        /// <summary>
        /// Help context ids that the constructors register for each control with the help provider.
        /// </summary>
        static string HIDC_ADDPARAMDIALOG_PARAMETERLIST = "HIDC_ADDPARAMDIALOG_PARAMETERLIST";
        static string HIDC_ADDPARAMDIALOG_ADDINPUTPROP = "HIDC_ADDPARAMDIALOG_ADDINPUTPROP";
        static string HIDC_ADDPARAMDIALOG_ADDOUTPUTPROP = "HIDC_ADDPARAMDIALOG_ADDOUTPUTPROP";
        static string HIDOK = "HIDOK";
        static string HIDCANCEL = "HIDCANCEL";
        static string HIDHELP = "HIDHELP";

        /// <summary>
        /// Per-row data kept in ListViewItem.Tag. Lookup mode fills all four fields; properties
        /// mode uses mObjId plus msParamName, which holds the property name for parameters and null
        /// for attributes.
        /// </summary>
        internal struct ItemDescription {
            public uint mNodeId;
            public string msParamName;
            public BlockParameterPropertyDescriptor mPropDesc;
            public ObjectId mObjId;
        }
        #endregion

        #region Private Data(8)
        /// <summary>
        /// 1 when the output radio button was checked at the last OK close, 0 otherwise; static, so
        /// all instances in the process share it.
        /// </summary>
        private static int mnLastSel = 0;

        // this is the name used in the registry to store settings
        private const string msRegistryKeyName = "AddParameterDialog";

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListView ParameterList;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button HelpBtn;
        private System.Windows.Forms.Button OkBtn;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton AddInputPropBtn;
        private System.Windows.Forms.ColumnHeader ParameterName;
        private System.Windows.Forms.ColumnHeader PropertyName;
        private Autodesk.AutoCAD.Internal.Forms.HelpProvider mHelpProvider;
        private System.Windows.Forms.RadioButton AddOutputPropBtn;

        // this field holds the comparer for the list of block actions in
        // the properties table
        private ListViewItemComparer mListViewItemSorter;
        /// <summary>
        /// Set only by the Closing handler in lookup mode; ItemDescriptions is its properties-mode
        /// counterpart.
        /// </summary>
        private LookupColumnCollection mColumns;
        private ItemDescription[] mItems;
        private LookupTable mLookupTable;
        BlockPropertiesTable mBlockTable;
        /// <summary>
        /// Chosen by the constructor and never changed; it selects both the refresh routine and the
        /// result the Closing handler builds.
        /// </summary>
        private readonly bool mForLookupTable;

        private System.Windows.Forms.Timer mToolTipTimer;
        /// <summary>
        /// Border sizes and header height are filled by the one-time header paint and stay 0 until
        /// then.
        /// </summary>
        private int mnListViewBorderX;
        private int mnListViewBorderY;
        private int mnColumnHeaderHeight;
        /// <summary>
        /// True between ColumnHeaderEnter and ColumnHeaderLeave; enterHandler checks it to decide
        /// whether tracking must stop.
        /// </summary>
        private bool mbColumnHeaderOwns;
        private Autodesk.Internal.Windows.ToolTip mTooltip;
        /// <summary>
        /// The column whose tooltip was last shown; null while the cursor is past both columns or
        /// after tracking stops.
        /// </summary>
        ColumnHeader mCurToolTipSource;
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AddParameterDialog));
            this.label1 = new System.Windows.Forms.Label();
            this.ParameterList = new System.Windows.Forms.ListView();
            this.ParameterName = new System.Windows.Forms.ColumnHeader();
            this.PropertyName = new System.Windows.Forms.ColumnHeader();
            this.OkBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.HelpBtn = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.AddOutputPropBtn = new System.Windows.Forms.RadioButton();
            this.AddInputPropBtn = new System.Windows.Forms.RadioButton();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AccessibleDescription = resources.GetString("label1.AccessibleDescription");
            this.label1.AccessibleName = resources.GetString("label1.AccessibleName");
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("label1.Anchor")));
            this.label1.AutoSize = ((bool)(resources.GetObject("label1.AutoSize")));
            this.label1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("label1.Dock")));
            this.label1.Enabled = ((bool)(resources.GetObject("label1.Enabled")));
            this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.label1.Font = ((System.Drawing.Font)(resources.GetObject("label1.Font")));
            this.label1.Image = ((System.Drawing.Image)(resources.GetObject("label1.Image")));
            this.label1.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.ImageAlign")));
            this.label1.ImageIndex = ((int)(resources.GetObject("label1.ImageIndex")));
            this.label1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("label1.ImeMode")));
            this.label1.Location = ((System.Drawing.Point)(resources.GetObject("label1.Location")));
            this.label1.Name = "label1";
            this.label1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("label1.RightToLeft")));
            this.label1.Size = ((System.Drawing.Size)(resources.GetObject("label1.Size")));
            this.label1.TabIndex = ((int)(resources.GetObject("label1.TabIndex")));
            this.label1.Text = resources.GetString("label1.Text");
            this.label1.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("label1.TextAlign")));
            this.label1.Visible = ((bool)(resources.GetObject("label1.Visible")));
            // 
            // ParameterList
            // 
            this.ParameterList.AccessibleDescription = resources.GetString("ParameterList.AccessibleDescription");
            this.ParameterList.AccessibleName = resources.GetString("ParameterList.AccessibleName");
            this.ParameterList.Alignment = ((System.Windows.Forms.ListViewAlignment)(resources.GetObject("ParameterList.Alignment")));
            this.ParameterList.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("ParameterList.Anchor")));
            this.ParameterList.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("ParameterList.BackgroundImage")));
            this.ParameterList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
                this.PropertyName,
                this.ParameterName});
            this.ParameterList.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("ParameterList.Dock")));
            this.ParameterList.Enabled = ((bool)(resources.GetObject("ParameterList.Enabled")));
            this.ParameterList.Font = ((System.Drawing.Font)(resources.GetObject("ParameterList.Font")));
            this.ParameterList.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("ParameterList.ImeMode")));
            this.ParameterList.LabelWrap = ((bool)(resources.GetObject("ParameterList.LabelWrap")));
            this.ParameterList.Location = ((System.Drawing.Point)(resources.GetObject("ParameterList.Location")));
            this.ParameterList.Name = "ParameterList";
            this.ParameterList.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("ParameterList.RightToLeft")));
            this.ParameterList.Size = ((System.Drawing.Size)(resources.GetObject("ParameterList.Size")));
            this.ParameterList.TabIndex = ((int)(resources.GetObject("ParameterList.TabIndex")));
            this.ParameterList.Text = resources.GetString("ParameterList.Text");
            this.ParameterList.View = System.Windows.Forms.View.Details;
            this.ParameterList.Visible = ((bool)(resources.GetObject("ParameterList.Visible")));
            this.ParameterList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownForHelp);
            this.ParameterList.DoubleClick += new System.EventHandler(this.ParameterList_DoubleClick);
            this.ParameterList.SelectedIndexChanged += new System.EventHandler(this.ParameterList_SelectedIndexChanged);
            this.ParameterList.FullRowSelect = ((bool)(resources.GetObject("ParameterList.FullRowSelect")));
            this.ParameterList.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ParameterList_ColumnClick);
            // 
            // ParameterName
            // 
            this.ParameterName.Text = resources.GetString("ParameterName.Text");
            this.ParameterName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("ParameterName.TextAlign")));
            this.ParameterName.Width = ((int)(resources.GetObject("ParameterName.Width")));
            // 
            // PropertyName
            // 
            this.PropertyName.Text = resources.GetString("PropertyName.Text");
            this.PropertyName.TextAlign = ((System.Windows.Forms.HorizontalAlignment)(resources.GetObject("PropertyName.TextAlign")));
            this.PropertyName.Width = ((int)(resources.GetObject("PropertyName.Width")));
            // 
            // OkBtn
            // 
            this.OkBtn.AccessibleDescription = resources.GetString("OkBtn.AccessibleDescription");
            this.OkBtn.AccessibleName = resources.GetString("OkBtn.AccessibleName");
            this.OkBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("OkBtn.Anchor")));
            this.OkBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("OkBtn.BackgroundImage")));
            this.OkBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.OkBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("OkBtn.Dock")));
            this.OkBtn.Enabled = ((bool)(resources.GetObject("OkBtn.Enabled")));
            this.OkBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("OkBtn.FlatStyle")));
            this.OkBtn.Font = ((System.Drawing.Font)(resources.GetObject("OkBtn.Font")));
            this.OkBtn.Image = ((System.Drawing.Image)(resources.GetObject("OkBtn.Image")));
            this.OkBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("OkBtn.ImageAlign")));
            this.OkBtn.ImageIndex = ((int)(resources.GetObject("OkBtn.ImageIndex")));
            this.OkBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("OkBtn.ImeMode")));
            this.OkBtn.Location = ((System.Drawing.Point)(resources.GetObject("OkBtn.Location")));
            this.OkBtn.Name = "OkBtn";
            this.OkBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("OkBtn.RightToLeft")));
            this.OkBtn.Size = ((System.Drawing.Size)(resources.GetObject("OkBtn.Size")));
            this.OkBtn.TabIndex = ((int)(resources.GetObject("OkBtn.TabIndex")));
            this.OkBtn.Text = resources.GetString("OkBtn.Text");
            this.OkBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("OkBtn.TextAlign")));
            this.OkBtn.Visible = ((bool)(resources.GetObject("OkBtn.Visible")));
            this.OkBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownForHelp);
            // 
            // CancelBtn
            // 
            this.CancelBtn.AccessibleDescription = resources.GetString("CancelBtn.AccessibleDescription");
            this.CancelBtn.AccessibleName = resources.GetString("CancelBtn.AccessibleName");
            this.CancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("CancelBtn.Anchor")));
            this.CancelBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("CancelBtn.BackgroundImage")));
            this.CancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.CancelBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("CancelBtn.Dock")));
            this.CancelBtn.Enabled = ((bool)(resources.GetObject("CancelBtn.Enabled")));
            this.CancelBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("CancelBtn.FlatStyle")));
            this.CancelBtn.Font = ((System.Drawing.Font)(resources.GetObject("CancelBtn.Font")));
            this.CancelBtn.Image = ((System.Drawing.Image)(resources.GetObject("CancelBtn.Image")));
            this.CancelBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("CancelBtn.ImageAlign")));
            this.CancelBtn.ImageIndex = ((int)(resources.GetObject("CancelBtn.ImageIndex")));
            this.CancelBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("CancelBtn.ImeMode")));
            this.CancelBtn.Location = ((System.Drawing.Point)(resources.GetObject("CancelBtn.Location")));
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("CancelBtn.RightToLeft")));
            this.CancelBtn.Size = ((System.Drawing.Size)(resources.GetObject("CancelBtn.Size")));
            this.CancelBtn.TabIndex = ((int)(resources.GetObject("CancelBtn.TabIndex")));
            this.CancelBtn.Text = resources.GetString("CancelBtn.Text");
            this.CancelBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("CancelBtn.TextAlign")));
            this.CancelBtn.Visible = ((bool)(resources.GetObject("CancelBtn.Visible")));
            this.CancelBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownForHelp);
            // 
            // HelpBtn
            // 
            this.HelpBtn.AccessibleDescription = resources.GetString("HelpBtn.AccessibleDescription");
            this.HelpBtn.AccessibleName = resources.GetString("HelpBtn.AccessibleName");
            this.HelpBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("HelpBtn.Anchor")));
            this.HelpBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("HelpBtn.BackgroundImage")));
            this.HelpBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("HelpBtn.Dock")));
            this.HelpBtn.Enabled = ((bool)(resources.GetObject("HelpBtn.Enabled")));
            this.HelpBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("HelpBtn.FlatStyle")));
            this.HelpBtn.Font = ((System.Drawing.Font)(resources.GetObject("HelpBtn.Font")));
            this.HelpBtn.Image = ((System.Drawing.Image)(resources.GetObject("HelpBtn.Image")));
            this.HelpBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("HelpBtn.ImageAlign")));
            this.HelpBtn.ImageIndex = ((int)(resources.GetObject("HelpBtn.ImageIndex")));
            this.HelpBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("HelpBtn.ImeMode")));
            this.HelpBtn.Location = ((System.Drawing.Point)(resources.GetObject("HelpBtn.Location")));
            this.HelpBtn.Name = "HelpBtn";
            this.HelpBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("HelpBtn.RightToLeft")));
            this.HelpBtn.Size = ((System.Drawing.Size)(resources.GetObject("HelpBtn.Size")));
            this.HelpBtn.TabIndex = ((int)(resources.GetObject("HelpBtn.TabIndex")));
            this.HelpBtn.Text = resources.GetString("HelpBtn.Text");
            this.HelpBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("HelpBtn.TextAlign")));
            this.HelpBtn.Visible = ((bool)(resources.GetObject("HelpBtn.Visible")));
            this.HelpBtn.Click += new System.EventHandler(this.HelpBtn_Click);
            this.HelpBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownForHelp);
            // 
            // groupBox1
            // 
            this.groupBox1.AccessibleDescription = resources.GetString("groupBox1.AccessibleDescription");
            this.groupBox1.AccessibleName = resources.GetString("groupBox1.AccessibleName");
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("groupBox1.Anchor")));
            this.groupBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("groupBox1.BackgroundImage")));
            this.groupBox1.Controls.Add(this.AddOutputPropBtn);
            this.groupBox1.Controls.Add(this.AddInputPropBtn);
            this.groupBox1.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("groupBox1.Dock")));
            this.groupBox1.Enabled = ((bool)(resources.GetObject("groupBox1.Enabled")));
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.groupBox1.Font = ((System.Drawing.Font)(resources.GetObject("groupBox1.Font")));
            this.groupBox1.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("groupBox1.ImeMode")));
            this.groupBox1.Location = ((System.Drawing.Point)(resources.GetObject("groupBox1.Location")));
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("groupBox1.RightToLeft")));
            this.groupBox1.Size = ((System.Drawing.Size)(resources.GetObject("groupBox1.Size")));
            this.groupBox1.TabIndex = ((int)(resources.GetObject("groupBox1.TabIndex")));
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = resources.GetString("groupBox1.Text");
            this.groupBox1.Visible = ((bool)(resources.GetObject("groupBox1.Visible")));
            // 
            // AddOutputPropBtn
            // 
            this.AddOutputPropBtn.AccessibleDescription = resources.GetString("AddOutputPropBtn.AccessibleDescription");
            this.AddOutputPropBtn.AccessibleName = resources.GetString("AddOutputPropBtn.AccessibleName");
            this.AddOutputPropBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("AddOutputPropBtn.Anchor")));
            this.AddOutputPropBtn.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("AddOutputPropBtn.Appearance")));
            this.AddOutputPropBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("AddOutputPropBtn.BackgroundImage")));
            this.AddOutputPropBtn.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AddOutputPropBtn.CheckAlign")));
            this.AddOutputPropBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("AddOutputPropBtn.Dock")));
            this.AddOutputPropBtn.Enabled = ((bool)(resources.GetObject("AddOutputPropBtn.Enabled")));
            this.AddOutputPropBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("AddOutputPropBtn.FlatStyle")));
            this.AddOutputPropBtn.Font = ((System.Drawing.Font)(resources.GetObject("AddOutputPropBtn.Font")));
            this.AddOutputPropBtn.Image = ((System.Drawing.Image)(resources.GetObject("AddOutputPropBtn.Image")));
            this.AddOutputPropBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AddOutputPropBtn.ImageAlign")));
            this.AddOutputPropBtn.ImageIndex = ((int)(resources.GetObject("AddOutputPropBtn.ImageIndex")));
            this.AddOutputPropBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("AddOutputPropBtn.ImeMode")));
            this.AddOutputPropBtn.Location = ((System.Drawing.Point)(resources.GetObject("AddOutputPropBtn.Location")));
            this.AddOutputPropBtn.Name = "AddOutputPropBtn";
            this.AddOutputPropBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("AddOutputPropBtn.RightToLeft")));
            this.AddOutputPropBtn.Size = ((System.Drawing.Size)(resources.GetObject("AddOutputPropBtn.Size")));
            this.AddOutputPropBtn.TabIndex = ((int)(resources.GetObject("AddOutputPropBtn.TabIndex")));
            this.AddOutputPropBtn.Text = resources.GetString("AddOutputPropBtn.Text");
            this.AddOutputPropBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AddOutputPropBtn.TextAlign")));
            this.AddOutputPropBtn.Visible = ((bool)(resources.GetObject("AddOutputPropBtn.Visible")));
            this.AddOutputPropBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownForHelp);
            this.AddOutputPropBtn.CheckedChanged += new System.EventHandler(this.AddOutputPropBtn_CheckedChanged);
            // 
            // AddInputPropBtn
            // 
            this.AddInputPropBtn.AccessibleDescription = resources.GetString("AddInputPropBtn.AccessibleDescription");
            this.AddInputPropBtn.AccessibleName = resources.GetString("AddInputPropBtn.AccessibleName");
            this.AddInputPropBtn.Anchor = ((System.Windows.Forms.AnchorStyles)(resources.GetObject("AddInputPropBtn.Anchor")));
            this.AddInputPropBtn.Appearance = ((System.Windows.Forms.Appearance)(resources.GetObject("AddInputPropBtn.Appearance")));
            this.AddInputPropBtn.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("AddInputPropBtn.BackgroundImage")));
            this.AddInputPropBtn.CheckAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AddInputPropBtn.CheckAlign")));
            this.AddInputPropBtn.Checked = true;
            this.AddInputPropBtn.Dock = ((System.Windows.Forms.DockStyle)(resources.GetObject("AddInputPropBtn.Dock")));
            this.AddInputPropBtn.Enabled = ((bool)(resources.GetObject("AddInputPropBtn.Enabled")));
            this.AddInputPropBtn.FlatStyle = ((System.Windows.Forms.FlatStyle)(resources.GetObject("AddInputPropBtn.FlatStyle")));
            this.AddInputPropBtn.Font = ((System.Drawing.Font)(resources.GetObject("AddInputPropBtn.Font")));
            this.AddInputPropBtn.Image = ((System.Drawing.Image)(resources.GetObject("AddInputPropBtn.Image")));
            this.AddInputPropBtn.ImageAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AddInputPropBtn.ImageAlign")));
            this.AddInputPropBtn.ImageIndex = ((int)(resources.GetObject("AddInputPropBtn.ImageIndex")));
            this.AddInputPropBtn.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("AddInputPropBtn.ImeMode")));
            this.AddInputPropBtn.Location = ((System.Drawing.Point)(resources.GetObject("AddInputPropBtn.Location")));
            this.AddInputPropBtn.Name = "AddInputPropBtn";
            this.AddInputPropBtn.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("AddInputPropBtn.RightToLeft")));
            this.AddInputPropBtn.Size = ((System.Drawing.Size)(resources.GetObject("AddInputPropBtn.Size")));
            this.AddInputPropBtn.TabIndex = ((int)(resources.GetObject("AddInputPropBtn.TabIndex")));
            this.AddInputPropBtn.TabStop = true;
            this.AddInputPropBtn.Text = resources.GetString("AddInputPropBtn.Text");
            this.AddInputPropBtn.TextAlign = ((System.Drawing.ContentAlignment)(resources.GetObject("AddInputPropBtn.TextAlign")));
            this.AddInputPropBtn.Visible = ((bool)(resources.GetObject("AddInputPropBtn.Visible")));
            this.AddInputPropBtn.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDownForHelp);
            this.AddInputPropBtn.CheckedChanged += new System.EventHandler(this.AddInputPropBtn_CheckedChanged);
            // 
            // AddParameterDialog
            // 
            this.AcceptButton = this.OkBtn;
            this.AccessibleDescription = resources.GetString("$this.AccessibleDescription");
            this.AccessibleName = resources.GetString("$this.AccessibleName");
            this.AutoScaleBaseSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScaleBaseSize")));
            this.AutoScroll = ((bool)(resources.GetObject("$this.AutoScroll")));
            this.AutoScrollMargin = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMargin")));
            this.AutoScrollMinSize = ((System.Drawing.Size)(resources.GetObject("$this.AutoScrollMinSize")));
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.CancelButton = this.CancelBtn;
            this.ClientSize = ((System.Drawing.Size)(resources.GetObject("$this.ClientSize")));
            this.Controls.Add(this.OkBtn);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.HelpBtn);
            this.Controls.Add(this.ParameterList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Enabled = ((bool)(resources.GetObject("$this.Enabled")));
            this.Font = ((System.Drawing.Font)(resources.GetObject("$this.Font")));
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.ImeMode = ((System.Windows.Forms.ImeMode)(resources.GetObject("$this.ImeMode")));
            this.Location = ((System.Drawing.Point)(resources.GetObject("$this.Location")));
            this.MaximizeBox = false;
            this.MaximumSize = ((System.Drawing.Size)(resources.GetObject("$this.MaximumSize")));
            this.MinimizeBox = false;
            this.MinimumSize = ((System.Drawing.Size)(resources.GetObject("$this.MinimumSize")));
            this.Name = msRegistryKeyName;
            this.RightToLeft = ((System.Windows.Forms.RightToLeft)(resources.GetObject("$this.RightToLeft")));
            this.ShowInTaskbar = false;
            this.StartPosition = ((System.Windows.Forms.FormStartPosition)(resources.GetObject("$this.StartPosition")));
            this.Text = resources.GetString("$this.Text");
            this.Closing += new System.ComponentModel.CancelEventHandler(this.AddParameterDialog_Closing);
            this.Load += new System.EventHandler(this.AddParameterDialog_Load);
            this.groupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
