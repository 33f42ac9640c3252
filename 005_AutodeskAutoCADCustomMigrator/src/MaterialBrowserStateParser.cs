/*
 * Loads the material browser state XML string and reads or rewrites its list of user libraries.
 * Parse must run first, because the other members use XmlDoc. The getter copies each Library
 * element's name and file attributes into new entries. The setter clears the first Libraries
 * element and appends one Library element per entry. Changes stay in XmlDoc, which the caller
 * reads afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Parser for the values stored in Material Browser State under path
    /// HKCU\Software\Autodesk\AutoCAD\{Product}\{Release}\{LOCALEID}\Profiles\*\Dialogs\MaterialBrowser\MaterialBrowserState
    /// Used to read/update included user material libraries
    /// </summary>
    internal class MaterialBrowserStateParser
    {
        public XmlDocument XmlDoc { get; private set; }

        public void Parse(string materialBrowserState)
        {
            StreamWriter stream = null;
            using (MemoryStream mem = new MemoryStream())
            {
                using (stream = new StreamWriter(mem))
                {
                    stream.Write(materialBrowserState);
                    stream.Flush();

                    mem.Seek(0, SeekOrigin.Begin);

                    XmlDocument doc = new XmlDocument();
                    // With no resolver set, external entities and DTDs are not fetched during
                    // loading.
                    doc.XmlResolver = null;
                    // Throws XmlException if the string is not well-formed XML.
                    doc.LoadXml(materialBrowserState);
                    XmlDoc = doc;
                }
            }

        }
        public List<UserMatLibEntry> UserLibraries
        {
            get
            {
                List<UserMatLibEntry> Items = new List<UserMatLibEntry>();
                // Matches Library elements under any Libraries element at any depth.
                XmlNodeList libs = XmlDoc.SelectNodes("//Libraries/Library");
                if (null != libs)
                {
                    foreach (XmlNode node in libs)
                    {
                        XmlElement element = node as XmlElement;
                        if (null == element)
                            continue;
                        UserMatLibEntry item = new UserMatLibEntry();
                        // If a Library element has no name or file attribute, the indexer returns
                        // null and reading Value throws.
                        item.Name = element.Attributes["name"].Value;
                        item.Path = element.Attributes["file"].Value;
                        Items.Add(item);
                    }
                }
                // A new list is built on each call, so editing it does not change the XML; assign
                // it back through the setter.
                return Items;
            }

            set
            {
                // This runs before the empty check, so null or an empty list leaves any Libraries
                // element empty.
                ClearUserLibraries();

                if (value == null || value.Count <= 0)
                    return;

                XmlElement root = XmlDoc.DocumentElement;

                // Only a Libraries element directly under the root is found here; one is created
                // if it is missing.
                XmlElement librariesElement = root["Libraries"];
                if (null == librariesElement)
                {
                    librariesElement = XmlDoc.CreateElement("Libraries");
                    root.AppendChild(librariesElement);
                }

                foreach (UserMatLibEntry item in value)
                {
                    XmlElement element = XmlDoc.CreateElement("Library");
                    XmlAttribute nameAttr = XmlDoc.CreateAttribute("name");
                    XmlAttribute fileAttr = XmlDoc.CreateAttribute("file");

                    nameAttr.Value = item.Name;
                    fileAttr.Value = item.Path;

                    element.Attributes.Append(nameAttr);
                    element.Attributes.Append(fileAttr);

                    librariesElement.AppendChild(element);
                }
            }
        }

        public void ClearUserLibraries()
        {
            XmlNode libraries = XmlDoc.SelectSingleNode("//Libraries");
            // RemoveAll drops both the child elements and the attributes of the Libraries element
            // but keeps the element itself.
            if (null != libraries)
                libraries.RemoveAll();
        }
    }
}
