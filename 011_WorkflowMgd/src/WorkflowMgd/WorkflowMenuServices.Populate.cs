using System.Collections.Generic;

using Autodesk.Windows;

using Autodesk.WorkflowCore;

namespace WorkflowMgd
{
  // The missing half of the partial WorkflowMenuServices: filling the workflow submenu.
  public partial class WorkflowMenuServices
  {
    /// <summary>
    /// Fills the submenu anew: one entry per available workflow (its CommandParameter the workflow), then the
    /// browser entry; every entry runs through a WorkflowCommandHandler.
    /// </summary>
    static private void PopulateWorkflowMenuItems(ApplicationMenuItem menuItem)
    {
      WorkflowCommandHandler handler = new WorkflowCommandHandler();
      menuItem.Items.Clear();
      foreach (Workflow workflow in Workflow.GetAvailableWorkflows())
      {
        menuItem.Items.Add(new ApplicationMenuItem { Id = workflow.Name, Text = workflow.Name, CommandParameter = workflow, CommandHandler = handler });
      }
      menuItem.Items.Add(new ApplicationMenuItem { Id = "AcSuitesWorkflowManager", Text = "Workflow Browser...", CommandHandler = handler });
    }
  }
}
