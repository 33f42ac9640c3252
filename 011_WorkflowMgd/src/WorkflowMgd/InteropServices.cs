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
  }
}
