// Stand-in for the CAD program's core application object: its events, the same as those of
// ApplicationServices.Application (part 003 subscribes through the core object).
using System;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
	public static partial class Application
	{
		public static event SystemVariableChangedEventHandler SystemVariableChanged
		{
			add => ApplicationServices.Application.SystemVariableChanged += value;
			remove => ApplicationServices.Application.SystemVariableChanged -= value;
		}
		public static event EventHandler Idle
		{
			add => ApplicationServices.Application.Idle += value;
			remove => ApplicationServices.Application.Idle -= value;
		}
		public static event EventHandler BeginQuit
		{
			add => ApplicationServices.Application.BeginQuit += value;
			remove => ApplicationServices.Application.BeginQuit -= value;
		}
		public static event EventHandler QuitWillStart
		{
			add => ApplicationServices.Application.QuitWillStart += value;
			remove => ApplicationServices.Application.QuitWillStart -= value;
		}
		public static event EventHandler QuitAborted
		{
			add => ApplicationServices.Application.QuitAborted += value;
			remove => ApplicationServices.Application.QuitAborted -= value;
		}
	}
}
