// Stand-in for the shell-shortcut COM objects (IWshRuntimeLibrary.WshShell / IWshShortcut). A shortcut
// is a small text file of "Name=Value" lines at the given .lnk path; CreateShortcut reads an existing one.
using System.Collections.Generic;
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShell
    {
        object CreateShortcut(string pathLink);
    }

    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Description { get; set; }
        string WorkingDirectory { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell : IWshShell
    {
        /// <summary>
        /// Any path is accepted here, whatever its extension, unlike the Windows Script Host shell,
        /// which refuses a shortcut path that does not end in .lnk or .url.
        /// </summary>
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private readonly string _path;
        public string TargetPath { get; set; }
        public string Description { get; set; }
        public string WorkingDirectory { get; set; }
        public string IconLocation { get; set; }

        public WshShortcut(string path)
        {
            _path = path;
            TargetPath = Description = WorkingDirectory = IconLocation = string.Empty;
            if (!File.Exists(path))
                return;
            var values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(path))
            {
                int eq = line.IndexOf('=');
                if (eq > 0)
                    values[line.Substring(0, eq)] = line.Substring(eq + 1);
            }
            string v;
            if (values.TryGetValue("TargetPath", out v)) TargetPath = v;
            if (values.TryGetValue("Description", out v)) Description = v;
            if (values.TryGetValue("WorkingDirectory", out v)) WorkingDirectory = v;
            if (values.TryGetValue("IconLocation", out v)) IconLocation = v;
        }

        public void Save()
        {
            File.WriteAllLines(_path, new[] { "TargetPath=" + TargetPath, "Description=" + Description,
                "WorkingDirectory=" + WorkingDirectory, "IconLocation=" + IconLocation });
        }
    }
}
