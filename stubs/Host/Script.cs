// Stand-in for the CAD program's command line: where prompts read their answers and messages go.
//
// Answers, one a line: a point as x,y or x,y,z; a number (angles in degrees); a keyword by its global or local
// name or its capitals (any case); a string; an entity by its hex handle (HANDLE@x,y gives the picked point;
// H1/H2 picks H2 nested in block reference H1); a selection as handles separated by spaces (or ALL), ended by
// an empty line; an empty line is Enter. *cancel*, and the end of the input, answer Cancel.
// While a modal WinForms dialog is open, the lines drive it instead (see DialogDriver).
using System;
using System.Collections.Generic;
using System.IO;

namespace Hosting
{
	public static partial class Script
	{
		public static TextReader In = Console.In;
		public static TextWriter Out = Console.Out;
		static readonly Queue<string> pushed = new Queue<string>();

		/// <summary>Answers given on the command's own line, read before the script's next lines.</summary>
		internal static void Push(IEnumerable<string> answers) { foreach (var a in answers) pushed.Enqueue(a); }
		internal static void ClearPushed() => pushed.Clear();

		/// <summary>While set, the pushed answers wait and lines come from the script.</summary>
		internal static bool Held;

		/// <summary>The next line, or null at the end of the input; `#` lines of the script are comments.</summary>
		public static string ReadLine()
		{
			if (pushed.Count > 0 && !Held) return pushed.Dequeue();
			var line = In.ReadLine();
			while (line != null && line.TrimStart().StartsWith("#")) line = In.ReadLine();
			return line;
		}

		/// <summary>Prints the prompt, reads the answer and echoes it; null (Cancel) for *cancel* or the end of the input.</summary>
		public static string Ask(string prompt)
		{
			Write(prompt);
			var s = ReadLine();
			if (s == null || s.Trim().Equals("*cancel*", StringComparison.OrdinalIgnoreCase)) { WriteLine("*Cancel*"); return null; }
			WriteLine(s);
			return s.Trim();
		}

		/// <summary>False while the last text printed ends within a line.</summary>
		static bool atLineStart = true;
		public static void Write(string s) { Out.Write(s); Out.Flush(); if (!string.IsNullOrEmpty(s)) atLineStart = s.EndsWith("\n"); }
		public static void WriteLine(string s) { Out.WriteLine(s); Out.Flush(); atLineStart = true; }
		/// <summary>Ends the line in progress, if any.</summary>
		public static void NewLine() { if (!atLineStart) WriteLine(""); }
	}
}
