// Stand-in for the CAD program's publishing (batch plot) notifications and the sheet list (DSD data) they carry.
// Nothing in the stand-in publishes, so the events exist for their subscribers and are not raised.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.PlottingServices;

namespace Autodesk.AutoCAD.PlottingServices
{
	public partial class DsdEntry
	{
		public string DwgName { get; set; }
		public string OriginalSheetPath { get; set; }
	}

	public partial class DsdEntryCollection : IEnumerable
	{
		internal readonly List<DsdEntry> entries = new List<DsdEntry>();
		public int Count => entries.Count;
		public IEnumerator GetEnumerator() => entries.GetEnumerator();
	}

	/// <summary>A publish job: its sheets and the private sections plug-ins keep in it.</summary>
	public partial class DsdData
	{
		readonly DsdEntryCollection entries = new DsdEntryCollection();
		internal readonly Dictionary<string, Hashtable> privateSections = new Dictionary<string, Hashtable>();
		public DsdEntryCollection GetDsdEntryCollection() => entries;
	}
}

namespace Autodesk.AutoCAD.Publishing
{
	public partial class PublishEventArgs : EventArgs { }

	public partial class AboutToBeginBackgroundPublishingEventArgs : EventArgs
	{
		public DsdData DsdData { get; set; }
		public void WritePrivateSection(string name, IDictionaryEnumerator data)
		{
			var section = DsdData.privateSections[name] = new Hashtable();
			while (data.MoveNext()) section[data.Key] = data.Value;
		}
	}

	public partial class AboutToBeginPublishingEventArgs : EventArgs
	{
		public DsdData DsdData { get; set; }
		public IDictionaryEnumerator ReadPrivateSection(string name)
			=> (DsdData.privateSections.TryGetValue(name, out var s) ? s : new Hashtable()).GetEnumerator();
	}

	public partial class BeginPublishingSheetEventArgs : EventArgs
	{
		public DsdEntry DsdEntry { get; set; }
	}

	public delegate void AboutToBeginBackgroundPublishingEventHandler(object sender, AboutToBeginBackgroundPublishingEventArgs e);
	public delegate void AboutToBeginPublishingEventHandler(object sender, AboutToBeginPublishingEventArgs e);
	public delegate void BeginPublishingSheetEventHandler(object sender, BeginPublishingSheetEventArgs e);
	public delegate void AboutToEndPublishingEventHandler(object sender, PublishEventArgs e);
	public delegate void EndPublishEventHandler(object sender, PublishEventArgs e);
	public delegate void CancelledOrFailedPublishingEventHandler(object sender, PublishEventArgs e);

	public partial class Publisher
	{
		public event AboutToBeginBackgroundPublishingEventHandler AboutToBeginBackgroundPublishing;
		public event AboutToBeginPublishingEventHandler AboutToBeginPublishing;
		public event BeginPublishingSheetEventHandler BeginPublishingSheet;
		public event AboutToEndPublishingEventHandler AboutToEndPublishing;
		public event EndPublishEventHandler EndPublish;
		public event CancelledOrFailedPublishingEventHandler CancelledOrFailedPublishing;
	}
}

namespace Autodesk.AutoCAD.ApplicationServices
{
	public static partial class Application
	{
		public static Publishing.Publisher Publisher { get; } = new Publishing.Publisher();
	}
}
