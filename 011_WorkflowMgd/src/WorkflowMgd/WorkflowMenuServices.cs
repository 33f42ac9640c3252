/*
 * Puts workflow entries into the application menu and runs them when they are chosen. Initialize
 * attaches OnSubMenuOpening, which refills a submenu each time it opens, and WorkflowMenuOpening
 * does the same on demand. ExecuteWorkflowMenuItem opens the workflow browser for the manager
 * entry and otherwise runs the item's Workflow through InteropServices.
 */
using System;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using Acad = Autodesk.AutoCAD.ApplicationServices.Application;

using Autodesk.Windows;

using Autodesk.WorkflowCore;

namespace WorkflowMgd
{
  public partial class WorkflowMenuServices : IDisposable
  {
    static public void Initialize()
    {
      // The shared Module1 flag keeps the handler from being attached twice, which would populate
      // the submenu repeatedly on each opening.
      if (!Module1.mbAppMenuEventHandlerAdded)
      {
        Module1.mbAppMenuEventHandlerAdded = true;
        ComponentManager.ApplicationMenu.SubMenuOpening += OnSubMenuOpening;
      }
    }

    static public void WorkflowMenuOpening(ApplicationMenuItem menuItem)
    {
      // See if we need to add the event report
      Initialize();

      // Poplulate the submenu of the workflow menu
      PopulateWorkflowMenuItems(menuItem);
    }

    // Returns true if the menu item is found; false otherwise
    static public bool ExecuteWorkflowMenuItem(ApplicationMenuItem menuItem)
    {
      if (menuItem != null)
      {
        if (string.Compare(menuItem.Id, "AcSuitesWorkflowManager", true) == 0)
        {
          InteropServices.ShowWorkflowBrowser();
        }
        else
        {
          Workflow workflow = (Workflow) menuItem.CommandParameter;
          InteropServices.ExecuteWorkflow(workflow);
        }

        // Returns true for any non-null item, even when its CommandParameter is null and nothing
        // runs.
        return true;
      }

      return false;
    }

    private WorkflowMenuServices()
    {
    }

    // Static event handlers
    static private void OnSubMenuOpening(Object sender, EventArgs args)
    {
      PopulateWorkflowMenuItems((Autodesk.Windows.ApplicationMenuItem) sender);
    }

    #region IDisposable Members

    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
