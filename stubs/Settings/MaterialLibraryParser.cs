// Stand-in for the material-library parser the settings program calls. A material library here is an
// XML file <MaterialLibrary><Dependency>path</Dependency>...</MaterialLibrary>; the parser lists its
// dependency files and rewrites them when they moved.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace MaterialLibraryParser
{
    public static class MaterialLibraryFile
    {
        public static string[] GetDependencyFiles(string libraryFile)
        {
            XDocument doc = XDocument.Load(libraryFile);
            return doc.Root.Elements("Dependency").Select(e => e.Value).ToArray();
        }
    }
}

namespace Autodesk.AutoCAD
{
    public static class MaterialLibraryParser
    {
        /// <summary>Replaces each oldFiles[i] among the library's dependencies with newFiles[i].</summary>
        public static void UpdateDependencyFiles(string libraryFile, string[] oldFiles, string[] newFiles)
        {
            XDocument doc = XDocument.Load(libraryFile);
            foreach (XElement dep in doc.Root.Elements("Dependency"))
            {
                int i = Array.FindIndex(oldFiles, f => string.Equals(f, dep.Value, StringComparison.OrdinalIgnoreCase));
                if (i >= 0 && i < newFiles.Length)
                    dep.Value = newFiles[i];
            }
            doc.Save(libraryFile);
        }
    }
}
