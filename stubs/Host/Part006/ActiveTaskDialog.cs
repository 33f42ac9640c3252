// Stand-in for the CAD program's shown task dialog, as the settings program (part 006) uses it: its window
// handle. The host's task dialogs are answered from the script and have no window, so the handle is zero.
using System;

namespace Autodesk.Windows
{
	public partial class ActiveTaskDialog
	{
		public IntPtr Handle => IntPtr.Zero;
	}
}
