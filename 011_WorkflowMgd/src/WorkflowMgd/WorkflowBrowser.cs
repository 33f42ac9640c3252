/*
 * Shows the given workflows in a list that fills the form; Run and Cancel close it with OK or
 * Cancel, and the caller then reads SelectedWorkflow. The Workflow objects themselves are the list
 * items, so the list shows each one through its ToString.
 */
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.WorkflowCore;

namespace WorkflowMgd
{
  /// <summary>
  /// The workflow browser: the available workflows in a list; Run closes it with the chosen one.
  /// </summary>
  class WorkflowBrowser : Form
  {
    private ListBox workflows;

    public WorkflowBrowser(IList<Workflow> available)
    {
      Text = "Workflows";
      workflows = new ListBox { Name = "workflows", Dock = DockStyle.Fill };
      foreach (Workflow workflow in available)
        workflows.Items.Add(workflow);
      Button run = new Button { Name = "run", Text = "Run", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
      Button cancel = new Button { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
      Controls.Add(workflows);
      Controls.Add(run);
      Controls.Add(cancel);
      AcceptButton = run;
      CancelButton = cancel;
    }

    public Workflow SelectedWorkflow
    {
      // Gives null when no row is selected, even after Run, since Run closes the dialog with OK
      // whether or not a workflow was chosen.
      get { return workflows.SelectedItem as Workflow; }
    }
  }
}
