using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Runtime;

[assembly: InternalsVisibleTo("Tests")]

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// The part's start: once loaded, the UI model follows the recorder (when the recorder is there).
    /// </summary>
    public class MacroRecorderUiApp : IExtensionApplication
    {
        public void Initialize()
        {
            UiServices services = UiServices.Instance();
            if (services != null) services.TreePanel = new RecorderTreeView(services);
        }

        public void Terminate()
        {
        }
    }
}
