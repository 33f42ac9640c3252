// Stand-in for the maker's workflow library (outside code that part 011 uses): a workflow is a file
// "*.workflow" in the workflow folder; its first line is the workflow's name, every further line is a
// command line it runs (the command, then the answers to its prompts as words, e.g. "SETVAR LUPREC 6").
// The folder is the environment variable WORKFLOW_FOLDER, else "Workflows" beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.WorkflowCore
{
    public class Workflow
    {
        public Workflow(string name, IList<string> commands)
        {
            Name = name;
            Commands = commands;
        }

        public string Name { get; }

        public IList<string> Commands { get; }

        public override string ToString() => Name;

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("WORKFLOW_FOLDER");
                return string.IsNullOrEmpty(folder) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Workflows") : folder;
            }
        }

        /// <summary>The workflows of the folder, by file name; none when the folder is missing.</summary>
        public static IList<Workflow> GetAvailableWorkflows()
        {
            if (!Directory.Exists(Folder))
                return new List<Workflow>();
            return Directory.GetFiles(Folder, "*.workflow").OrderBy(f => f, StringComparer.OrdinalIgnoreCase)
                .Select(Load).Where(w => w != null).ToList();
        }

        /// <summary>Reads one workflow file; an empty file is no workflow.</summary>
        public static Workflow Load(string path)
        {
            var lines = File.ReadAllLines(path);
            if (lines.Length == 0 || lines[0].Trim().Length == 0)
                return null;
            return new Workflow(lines[0].Trim(), lines.Skip(1).ToList());
        }
    }
}
