using System.Collections.ObjectModel;
using System.ComponentModel;
using Autodesk.AutoCAD.MacroRecorder;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// Makes the UI node for a recorder node: a macro (the tree's root) or one recorded command.
    /// </summary>
    public class UiNodeMap
    {
        public IUiNode CreateUiNode(INode node)
        {
            IMacroNode macro = node as IMacroNode;
            if (macro != null) return new UiMacroNode(macro);
            CommandNode command = node as CommandNode;
            if (command != null) return new UiCommandNode(command);
            return null;
        }
    }

    /// <summary>
    /// What the two UI node kinds share: the tree links, the view flags and change notification.
    /// </summary>
    public abstract class UiNode : IUiNode
    {
        private string m_label;
        private bool m_expanded;
        private bool m_selected;

        protected UiNode(INode node)
        {
            INode = node;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IUiNode Parent { get; set; }
        public ObservableCollection<IUiNode> Children { get; } = new ObservableCollection<IUiNode>();
        public string Label { get { return m_label; } set { m_label = value; Notify("Label"); } }
        public abstract string Description { get; }
        public string ExtendedToolTip { get; set; }
        public string ItalicExtendedToolTip { get; set; }
        public object Icon { get { return null; } }
        public object OverlayIcon { get { return null; } }
        public bool Paused { get { return false; } }
        public bool Expanded { get { return m_expanded; } set { m_expanded = value; Notify("Expanded"); } }
        public bool Selected { get { return m_selected; } set { m_selected = value; Notify("Selected"); } }
        public INode INode { get; }
        public virtual bool CanInsertUserMessage { get { return false; } }
        public virtual bool CanRequestUserInput { get { return false; } }
        public virtual bool CanInsertBasePoint { get { return false; } }

        // The panel builds its own menu; the model adds no items.
        public void PopulateContextMenu(ref System.Windows.Controls.ContextMenu contextMenu)
        {
        }

        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The root of a macro's tree: labelled with the macro's name, one child per recorded command.
    /// </summary>
    public class UiMacroNode : UiNode
    {
        public UiMacroNode(IMacroNode macro) : base(macro)
        {
        }

        private IMacroNode Macro { get { return (IMacroNode)INode; } }

        public override string Description { get { return Macro.Name; } }

        /// <summary>True when the recorder's macro changed since the tree was last refreshed.</summary>
        internal bool Stale
        {
            get { return Label != Macro.Name || Children.Count != Macro.Children.Count; }
        }

        /// <summary>Brings the tree up to date with the macro, values in the given units.</summary>
        internal void Refresh(UnitVariables units)
        {
            Label = Macro.Name;
            while (Children.Count > Macro.Children.Count) Children.RemoveAt(Children.Count - 1);
            for (int i = Children.Count; i < Macro.Children.Count; i++)
            {
                IUiNode child = UiServices.NodeMap.CreateUiNode(Macro.Children[i]);
                child.Parent = this;
                Children.Add(child);
            }
            foreach (IUiNode child in Children)
            {
                (child as UiCommandNode)?.Refresh(units);
            }
        }

        /// <summary>Takes over the expanded and selected flags of another tree of the same macro.</summary>
        internal void CopyViewState(UiMacroNode other)
        {
            Expanded = other.Expanded;
            Selected = other.Selected;
            for (int i = 0; i < Children.Count && i < other.Children.Count; i++)
            {
                Children[i].Expanded = other.Children[i].Expanded;
                Children[i].Selected = other.Children[i].Selected;
            }
        }
    }

    /// <summary>
    /// One recorded command: its name and the input it was given, numbers shown in the drawing's units.
    /// </summary>
    public class UiCommandNode : UiNode
    {
        public UiCommandNode(CommandNode command) : base(command)
        {
        }

        private CommandNode Command { get { return (CommandNode)INode; } }

        public override string Description { get { return string.Join(" ", Command.Inputs); } }
        public override bool CanInsertUserMessage { get { return true; } }
        public override bool CanRequestUserInput { get { return Command.Inputs.Count > 0; } }
        public override bool CanInsertBasePoint { get { return true; } }

        internal void Refresh(UnitVariables units)
        {
            string label = Command.CommandName;
            foreach (string input in Command.Inputs)
            {
                label += " " + units.FormatInput(input);
            }
            Label = label;
        }
    }
}
