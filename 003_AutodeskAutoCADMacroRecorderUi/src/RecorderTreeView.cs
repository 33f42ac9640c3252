using Autodesk.AutoCAD.EditorInput;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// The recorder panel's tree view. The panel of the CAD program draws the macro tree; here the view
    /// writes the tree of the display state that becomes current to the command line,
    /// brought up to date first.
    /// </summary>
    public class RecorderTreeView
    {
        private readonly UiServices m_services;

        internal RecorderTreeView(UiServices services)
        {
            m_services = services;
            services.StateChanged += OnStateChanged;
        }

        private void OnStateChanged(object sender, UiStateChangeEventArgs ea)
        {
            Editor ed = Application.DocumentManager.MdiActiveDocument?.Editor;
            if (ed == null) return;
            if (ea.NewState.Dirty) ea.NewState.Update();
            UiMacroNode root = ea.NewState.UiMacroNode;
            if (root == null)
            {
                ed.WriteMessage("[action recorder] (no macro)\n");
                return;
            }
            UIDocData docData = m_services.GetDocData();
            string kind = ReferenceEquals(ea.NewState, docData.RecordDisplayState) ? "recording"
                : ReferenceEquals(ea.NewState, docData.PlayDisplayState) ? "playback" : "idle";
            ed.WriteMessage("[action recorder: " + kind + "] " + (root.Label.Length == 0 ? "(new macro)" : root.Label) + "\n");
            foreach (IUiNode child in root.Children)
            {
                ed.WriteMessage("    " + child.Label + "\n");
            }
        }
    }
}
