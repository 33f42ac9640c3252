/*
 * Lets application menu items drive workflows through command binding. CanExecute decides whether
 * an item is enabled. Execute passes the item to WorkflowMenuServices.ExecuteWorkflowMenuItem.
 * FireCanExecuteChanged raises the stored CanExecuteChanged handlers so the menu queries
 * CanExecute again.
 */
using System;
using System.Windows.Input;

using Autodesk.Windows;

using Autodesk.WorkflowCore;

namespace WorkflowMgd
{
  public class WorkflowCommandHandler : ICommand
  {
    /// <summary>
    /// Holds the subscribers added through CanExecuteChanged so that FireCanExecuteChanged can call
    /// them.
    /// </summary>
    private EventHandler mpCanExecuteEvent;

    public virtual bool CanExecute(object parameter)
    {
      // A null parameter leaves menuItem null and disables the item, but any object other than an
      // ApplicationMenuItem makes this cast throw.
      ApplicationMenuItem menuItem = (ApplicationMenuItem) parameter;
      if (menuItem != null)
      {
        // The workflow manager entry stays enabled even while the document is busy.
        if (string.Compare(menuItem.Id, "AcSuitesWorkflowManager", true) == 0)
          return true;

        Workflow workflow = (Workflow) menuItem.CommandParameter;
        if (workflow == null)
          return false;

        return !Module1.IsBusy(Module1.GetDocumentState(Module1.GetCurrentDocument(), true));
      }

      return false;
    }

    public virtual void Execute(object parameter)
    {
      ApplicationMenuItem menuItem = (ApplicationMenuItem) parameter;
      if (menuItem != null)
        WorkflowMenuServices.ExecuteWorkflowMenuItem(menuItem);
    }

    public virtual event EventHandler CanExecuteChanged
    {
      add
      {
        mpCanExecuteEvent = (EventHandler) Delegate.Combine(mpCanExecuteEvent, value);
      }
      remove
      {
        mpCanExecuteEvent = (EventHandler) Delegate.Remove(mpCanExecuteEvent, value);
      }
    }

    public void FireCanExecuteChanged()
    {
      if (mpCanExecuteEvent != null)
        mpCanExecuteEvent(this, EventArgs.Empty);
    }
  }
}
