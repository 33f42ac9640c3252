/*
 * Attaches to an existing native window by handle and, while IsSubClassed is set, raises
 * SubClassedWndProc for each message before normal processing; handlers receive the message by
 * reference.
 */
namespace Autodesk.AutoCAD.Underlay
{
  using System;
  using System.Windows;

  public class SubClassWnd: System.Windows.Forms.NativeWindow
  {
    public delegate void SubClassWndProcEventHandler(ref System.Windows.Forms.Message m);
    private SubClassWndProcEventHandler SubClassedWndProcEvent;
    public event SubClassWndProcEventHandler SubClassedWndProc
    {
      add
      {
        this.SubClassedWndProcEvent += value;
      }
      remove
      {
        this.SubClassedWndProcEvent -= value;
      }
    }
    public bool IsSubClassed;

    public SubClassWnd(IntPtr Handle, bool _SubClass)
    {
      AssignHandle(Handle);
      this.IsSubClassed = _SubClass;
    }
    
    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
      // Clearing IsSubClassed stops the event while the window stays attached.
      if(this.IsSubClassed)
        //This Window has been Subclassed! Raise the event
        OnSubClassedWndProc(ref m);

      //Let the Control handle all other messages normally
      base.WndProc (ref m);
    }

    private void OnSubClassedWndProc(ref System.Windows.Forms.Message m)
    {
      // Copying to a local keeps the null check and the call on the same handler list.
      var handler = SubClassedWndProcEvent;
      if (handler != null)
        handler(ref m);
    }
  }
}
