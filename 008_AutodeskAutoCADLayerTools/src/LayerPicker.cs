// Written for the build: the layer-choosing dialog that LayerToolsUtils, LayerDeleteMergeCommand and
// CopyToLayerCmd open was not in the sources. Only the members those callers use are here.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Resources;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.LayerTools
{
    /// <summary>
    /// Lists the drawing's layers (read through the caller's transaction) and returns the chosen
    /// names. Barred layers are left out of the list; a typed new layer is created in the caller's
    /// transaction when creation is allowed, so it is kept only if the caller commits.
    /// </summary>
    public class LayerPicker : Form
    {
        /// <summary>
        /// The caller's open transaction: FillList and CreateLayer read the layer table through it,
        /// and a new layer is added in it, so the caller must keep it open until the dialog has
        /// closed.
        /// </summary>
        private readonly Transaction m_trans;
        private readonly ResourceManager m_rm = new ResourceManager(typeof(LayerPicker));
        private readonly Label m_hint = new Label();
        private readonly ListBox m_list = new ListBox();
        private readonly TextBox m_newName = new TextBox();
        private readonly Button m_newButton = new Button();
        private readonly Label m_error = new Label();
        private readonly Button m_ok = new Button();
        /// <summary>
        /// Stays empty until Accept runs, and Accept replaces its whole content, so after Cancel it
        /// holds nothing new.
        /// </summary>
        private readonly StringCollection m_selected = new StringCollection();
        private bool m_allowCreation;
        private bool m_disableSpecial;
        /// <summary>
        /// Layer names to leave out of the list; null means none are left out.
        /// </summary>
        private StringCollection m_mergeNames;

        public LayerPicker(Transaction t)
        {
            m_trans = t;
            Text = m_rm.GetString("ID_TITLE");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new System.Drawing.Size(300, 330);

            m_hint.Name = "Label_Hint";
            m_hint.SetBounds(10, 8, 280, 18);
            m_list.Name = "ListBox_Layers";
            m_list.SetBounds(10, 28, 280, 190);
            // A double-click on empty space does nothing: Accept runs only when a row is selected.
            m_list.DoubleClick += (s, e) => { if (m_list.SelectedItems.Count > 0) Accept(); };

            m_newName.Name = "TextBox_NewLayer";
            m_newName.SetBounds(10, 226, 190, 22);
            m_newButton.Name = "Button_NewLayer";
            m_newButton.Text = m_rm.GetString("ID_NEW_LAYER");
            m_newButton.SetBounds(206, 225, 84, 24);
            m_newButton.Click += (s, e) => CreateLayer();
            m_error.Name = "Label_Error";
            m_error.SetBounds(10, 254, 280, 32);
            m_error.ForeColor = System.Drawing.Color.DarkRed;
            // The new-layer controls stay hidden here and are shown in OnLoad, because
            // AllowLayerCreation is set only after construction.
            m_newName.Visible = m_newButton.Visible = false;

            m_ok.Name = "Button_OK";
            m_ok.Text = m_rm.GetString("ID_OK");
            m_ok.SetBounds(46, 294, 75, 26);
            // The OK button has no DialogResult of its own, so the form closes only when Accept
            // finds a selection and sets DialogResult.
            m_ok.Click += (s, e) => Accept();
            Button cancel = new Button();
            cancel.Name = "Button_Cancel";
            cancel.Text = m_rm.GetString("ID_CANCEL");
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(130, 294, 75, 26);
            Button help = new Button();
            help.Name = "Button_Help";
            help.Text = m_rm.GetString("ID_HELP");
            help.SetBounds(214, 294, 75, 26);
            help.Click += (s, e) =>
            {
                Autodesk.AutoCAD.Internal.Forms.HelpProvider hp = new Autodesk.AutoCAD.Internal.Forms.HelpProvider();
                hp.HelpTopic = HelpTopic;
                hp.InvokeHelp();
            };
            CancelButton = cancel;
            Controls.AddRange(new Control[] { m_hint, m_list, m_newName, m_newButton, m_error, m_ok, cancel, help });
        }

        /// <summary>
        /// These setters only store values; OnLoad and FillList read them, so callers must set them
        /// before showing the dialog.
        /// </summary>
        public string Title { set { Text = value; } }
        public string Hint { set { m_hint.Text = value; } }
        public string HelpTopic { get; set; }
        public SelectionMode SelectionMode { set { m_list.SelectionMode = value; } }
        public bool AllowLayerCreation { set { m_allowCreation = value; } }
        /// <summary>The picker is choosing layers to delete: its OK button says so.</summary>
        public bool AllowLayerDeletion { set { m_ok.Text = m_rm.GetString(value ? "ID_DELETE" : "ID_OK"); } }
        public bool Disable0andCurrentAndLockedLayers { set { m_disableSpecial = value; } }
        public StringCollection MergeLayersNames { set { m_mergeNames = value; } }
        public StringCollection SelectedLayers { get { return m_selected; } }

        protected override void OnLoad(EventArgs e)
        {
            // Runs after the caller's setters, so m_allowCreation and the filters already hold
            // their final values when the list is built.
            m_newName.Visible = m_newButton.Visible = m_allowCreation;
            FillList();
            base.OnLoad(e);
        }

        private Database Db
        {
            get { return Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database; }
        }

        private void FillList()
        {
            // The current layer name is read as text, so it can be compared by name with each
            // layer record below.
            string clayer = Convert.ToString(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("CLAYER"));
            List<string> names = new List<string>();
            LayerTable lt = (LayerTable)m_trans.GetObject(Db.LayerTableId, OpenMode.ForRead);
            foreach (ObjectId id in lt)
            {
                // Erased records can still be listed in the table, so they are skipped before
                // being opened.
                if (id.IsErased)
                    continue;
                LayerTableRecord ltr = (LayerTableRecord)m_trans.GetObject(id, OpenMode.ForRead);
                string name = ltr.Name;
                // Layers of external references ('|' names) and hidden layers are never offered.
                if (name.IndexOf('|') != -1 || ltr.IsHidden)
                    continue;
                // "0" must match exactly, while the current layer matches in any case; for
                // example, with CLAYER "Walls" a layer "WALLS" is left out.
                if (m_disableSpecial && (name == "0" || string.Compare(name, clayer, true) == 0 || ltr.IsLocked))
                    continue;
                // StringCollection.Contains is case-sensitive, so a merge name that differs only
                // in case does not hide the layer.
                if (m_mergeNames != null && m_mergeNames.Contains(name))
                    continue;
                names.Add(name);
            }
            names.Sort(new LayerNameCompare());
            // The list is cleared first, so calling FillList again rebuilds it rather than adding
            // duplicates.
            m_list.Items.Clear();
            foreach (string n in names)
                m_list.Items.Add(n);
        }

        private void CreateLayer()
        {
            // Leading and trailing spaces are trimmed, so a name typed as only spaces becomes
            // empty and fails the Name assignment below.
            string name = m_newName.Text.Trim();
            LayerTableRecord ltr = new LayerTableRecord();
            try
            {
                // Setting Name checks the name; an empty name or one with invalid characters
                // throws, and the record, which belongs to no database yet, is disposed.
                ltr.Name = name;
            }
            catch (System.Exception)
            {
                // An empty name gives the spaces-only message and any other failure the
                // invalid-characters message.
                m_error.Text = m_rm.GetString(name.Length == 0 ? "ID_SPACES_ONLY" : "ID_INVALID_CHARS");
                ltr.Dispose();
                return;
            }
            m_error.Text = "";
            LayerTable lt = (LayerTable)m_trans.GetObject(Db.LayerTableId, OpenMode.ForRead);
            if (!lt.Has(name))
            {
                lt.UpgradeOpen();
                // The layer table is opened for write only when a layer is actually added; the new
                // name is appended at the end of the list, not sorted into place.
                lt.Add(ltr);
                m_trans.AddNewlyCreatedDBObject(ltr, true);
                m_list.Items.Add(name);
            }
            else
            {
                // The unused record belongs to no database, so it is disposed here.
                ltr.Dispose();
                // An existing layer of that name (any case) is simply chosen.
                foreach (object item in m_list.Items)
                    if (string.Compare((string)item, name, true) == 0)
                        name = (string)item;
            }
            m_newName.Text = "";
            m_list.ClearSelected();
            // If the existing layer was filtered out of the list (for example a locked one),
            // IndexOf gives -1 and nothing ends up selected.
            int index = m_list.Items.IndexOf(name);
            if (index >= 0)
                m_list.SetSelected(index, true);
        }

        private void Accept()
        {
            if (m_list.SelectedItems.Count == 0)
                return;
            // Cleared first, so a second Accept never keeps names from an earlier one.
            m_selected.Clear();
            foreach (object item in m_list.SelectedItems)
                m_selected.Add((string)item);
            // Setting DialogResult on a modal form closes it and returns OK to ShowDialog.
            DialogResult = DialogResult.OK;
        }
    }
}
