using Autodesk.AutoCAD.Runtime;

using Autodesk.Windows;

namespace WorkflowMgd
{
  /// <summary>
  /// Start of the part: puts the workflow entry into the application menu; opening it fills its submenu
  /// (WorkflowMenuServices hooks the menu's SubMenuOpening).
  /// </summary>
  public class WorkflowApplication : IExtensionApplication
  {
    public void Initialize()
    {
      ComponentManager.ApplicationMenu.Items.Add(new ApplicationMenuItem { Id = "AcSuitesWorkflows", Text = "Workflows" });
      WorkflowMenuServices.Initialize();
    }

    public void Terminate()
    {
    }
  }
}
