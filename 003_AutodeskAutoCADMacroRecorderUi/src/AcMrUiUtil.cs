using System.Linq;
using Autodesk.Windows;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// The action recorder's ribbon panel: finding it, showing it, its animation (which mode it shows)
    /// and locking it while the user may not touch it.
    /// </summary>
    public static class AcMrUiUtil
    {
        private const string PanelId = "ACTIONRECORDER";

        /// <summary>The mode the panel's animation shows.</summary>
        public static RecordingMode AnimationMode { get; private set; }

        /// <summary>The recorder's panel on the ribbon, or null when the ribbon has none.</summary>
        public static RibbonPanel GetActionRecorderPanel()
        {
            RibbonControl ribbon = ComponentManager.Ribbon;
            if (ribbon == null) return null;
            return ribbon.Tabs.SelectMany(t => t.Panels).FirstOrDefault(p => p.Id == PanelId);
        }

        /// <summary>Makes the panel visible and brings its tab to the front.</summary>
        public static void ShowRecorderPanel(RecordingMode mode)
        {
            RibbonPanel panel = GetActionRecorderPanel();
            if (panel == null) return;
            panel.IsVisible = true;
            ComponentManager.Ribbon.ActiveTab = panel.Tab;
        }

        public static void StartRecorderPanelAnimation(RecordingMode mode)
        {
            AnimationMode = mode;
        }

        public static void LockActionRecorderUi()
        {
            RibbonPanel panel = GetActionRecorderPanel();
            if (panel != null) panel.IsEnabled = false;
        }

        public static void UnlockActionRecorderUi()
        {
            RibbonPanel panel = GetActionRecorderPanel();
            if (panel != null) panel.IsEnabled = true;
        }
    }
}
