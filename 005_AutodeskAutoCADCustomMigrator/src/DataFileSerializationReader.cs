/*
 * Reader of the settings exchange file (written for the build; defined nowhere else): it reads what
 * DataFilelSerializationWriter (DataFileParser.cs) writes back into a DataFile: the product info and its
 * variables, the material-library package, the loose files and the registry nodes with their values
 * and files.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace Autodesk.AutoCAD.CustomMigrator
{
    internal class DataFileSerializationReader : XmlSerializationReader
    {
        /// <summary>
        /// Fills the given DataFile from the document: product info, then material libraries, then
        /// loose files, then every RegistryNode directly under the root. A missing section is
        /// skipped, and the lists are added to rather than replaced.
        /// </summary>
        public void Read_DataFile(DataFile data)
        {
            var doc = new XmlDocument();
            // The whole document is loaded into a DOM from the base class's Reader, so sections
            // can be looked up by name in any order.
            doc.Load(Reader);
            XmlElement root = doc.DocumentElement;
            if (root == null || root.Name != "DataFileRoot")
                throw new InvalidOperationException("Not a migration data file.");

            XmlElement info = root["ProductInfo"];
            if (info != null)
            {
                data.RegRootKey = Text(info, "RegistryRootKey");
                data.ProductName = Text(info, "ProductName");
                data.Version = Text(info, "Version");
                data.ProductID = Text(info, "ProductID");
                data.ProductTag = Text(info, "ProductTag");
                data.Language = Text(info, "Language");
                data.Culture = Text(info, "CurrentCulture");
                XmlElement vars = info["EnvironmentVariables"];
                if (vars != null)
                    foreach (XmlElement v in vars.GetElementsByTagName("EnvironmentVariable"))
                        data.EnvVars[Text(v, "Key")] = Text(v, "Value");
            }

            XmlElement libs = root[MatLibFilePackage.XML_TAG];
            if (libs != null)
                data.MaterialLibraryFiles = (MatLibFilePackage)new XmlSerializer(typeof(MatLibFilePackage)).Deserialize(new XmlNodeReader(libs));

            XmlElement loose = root["LooseFiles"];
            if (loose != null)
                foreach (XmlElement f in loose.GetElementsByTagName("LooseFile"))
                    data.LooseFiles.Add(f.InnerText);

            // Only direct children named RegistryNode count; elements of that name nested
            // elsewhere are ignored.
            foreach (XmlNode n in root.ChildNodes)
            {
                var node = n as XmlElement;
                if (node == null || node.Name != "RegistryNode")
                    continue;
                // NodeName comes from the element and is null when that child is missing.
                var entry = new MachineRegEntry(Text(node, "NodeName"), null);
                XmlElement values = node["Values"];
                if (values != null)
                {
                    foreach (XmlNode vn in values.ChildNodes)
                    {
                        var v = vn as XmlElement;
                        if (v == null)
                            continue;
                        object value;
                        switch (v.Name)
                        {
                            // A DWordValue must hold a valid Int32 text, or XmlConvert throws and
                            // reading stops.
                            case "DWordValue": value = XmlConvert.ToInt32(Text(v, "Value")); break;
                            case "StringValue": value = Text(v, "Value") ?? string.Empty; break;
                            // A missing string or binary value becomes an empty string or an empty
                            // byte array rather than null.
                            case "ByteValue": value = Convert.FromBase64String(Text(v, "Value") ?? string.Empty); break;
                            // Elements of any other name are skipped together with their Files.
                            default: continue;
                        }
                        var pair = new RegValuePair(Text(v, "Name"), value);
                        XmlElement files = v["Files"];
                        if (files != null)
                            foreach (XmlElement f in files.GetElementsByTagName("FileName"))
                                pair.Files.Add(f.InnerText);
                        // Set replaces an earlier value of the same name, compared without case,
                        // so the last one read wins.
                        entry.Values.Set(pair);
                    }
                }
                data.RegNodes.Add(entry);
            }
        }

        /// <summary>
        /// Returns the inner text of the named child, or null when there is no such child, which
        /// callers pass on as is.
        /// </summary>
        private static string Text(XmlElement parent, string name)
        {
            XmlElement e = parent[name];
            return e == null ? null : e.InnerText;
        }

        /// <summary>
        /// The base class requires these overrides; reading here goes through the DOM rather than
        /// its name table or callbacks, so they do nothing.
        /// </summary>
        protected override void InitIDs()
        {
        }

        protected override void InitCallbacks()
        {
        }
    }
}
