/*
 * The registry side of the settings exchange file (written for the build; defined nowhere else): a
 * registry node kept in ProductInfo.dataFile.RegNodes instead of the live registry, its values, and the
 * files that travel with a value in the settings package. On export such a node is the destination (values
 * are written into the data file and their files added to the zip); on import it is the source (values are
 * read from the data file and their files extracted from the zip).
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public class RegValuePair
    {
        public string Name;
        /// <summary>An int, a string or a byte[].</summary>
        public object Value;
        /// <summary>The original paths of the files kept with this value in the package.</summary>
        public StringCollection Files = new StringCollection();

        public RegValuePair(string name, object value)
        {
            Name = name;
            Value = value;
        }
    }

    public class RegValuePairCollection
    {
        private readonly ArrayList _items = new ArrayList();

        public int Count { get { return _items.Count; } }
        public RegValuePair this[int index] { get { return (RegValuePair)_items[index]; } }

        public RegValuePair FindWithName(string name)
        {
            foreach (RegValuePair pair in _items)
                if (string.Equals(pair.Name, name, StringComparison.OrdinalIgnoreCase))
                    return pair;
            return null;
        }

        /// <summary>Adds the pair, replacing a value of the same name.</summary>
        public void Set(RegValuePair pair)
        {
            RegValuePair old = FindWithName(pair.Name);
            if (old != null)
                _items.Remove(old);
            _items.Add(pair);
        }
    }

    public class MachineRegEntry : RegEntry
    {
        public RegValuePairCollection Values { get; private set; }

        public MachineRegEntry(string nodeName, ProductInfo prodInfo)
            : base(nodeName, prodInfo)
        {
            Values = new RegValuePairCollection();
        }

        private ArrayList Nodes
        {
            get { return _prodInfo.dataFile.RegNodes; }
        }

        private MachineRegEntry Find(string nodeName)
        {
            foreach (MachineRegEntry entry in Nodes)
                if (entry.NodeName == nodeName)
                    return entry;
            return null;
        }

        internal override bool CreateDestinationEntry()
        {
            if (NodeName == null)
                return false;
            MachineRegEntry old = Find(NodeName);
            if (old != null)
                Nodes[Nodes.IndexOf(old)] = this;
            else
                Nodes.Add(this);
            return true;
        }

        internal override void DeleteDestinationEntry()
        {
            if (NodeName == null)
                return;
            for (int i = Nodes.Count - 1; i >= 0; i--)
            {
                string name = ((MachineRegEntry)Nodes[i]).NodeName;
                if (name == NodeName || name.StartsWith(NodeName + "\\", StringComparison.Ordinal))
                    Nodes.RemoveAt(i);
            }
        }

        internal override bool ValidateSource()
        {
            return Find(NodeName) != null;
        }

        internal override bool WriteDestinationValue(ProfileMigrator caller, RegWalker.RegEntryAction action)
        {
            object value;
            switch (CurrentValType)
            {
                case ValType.String: value = StringVal; break;
                case ValType.DWord: value = DWordVal; break;
                case ValType.Binary: value = ArrayVal; break;
                default: return false;
            }
            Values.Set(new RegValuePair(currentValueName, value));
            return true;
        }

        /// <summary>On import: extracts the current value's files; the result lines up with the value's file list
        /// (a file that could not be extracted gives a path that does not exist).</summary>
        internal override StringCollection GetFiles(ProfileMigrator caller, string profileName)
        {
            var files = new StringCollection();
            RegValuePair pair = Values.FindWithName(currentValueName);
            if (pair == null)
                return files;
            foreach (string file in pair.Files)
                files.Add(ZipExtractUtil.ExtractFile(_prodInfo.zipInt, file) ?? Path.Combine(ZipExtractUtil.ExtractDir, ZipInterfaceName(file)));
            return files;
        }

        private static string ZipInterfaceName(string file)
        {
            return AcZipInterface.ZipInterface.EntryName(file);
        }

        /// <summary>On export: adds the files that go with the current value to the package and records them.
        /// These are the files the live entry lists for the value.</summary>
        internal override void CopyFiles(ProfileMigrator caller, RegValuePair sourceValue, StringCollection sc)
        {
            RegValuePair pair = Values.FindWithName(currentValueName);
            if (pair == null || _prodInfo.zipInt == null)
                return;
            string relative = NodeName.Substring(_prodInfo.m_regRootKey.Length);
            var live = new MigrateRegEntry(caller.SrcProdInfo.m_regRootKey + relative, caller.SrcProdInfo);
            live.SetCurrentValue(currentValueName, pair.Value);
            StringCollection files = live.GetFiles(caller, caller.ProfileName);
            foreach (string file in files)
            {
                if (!caller.IncludeNetworkedFiles && MigUtil.IsNetworkPath(file))
                    continue;
                if (_prodInfo.zipInt.addFileToZip(file) == 0 && !pair.Files.Contains(file))
                    pair.Files.Add(file);
            }
        }

        internal override StringCollection GetSrcValueNames()
        {
            var names = new StringCollection();
            for (int i = 0; i < Values.Count; i++)
                names.Add(Values[i].Name);
            return names;
        }

        internal override object GetSrcValue(string value)
        {
            RegValuePair pair = Values.FindWithName(value);
            return pair == null ? null : pair.Value;
        }

        internal override StringCollection GetSrcSubKeyNames()
        {
            var names = new StringCollection();
            string prefix = NodeName + "\\";
            foreach (MachineRegEntry entry in Nodes)
            {
                if (entry.NodeName.StartsWith(prefix, StringComparison.Ordinal) && entry.NodeName.IndexOf('\\', prefix.Length) < 0)
                    names.Add(entry.NodeName.Substring(prefix.Length));
            }
            return names;
        }
    }
}
