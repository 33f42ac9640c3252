// Test support for parts 005 and 006: the settings program runs as its own process (mono ValraTro.exe ...) with
// its registry (Mono keeps it in files: HKLM under MONO_REGISTRY_PATH, HKCU under $HOME/.mono/registry), its
// home and its temporary folder in a test folder; the script on standard input drives its dialogs.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Tests
{
	public sealed class SettingsProgram : IDisposable
	{
		public const string Root20 = @"Software\Maker\CAD\R20.0\ACAD-E001:409";
		public const string Root18 = @"Software\Maker\CAD\R18.0\ACAD-B001:409";
		public readonly string W = HostFixture.TempDir();
		public string Program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ValraTro.exe");
		string Hklm => Path.Combine(W, "reg", "LocalMachine");
		string Hkcu => Path.Combine(W, "home", ".mono", "registry", "CurrentUser");

		static string KeyDir(string hive, string key) => Path.Combine(new[] { hive }.Concat(key.ToLowerInvariant().Split('\\')).ToArray());

		/// <summary>Writes a registry value in Mono's file format (an int, a string or a byte array).</summary>
		public void Set(bool user, string key, string name, object value)
		{
			string dir = KeyDir(user ? Hkcu : Hklm, key), file = Path.Combine(dir, "values.xml");
			Directory.CreateDirectory(dir);
			var doc = File.Exists(file) ? XDocument.Load(file) : new XDocument(new XElement("values"));
			doc.Root.Elements("value").Where(v => (string)v.Attribute("name") == name).Remove();
			string type = value is int ? "int" : value is byte[] ? "bytearray" : "string";
			doc.Root.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", type),
				value is byte[] b ? Convert.ToBase64String(b) : value.ToString()));
			doc.Save(file);
		}

		public string Get(bool user, string key, string name)
		{
			string file = Path.Combine(KeyDir(user ? Hkcu : Hklm, key), "values.xml");
			return File.Exists(file) ? (string)XDocument.Load(file).Root.Elements("value").FirstOrDefault(v => (string)v.Attribute("name") == name) : null;
		}

		public bool KeyExists(string key) => Directory.Exists(KeyDir(Hkcu, key));

		/// <summary>An installed product (release 20.0 or 18.0) that has been run; its folders live in the test folder.</summary>
		public string Product(string release = "20.0")
		{
			string v = release.Split('.')[0], key = release == "20.0" ? Root20 : Root18;
			Set(false, key, "ProductName", "CAD " + v);
			foreach (var (name, folder) in new[] { ("AcadLocation", "install"), ("RoamableRootFolder", "roaming"), ("LocalRootFolder", "local"), ("AllUsersFolder", "allusers") })
			{
				Set(false, key, name, Path.Combine(W, folder + v));
				Directory.CreateDirectory(Path.Combine(W, folder + v));
			}
			Directory.CreateDirectory(Path.Combine(W, "roaming" + v, "Support"));
			// The executable the program starts: it records that it was started.
			File.WriteAllText(Path.Combine(W, "install" + v, "acad.exe"), "#!/bin/sh\necho \"started suppress=$ValraTro_SuppressMigration\" >> \"$(dirname \"$0\")/started.log\"\n");
			Process.Start("chmod", "+x " + Path.Combine(W, "install" + v, "acad.exe")).WaitForExit();
			Set(true, key + @"\MiniDump", "SessionStartCount", 3);
			return key;
		}

		public string Put(string relative, string text = null)
		{
			string path = Path.Combine(W, relative);
			if (text != null) { Directory.CreateDirectory(Path.GetDirectoryName(path)); File.WriteAllText(path, text); }
			return path;
		}

		/// <summary>Runs the program with the script on its standard input; returns the exit code and the output.</summary>
		public (int Code, string Output) Run(string args, string script, string suppress = null)
		{
			var psi = new ProcessStartInfo("mono", "\"" + Program + "\" " + args)
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
			};
			psi.EnvironmentVariables["HOME"] = Path.Combine(W, "home");
			psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(W, "reg");
			psi.EnvironmentVariables["TMPDIR"] = Directory.CreateDirectory(Path.Combine(W, "tmp")).FullName;
			if (suppress != null) psi.EnvironmentVariables["ValraTro_SuppressMigration"] = suppress;
			using (var p = Process.Start(psi))
			{
				var err = p.StandardError.ReadToEndAsync();
				p.StandardInput.Write(script);
				p.StandardInput.Close();
				string output = p.StandardOutput.ReadToEnd();
				if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(output); }
				return (p.ExitCode, output + err.Result);
			}
		}

		/// <summary>A copy of the program in its own folder (to give it another rules file).</summary>
		public void CopyProgram()
		{
			string from = Path.GetDirectoryName(Program), to = Directory.CreateDirectory(Path.Combine(W, "program")).FullName;
			var names = new[] { "ValraTro.exe", "ValraTro.exe.config", "CustomMigrator.dll", "SettingsStandIns.dll", "Host.exe", "Newtonsoft.Json.dll", "Identity.ini", "ValraTro.xml" };
			foreach (var f in Directory.GetFiles(from).Where(f => names.Contains(Path.GetFileName(f)) || Path.GetFileName(f).StartsWith("System.") && f.EndsWith(".dll")))
				File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
			Program = Path.Combine(to, "ValraTro.exe");
		}

		/// <summary>Starts a process named like the product (ACAD) for the "product is running" checks.</summary>
		public Process RunningProduct()
		{
			string exe = Path.Combine(W, "ACAD");
			File.Copy("/bin/sleep", exe);
			Process.Start("chmod", "+x " + exe).WaitForExit();
			return Process.Start(exe, "60");
		}

		public void Dispose()
		{
			try { Directory.Delete(W, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
		}
	}
}
