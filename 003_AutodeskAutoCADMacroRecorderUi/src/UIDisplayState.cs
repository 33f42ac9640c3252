using System;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// What the panel shows for one macro: its UI tree with the user's expanded and selected flags.
    /// NullState stands for "no macro shown".
    /// </summary>
    public class UIDisplayState : IDisposable
    {
        public static readonly UIDisplayState NullState = new UIDisplayState(null);

        private bool m_disposed;

        public UIDisplayState(UiMacroNode uiMacroNode)
        {
            UiMacroNode = uiMacroNode;
        }

        public UiMacroNode UiMacroNode { get; }

        /// <summary>True when the macro changed since the last Update.</summary>
        public bool Dirty
        {
            get { return !m_disposed && UiMacroNode != null && UiMacroNode.Stale; }
        }

        /// <summary>Refreshes the tree from the macro, numbers in the active drawing's units.</summary>
        public void Update()
        {
            if (m_disposed || UiMacroNode == null) return;
            UIDocData docData = UiServices.Instance()?.GetDocData();
            UiMacroNode.Refresh(docData != null ? docData.UnitVars : UnitVariables.FromSystem());
        }

        /// <summary>A state for another tree of the same macro, keeping this state's view flags.</summary>
        public UIDisplayState Clone(UiMacroNode uiMacroNode)
        {
            UIDisplayState clone = new UIDisplayState(uiMacroNode);
            if (uiMacroNode != null && UiMacroNode != null)
            {
                clone.Update();
                uiMacroNode.CopyViewState(UiMacroNode);
            }
            return clone;
        }

        public void Dispose()
        {
            if (this == NullState) return;
            m_disposed = true;
            UiMacroNode?.Children.Clear();
        }
    }
}
