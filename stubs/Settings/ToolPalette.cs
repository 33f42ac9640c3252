// Stand-in for the CAD program's tool-palette catalog library (Autodesk.AutoCAD.Windows.ToolPalette).
// A catalog file (.atc) is XML: one element per item, named after the item type (Catalog, Category,
// Package, Palette, Tool), with the attributes ID, Name, Modified (user-modified flag) and Revision
// (major.minor.build); <Link Href="relative file"/> stands for a child kept in a file of its own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Autodesk.AutoCAD.Windows.ToolPalette
{
    [Flags]
    public enum CatalogTypeFlags { Shapes = 1, StockTools = 2, Highlevel = 4, Content = Highlevel }

    [Flags]
    public enum SaveFlags { None = 0, Recurse = 1, EmbedImages = 2 }

    public enum CatalogItemType { Package }

    public enum AcTcSettings { VersionMigrator }

    public class CatalogItem
    {
        private readonly List<CatalogItem> _children = new List<CatalogItem>();
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public Guid ID { get; set; }
        public Uri Url { get; set; }
        public CatalogItem Parent { get; private set; }
        /// <summary>Set by Util.ConvertToLinks: children are saved to files of their own in this sub folder.</summary>
        internal string LinkFolder { get; set; }

        public bool HasChildren { get { return _children.Count > 0; } }
        public int ChildCount { get { return _children.Count; } }
        public CatalogItem GetChild(int index) { return _children[index]; }

        public bool IsUserModified()
        {
            string v;
            return _properties.TryGetValue("Modified", out v) && bool.Parse(v);
        }

        public void GetRevision(out int major, out int minor, out int build)
        {
            string v;
            if (!_properties.TryGetValue("Revision", out v))
                v = Util.HostMajor + "." + Util.HostMinor + ".0";
            int[] parts = v.Split('.').Select(int.Parse).ToArray();
            major = parts[0];
            minor = parts.Length > 1 ? parts[1] : 0;
            build = parts.Length > 2 ? parts[2] : 0;
        }

        /// <summary>A copy of the item; deep copies the children too; keepIds keeps the IDs, else new ones are made.</summary>
        public CatalogItem Clone(bool deep, bool keepIds)
        {
            var copy = (CatalogItem)Activator.CreateInstance(GetType());
            copy.ID = keepIds ? ID : Guid.NewGuid();
            copy.Url = Url;
            copy.CopyFrom(this, keepIds);
            if (deep)
                foreach (CatalogItem child in _children)
                    copy.AddChild(child.Clone(true, keepIds));
            return copy;
        }

        /// <summary>Copies the item's properties (not its children); sameId also takes over the ID.</summary>
        public void CopyFrom(CatalogItem source, bool sameId)
        {
            _properties.Clear();
            foreach (var kv in source._properties)
                _properties[kv.Key] = kv.Value;
            if (sameId)
                ID = source.ID;
        }

        public void AddChild(CatalogItem child) { InsertChild(_children.Count, child); }

        public void InsertChild(int index, CatalogItem child)
        {
            if (child.Parent != null)
                child.Parent.DetachChild(child);
            _children.Insert(Math.Min(index, _children.Count), child);
            child.Parent = this;
        }

        public void DetachChild(CatalogItem child)
        {
            if (_children.Remove(child))
                child.Parent = null;
        }

        public void DeleteChild(CatalogItem child) { DetachChild(child); }

        public void Save(Uri url, SaveFlags flags)
        {
            string file = LocalFile(url);
            Url = new Uri(Path.GetFullPath(file));
            XElement element = ToXml(Path.GetDirectoryName(file), (flags & SaveFlags.Recurse) != 0);
            new XDocument(element).Save(file);
        }

        /// <summary>The file a file URL names; Mono reads "file:////dir/x" as a UNC path, which is taken back here.</summary>
        private static string LocalFile(Uri url)
        {
            string file = url.LocalPath;
            if (Path.DirectorySeparatorChar == '/' && file.StartsWith(@"\\"))
                file = "/" + file.TrimStart('\\').Replace('\\', '/');
            return file;
        }

        private XElement ToXml(string dir, bool recurse)
        {
            var e = new XElement(GetType().Name, new XAttribute("ID", ID.ToString("B")));
            foreach (var kv in _properties)
                e.Add(new XAttribute(kv.Key, kv.Value));
            if (!recurse)
                return e;
            foreach (CatalogItem child in _children)
            {
                if (LinkFolder == null)
                {
                    child.Url = Url;
                    e.Add(child.ToXml(dir, true));
                    continue;
                }
                string relative = Path.Combine(LinkFolder, child.ID.ToString("B") + ".atc");
                Directory.CreateDirectory(Path.Combine(dir, LinkFolder));
                child.Save(new Uri(Path.GetFullPath(Path.Combine(dir, relative))), SaveFlags.Recurse);
                e.Add(new XElement("Link", new XAttribute("Href", relative)));
            }
            return e;
        }

        internal static CatalogItem Load(string file)
        {
            return FromXml(XDocument.Load(file).Root, new Uri(Path.GetFullPath(file)), Path.GetDirectoryName(Path.GetFullPath(file)));
        }

        private static CatalogItem FromXml(XElement e, Uri url, string dir)
        {
            CatalogItem item;
            switch (e.Name.LocalName)
            {
                case "Catalog": item = new Catalog(); break;
                case "Category": item = new Category(); break;
                case "Package": item = new Package(); break;
                case "Palette": item = new Palette(); break;
                case "Tool": item = new Tool(); break;
                default: throw new InvalidDataException("Unknown catalog item: " + e.Name.LocalName);
            }
            item.Url = url;
            foreach (XAttribute a in e.Attributes())
            {
                if (a.Name.LocalName == "ID")
                    item.ID = Guid.Parse(a.Value);
                else
                    item._properties[a.Name.LocalName] = a.Value;
            }
            foreach (XElement c in e.Elements())
            {
                if (c.Name.LocalName == "Link")
                    item.AddChild(Load(Path.Combine(dir, (string)c.Attribute("Href"))));
                else
                    item.AddChild(FromXml(c, url, dir));
            }
            return item;
        }
    }

    public class Catalog : CatalogItem { }
    public class Category : CatalogItem { }
    public class Package : CatalogItem { }
    public class Palette : CatalogItem { }
    public class Tool : CatalogItem { }

    /// <summary>The catalogs of one kind: every .atc file in the folders (or the file) CatalogPath names.</summary>
    public class CatalogSet
    {
        private readonly List<CatalogItem> _catalogs = new List<CatalogItem>();
        public string CatalogPath { get; set; }
        public IEnumerable<CatalogItem> Catalogs { get { return _catalogs; } }

        public void LoadCatalogs()
        {
            _catalogs.Clear();
            foreach (string location in (CatalogPath ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (File.Exists(location))
                    _catalogs.Add(CatalogItem.Load(location));
                else if (Directory.Exists(location))
                    foreach (string file in Directory.GetFiles(location, "*.atc").OrderBy(f => f, StringComparer.Ordinal))
                        _catalogs.Add(CatalogItem.Load(file));
            }
        }

        internal void Unload() { _catalogs.Clear(); }
    }

    public class Scheme : IDisposable
    {
        private readonly Dictionary<CatalogTypeFlags, CatalogSet> _sets = new Dictionary<CatalogTypeFlags, CatalogSet>();
        public string Name { get; private set; }

        public Scheme(string name) { Name = name; }

        public CatalogSet GetCatalogSet(CatalogTypeFlags type)
        {
            CatalogSet set;
            if (!_sets.TryGetValue(type, out set))
                _sets[type] = set = new CatalogSet();
            return set;
        }

        public void UnloadCatalogs()
        {
            foreach (CatalogSet set in _sets.Values)
                set.Unload();
        }

        public void Dispose() { _sets.Clear(); }
    }

    public static class Util
    {
        internal static int HostMajor, HostMinor;
        internal static AcTcSettings Settings;

        /// <summary>Marks the item's children to be saved as linked files in the given sub folder.</summary>
        public static void ConvertToLinks(CatalogItem item, CatalogItemType type, string folder)
        {
            item.LinkFolder = folder;
        }

        /// <summary>The release items get when they carry no revision of their own.</summary>
        public static void SetHostInfo(int major, int minor, bool unused)
        {
            HostMajor = major;
            HostMinor = minor;
        }

        public static void SetSettings(AcTcSettings settings)
        {
            Settings = settings;
        }
    }
}
