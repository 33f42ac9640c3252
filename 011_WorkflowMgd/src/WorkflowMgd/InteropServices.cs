using Autodesk.AutoCAD.ApplicationServices;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

using Autodesk.AutoCAD.Windows;
using WinForms = System.Windows.Forms;

using Autodesk.AutoCAD.Interop;
using Autodesk.AutoCAD.Interop.Common;

using Autodesk.WorkflowCore;

namespace WorkflowMgd
{
  /// <summary>
  /// Menu services call ShowWorkflowBrowser and ExecuteWorkflow on this class; keep those names
  /// stable.
  /// </summary>
  class InteropServices
  {
    /// <summary>
    /// Opens the workflow browser; the workflow chosen there runs as from the menu.
    /// </summary>
    static public void ShowWorkflowBrowser()
    {
      using (WorkflowBrowser browser = new WorkflowBrowser(Workflow.GetAvailableWorkflows()))
      {
        if (Acad.ShowModalDialog(browser) == WinForms.DialogResult.OK && browser.SelectedWorkflow != null)
          ExecuteWorkflow(browser.SelectedWorkflow);
      }
    }

    /// <summary>
    /// Runs the workflow's commands in the current document, once the running command has ended.
    /// </summary>
    static public void ExecuteWorkflow(Workflow workflow)
    {
      Document doc = Acad.DocumentManager.MdiActiveDocument;
      if (workflow == null || doc == null)
        return;

      foreach (string command in workflow.Commands)
        doc.SendStringToExecute(command + "\n", true, false, true);
    }
  }
}
