/*
 * Shared base for material library records, each a library path plus the files it depends on.
 * GetDependencyFiles asks MatLibUtil for the dependency paths of Path and keeps each one that the
 * resolver maps to a non-empty string. Clone builds a new object of the same runtime type and
 * copies the data through the virtual CopyProperties.
 */
using System;
using MaterialLibraryParser;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.IO;

namespace Autodesk.AutoCAD.CustomMigrator
{
    /// <summary>
    /// Base class for MyFav and User material libraries that contains a path to the library file
    /// and a list of all dependency files (bmp files used by the lib)
    /// </summary>
    [Serializable()]
    public class MatLibFileInfo : ICloneable
    {
        [XmlElement]
        public string Path { get; set; }
        public StringCollection DependencyFiles { get; set; }

        public MatLibFileInfo() 
        {
            DependencyFiles = new StringCollection();
        }

        private string DefaultFileResolver(string file)
        {
            // The default resolver keeps only files that exist. A custom resolver can map a path
            // somewhere else, or return empty to drop it.
            if (!File.Exists(file))
                return string.Empty;
            return file;
        }

        protected void GetDependencyFiles(Func<string, string> fileResolver)
        {
            if (null == fileResolver)
                fileResolver = DefaultFileResolver;

            foreach (string file in MatLibUtil.GetDependencyFilesFromMatLib(Path))
            {
                string resolvedFile = fileResolver(file);
                if (!string.IsNullOrEmpty(resolvedFile))
                    DependencyFiles.Add(resolvedFile);
            }
        }

        public virtual object Clone()
        {
            MatLibFileInfo lib = Activator.CreateInstance(this.GetType()) as MatLibFileInfo;
            lib.CopyProperties(this);
            return lib;
        }

        protected virtual void CopyProperties(MatLibFileInfo lib)
        {
            Path = lib.Path;
            foreach (string file in lib.DependencyFiles)
                DependencyFiles.Add(file);
        }
    }
}
