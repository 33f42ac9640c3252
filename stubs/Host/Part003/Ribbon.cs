// Stand-in for the maker's ribbon: the ribbon control with its tabs and panels, and the events of a tab
// becoming active or inactive. The host's ribbon has a HOME tab and a MANAGE tab that holds the action
// recorder's panel (id ACTIONRECORDER). Host command RIBBONTAB id makes a tab active.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Runtime;
using Hosting;

namespace Autodesk.Windows
{
	public static partial class ComponentManager
	{
		public static RibbonControl Ribbon { get; } = new RibbonControl();

		internal static void AddRecorderPanel()
		{
			if (Ribbon.Tabs.Any(t => t.Id == "MANAGE")) return;
			var home = new RibbonTab { Id = "HOME" };
			var manage = new RibbonTab { Id = "MANAGE" };
			manage.Panels.Add(new RibbonPanel { Id = "ACTIONRECORDER", Tab = manage });
			Ribbon.Tabs.Add(home);
			Ribbon.Tabs.Add(manage);
			Ribbon.ActiveTab = home;
		}
	}

	public partial class RibbonControl
	{
		RibbonTab active;
		public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();

		/// <summary>Setting another tab raises Deactivated on the old one and Activated on the new one.</summary>
		public RibbonTab ActiveTab
		{
			get => active;
			set
			{
				if (value == active) return;
				var old = active;
				active = value;
				old?.RaiseDeactivated();
				value?.RaiseActivated();
			}
		}
	}

	public partial class RibbonTab
	{
		public string Id { get; set; }
		public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();
		public event EventHandler Activated;
		public event EventHandler Deactivated;
		internal void RaiseActivated() => Activated?.Invoke(this, EventArgs.Empty);
		internal void RaiseDeactivated() => Deactivated?.Invoke(this, EventArgs.Empty);
	}

	public partial class RibbonPanel
	{
		public string Id { get; set; }
		public RibbonTab Tab { get; set; }
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
	}

	public static class RibbonCommands
	{
		[CommandMethod("HOST", "RIBBONTAB", CommandFlags.Transparent)]
		public static void ActivateTab()
		{
			var id = Script.Ask("Ribbon tab: ");
			if (string.IsNullOrEmpty(id)) return;
			var tab = ComponentManager.Ribbon.Tabs.FirstOrDefault(t => string.Equals(t.Id, id, StringComparison.OrdinalIgnoreCase));
			if (tab == null) Script.WriteLine("No ribbon tab \"" + id + "\".");
			else ComponentManager.Ribbon.ActiveTab = tab;
		}
	}
}
