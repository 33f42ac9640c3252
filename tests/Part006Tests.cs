// Parts 005 and 006: the settings program's jobs run from its own start (mono ValraTro.exe JOB), on a product
// registered in a test folder (see Part006Support.cs).
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Tests.SettingsProgram;

namespace Tests
{
	/// <summary>
	/// Each test runs the program as its own process against a SettingsProgram test folder and
	/// checks the registry files, the zips and the files it leaves. Every SettingsProgram is
	/// disposed, which deletes its folder.
	/// </summary>
	public class Part006Tests
	{
		/// <summary>The product with a profile holding two values and the plot-styles folder (with a plot style) that its
		/// PrinterStyleSheetDir names.</summary>
		static string Seed(SettingsProgram s)
		{
			// Product registers release 20.0. The empty value name writes the key's default value,
			// which here names Mine as the current profile.
			s.Product();
			s.Set(true, Root20 + @"\Profiles", "", "Mine");
			s.Set(true, Root20 + @"\Profiles\Mine\General", "CursorSize", 5);
			s.Set(true, Root20 + @"\Profiles\Mine\General", "Background", "Black");
			string ctb = s.Put(@"roaming20/Plotters\Plot Styles/mine.ctb", "ctb");
			s.Set(true, Root20 + @"\Profiles\Mine\General", "PrinterStyleSheetDir", s.Put(@"roaming20/Plotters\Plot Styles"));
			string wood = s.Put("roaming20/Support/wood.png", "png");
			s.Put("roaming20/Support/MyFavorites.matlib", "<MaterialLibrary><Dependency>" + wood + "</Dependency></MaterialLibrary>");
			return ctb;
		}

		/// <summary>
		/// The script gives one answer per line, taken in turn by the dialogs of an export.
		/// </summary>
		static string Export(SettingsProgram s, string zip) => s.Run("export", "OK\nFile name:=" + zip + "\nSave\nOK\n").Output;

		/// <summary>
		/// Single throws unless the zip holds exactly one data file, so every caller also checks
		/// that.
		/// </summary>
		static XDocument DataFile(string zip)
		{
			using (var z = ZipFile.OpenRead(zip))
			using (var r = z.Entries.Single(e => e.Name == "MigrationDataFile.xml").Open())
				return XDocument.Load(r);
		}

		[Fact]
		public void ExportWritesTheProfileValuesAndTheirFilesIntoTheZip()
		{
			using (var s = new SettingsProgram())
			{
				string ctb = Seed(s), zip = s.Put("out.zip");
				Export(s, zip);
				// Node names are expected in lower case because SettingsProgram.Set stores key
				// folders lowercased.
				var general = DataFile(zip).Root.Elements("RegistryNode").Single(n => ((string)n.Element("NodeName")).EndsWith(@"\Profiles\mine\general"));
				Assert.Equal("5", general.Descendants("DWordValue").Single(v => (string)v.Element("Name") == "CursorSize").Element("Value").Value);
				// The folder value carries a file list that names the plot style inside the
				// folder.
				Assert.Equal(ctb, general.Descendants("StringValue").Single(v => (string)v.Element("Name") == "PrinterStyleSheetDir").Element("Files").Element("FileName").Value);
				using (var z = ZipFile.OpenRead(zip))
					foreach (var file in new[] { "Plotters/Plot Styles/mine.ctb", "Support/MyFavorites.matlib", "Support/wood.png" })
						Assert.Contains(z.Entries, e => e.FullName.EndsWith(file));
				// The export reads the live settings; it must not rewrite them.
				Assert.Equal("5", s.Get(true, Root20 + @"\Profiles\Mine\General", "CursorSize"));
				// Put without text returns the path, so this compares against the folder string
				// Seed wrote.
				Assert.Equal(s.Put(@"roaming20/Plotters\Plot Styles"), s.Get(true, Root20 + @"\Profiles\Mine\General", "PrinterStyleSheetDir"));
			}
		}

		[Fact]
		public void ExportEndsWithoutAZipWhenADialogIsCancelledOrTheProductRuns()
		{
			using (var s = new SettingsProgram())
			{
				Seed(s);
				// The first run cancels the first dialog; the next run cancels at the file dialog.
				// Neither may leave a zip anywhere in the test folder.
				s.Run("export", "cancel\n");
				s.Run("export", "OK\n*cancel*\n");
				Assert.Empty(Directory.GetFiles(s.W, "*.zip", SearchOption.AllDirectories));
				// The process named ACAD stands for the running product. It is killed and awaited
				// before the asserts, so it does not outlive the folder.
				using (var product = s.RunningProduct())
				{
					var (code, output) = s.Run("export", "OK\n");
					product.Kill();
					product.WaitForExit();
					// Exit code 1, and the export dialog is never reached.
					Assert.Equal(1, code);
					Assert.DoesNotContain("[dialog Export settings]", output);
				}
			}
		}

		[Fact]
		public void ImportRestoresTheExportedValuesAndFiles()
		{
			using (var s = new SettingsProgram())
			{
				// fav is the favourites library Seed already wrote; Put without text only gives
				// its path.
				string ctb = Seed(s), zip = s.Put("out.zip"), fav = s.Put("roaming20/Support/MyFavorites.matlib");
				Export(s, zip);
				// the zip also lists a user library (the zipped favourite file) for the profile Mine
				using (var z = ZipFile.Open(zip, ZipArchiveMode.Update))
				{
					// The data file is replaced by a new entry with the same full name, so the
					// import finds it where the export put it.
					var entry = z.Entries.Single(e => e.Name == "MigrationDataFile.xml");
					XDocument data;
					using (var r = entry.Open()) data = XDocument.Load(r);
					data.Root.Element("MaterialLibraries").Element("UserMaterialLibraries").Add(new XElement("UserMatLibFileInfo",
						new XElement("Path", fav), new XElement("Name", "Woods"), new XElement("Profiles", new XElement("string", "Mine"))));
					string name = entry.FullName;
					entry.Delete();
					using (var w = z.CreateEntry(name).Open()) data.Save(w);
				}
				string storage = s.Put("roaming20/Support/Profiles/Mine/Profile.aws", "<MaterialBrowserState><Libraries /></MaterialBrowserState>");
				// The changed value and the deleted files below must all come back from the zip
				// for the asserts to pass.
				s.Set(true, Root20 + @"\Profiles\Mine\General", "CursorSize", 9);
				foreach (var file in new[] { ctb, fav, s.Put("roaming20/Support/wood.png") })
					File.Delete(file);
				var (code, output) = s.Run("import", "File name:=" + zip + "\nOpen\nok\n");
				Assert.Contains("[dialog Import settings] viewLog ok", output);
				Assert.Equal("5", s.Get(true, Root20 + @"\Profiles\Mine\General", "CursorSize"));
				Assert.True(File.Exists(ctb) && File.Exists(fav) && File.Exists(s.Put("roaming20/Support/wood.png")));
				var library = XDocument.Load(storage).Descendants("Library").Single();
				Assert.Equal(new[] { "Woods", fav }, new[] { (string)library.Attribute("name"), (string)library.Attribute("file") });
			}
		}

		/// <summary>A settings zip of the product (root, version, language) whose profile sets CursorSize to 1.</summary>
		static string PackageOf(SettingsProgram s, string name, string root, string version, string language)
		{
			// The data file sits in a sub folder x/, so the program has to find it by file name
			// rather than by full path.
			string zip = s.Put(name), profiles = root + @"\Profiles";
			using (var z = ZipFile.Open(zip, ZipArchiveMode.Create))
			using (var w = new StreamWriter(z.CreateEntry("x/MigrationDataFile.xml").Open()))
				w.Write("<DataFileRoot><ProductInfo><RegistryRootKey>" + root + "</RegistryRootKey><Version>" + version + "</Version><ProductID>ACAD</ProductID>"
					+ "<ProductTag>001</ProductTag><Language>" + language + "</Language></ProductInfo><RegistryNode><NodeName>" + profiles + "</NodeName><Values /></RegistryNode>"
					+ "<RegistryNode><NodeName>" + profiles + @"\mine</NodeName><Values /></RegistryNode><RegistryNode><NodeName>" + profiles + @"\mine\general</NodeName>"
					+ "<Values><DWordValue><Name>CursorSize</Name><Value>1</Value></DWordValue></Values></RegistryNode></DataFileRoot>");
			return zip;
		}

		[Fact]
		public void ImportRefusesAnotherProductsZipAndFilesThatAreNoSettingsZip()
		{
			using (var s = new SettingsProgram())
			{
				Seed(s);
				string plain = s.Put("plain.zip"), text = s.Put("text.zip", "not a zip");
				using (var z = ZipFile.Open(plain, ZipArchiveMode.Create))
					z.CreateEntry("readme.txt");
				// The refused packages are: another release's root (18.0), the same release in
				// language 407, a zip without a data file, and a text file that is no zip.
				var refused = new[] { PackageOf(s, "other.zip", Root18, "18.0", "409"), PackageOf(s, "german.zip", Root20, "20.0", "407"), plain, text };
				foreach (var zip in refused)
				{
					var (code, output) = s.Run("import", "File name:=" + zip + "\nOpen\nOK\n");
					Assert.DoesNotContain("viewLog", output);
					// After each refusal, Seed's value is unchanged and no data file has been put
					// in the Migration folder.
					Assert.Equal("5", s.Get(true, Root20 + @"\Profiles\Mine\General", "CursorSize"));
					Assert.False(File.Exists(s.Put("roaming20/Migration/MigrationDataFile.xml")));
				}
				// The same package in the product's own language is taken.
				s.Run("import", "File name:=" + PackageOf(s, "own.zip", Root20, "20.0", "409") + "\nOpen\nok\n");
				Assert.Equal("1", s.Get(true, Root20 + @"\Profiles\Mine\General", "CursorSize"));
			}
		}

		[Fact]
		public void ABadRulesFileLeavesTheRegistryOutOfTheExportAndIsLogged()
		{
			using (var s = new SettingsProgram())
			{
				Seed(s);
				// The broken rules file goes into a copy of the program so that the shared program
				// folder keeps the good one. The XML is never closed.
				s.CopyProgram();
				File.WriteAllText(Path.Combine(Path.GetDirectoryName(s.Program), "ValraTro.xml"), "<Migration><AppProfile>");
				string zip = s.Put("out.zip");
				Export(s, zip);
				Assert.Empty(DataFile(zip).Root.Elements("RegistryNode"));
				Assert.Contains("ValraTro.xml cannot be read", File.ReadAllText(s.Put("roaming20/Migration/Migration.log")));
				// Such a zip (no Profiles node) still imports its files.
				File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ValraTro.xml"), Path.Combine(Path.GetDirectoryName(s.Program), "ValraTro.xml"), true);
				File.Delete(s.Put("roaming20/Support/MyFavorites.matlib"));
				s.Run("import", "File name:=" + zip + "\nOpen\nok\n");
				Assert.True(File.Exists(s.Put("roaming20/Support/MyFavorites.matlib")));
			}
		}

		[Fact]
		public void ExportOfAProductNeverStartedOffersToStartIt()
		{
			using (var s = new SettingsProgram())
			{
				s.Product();
				// Deleting home also deletes the user registry (Mono keeps HKCU under
				// $HOME/.mono), so the product looks as if it was never started.
				Directory.Delete(Path.Combine(s.W, "home"), true);
				var (code, output) = s.Run("export", "Launch\n");
				Assert.Contains("[dialog Launch the program] MessageBody btnLaunch btnCancel", output);
				Assert.Equal(1, code);
				// The fake acad.exe from Product writes started.log, which proves the program
				// launched it.
				Assert.True(File.Exists(s.Put("install20/started.log")));
			}
		}

		[Fact]
		public void ResetBacksUpThenDeletesTheUserSettingsAndStartsTheProduct()
		{
			using (var s = new SettingsProgram())
			{
				Seed(s);
				string local = s.Put("local20/cache/a.txt", "a"), roaming = s.Put("roaming20/Support/my.pat", "*P,p\n"), zip = s.Put("backup.zip");
				// The answers take the reset through the path that makes a backup into backup.zip.
				var (code, output) = s.Run("reset", "1001\nFile name:=" + zip + "\nSave\n1\n");
				Assert.Contains("[task dialog TaskDialog_ConfirmWithBackup]", output);
				Assert.False(s.KeyExists(Root20));
				Assert.False(File.Exists(local) || File.Exists(roaming));
				// The Migration folder is left in place even though the other user settings are
				// gone.
				Assert.True(Directory.Exists(s.Put("roaming20/Migration")));
				using (var z = ZipFile.OpenRead(zip))
					Assert.Contains(z.Entries, e => e.FullName.EndsWith("roaming20/Support/my.pat"));
				// acad.exe echoes ValraTro_SuppressMigration, so this shows the product was
				// started with it set to true.
				Assert.Equal("started suppress=true", File.ReadAllText(s.Put("install20/started.log")).Trim());
			}
		}

		[Fact]
		public void ResetStopsWhileTheProductRunsOrNeverRanAndRefusesABackupInsideTheSettings()
		{
			using (var s = new SettingsProgram())
			{
				Seed(s);
				string file = s.Put("roaming20/Support/my.pat", "*P,p\n");
				using (var product = s.RunningProduct())
				{
					string output = s.Run("reset", "").Output;
					product.Kill();
					product.WaitForExit();
					Assert.Contains("[task dialog TaskDialog_ProductIsRunning]", output);
				}
				// A backup target inside roaming20, which is among the settings being reset,
				// brings up the select-different-folder dialog; *cancel* ends the run.
				Assert.Contains("[task dialog TaskDialog_SelectDifferentFolder]", s.Run("reset", "1001\nFile name:=" + s.Put("roaming20/b.zip") + "\nSave\n1\n*cancel*\n").Output);
				// A different first answer leads to the request-for-backup dialog.
				Assert.Contains("[task dialog TaskDialog_RequestForBackup]", s.Run("reset", "2\n").Output);
				// None of the reset runs above deleted the file or the user key.
				Assert.True(File.Exists(file) && s.KeyExists(Root20));
				// Removes the MiniDump key, which holds the SessionStartCount that Product set to
				// 3. After that, reset finds no settings to reset and leaves the file in place.
				Directory.Delete(Path.Combine(s.W, "home", ".mono", "registry", "CurrentUser", "software", "maker", "cad", "r20.0", "acad-e001:409", "minidump"), true);
				Assert.Contains("[task dialog TaskDialog_NoSettingsToReset]", s.Run("reset", "").Output);
				Assert.True(File.Exists(file));
			}
		}

		/// <summary>Release 18.0 with a profile, tool palettes, customized files and a favourite material library.</summary>
		static void SeedEarlierRelease(SettingsProgram s)
		{
			// Both releases are installed, each with UserDataCache folders for both palette
			// schemes.
			s.Product();
			s.Product("18.0");
			foreach (var v in new[] { "18", "20" })
				foreach (var scheme in new[] { "ToolPalette", "AuthorPalette" })
					Directory.CreateDirectory(Path.Combine(s.W, "install" + v, @"UserDataCache\Support\" + scheme));
			s.Set(true, Root18 + @"\Profiles", "", "Mine");
			s.Set(true, Root18 + @"\Profiles\Mine\General", "CursorSize", 7);
			s.Set(true, Root18 + @"\Profiles\Mine\Editor Configuration", "UcsIconSize", 50);
			s.Set(true, Root18 + @"\Profiles\Mine\General", "ToolPalettePath", s.Put("roaming18/Support/ToolPalette"));
			// The catalog and its palette are marked as user-modified; the palette holds one tool.
			s.Put("roaming18/Support/ToolPalette/Mine.atc", "<Catalog ID='{11111111-1111-1111-1111-111111111111}' Modified='true'>"
				+ "<Palette ID='{22222222-2222-2222-2222-222222222222}' Modified='true'><Tool ID='{33333333-3333-3333-3333-333333333333}'/></Palette></Catalog>");
			s.Put("roaming18/Support/acad.lin", "*DASHED2,my dashes\nA,.5,-.25\n");
			s.Put("roaming20/Support/acad.lin", "*CONTINUOUS,Solid\nA,0\n");
			s.Put("roaming18/Support/acad.pgp", "ZZ, *ZOOM\n");
			s.Put("roaming20/Support/acad.pgp", "L, *LINE\n");
			s.Put("roaming18/Support/acad.pat", "*MYHATCH,mine\n0, 0,0, 0,1\n");
			s.Put("roaming18/Support/MyFavorites.matlib", "<MaterialLibrary />");
		}

		[Fact]
		public void MigrationTakesTheEarlierReleasesSettingsOverOnce()
		{
			using (var s = new SettingsProgram())
			{
				SeedEarlierRelease(s);
				// The release is picked by its product name, CAD 18, which Product wrote as
				// ProductName.
				string output = s.Run("migrate", "releases=CAD 18\nmigrate\n").Output;
				Assert.Contains("[window Migrate settings] releases migrate cancel", output);
				Assert.Equal("7", s.Get(true, Root20 + @"\Profiles\Mine\General", "CursorSize"));
				// An icon size of a release before 18.1 is converted to the new scale (50 -> 71).
				Assert.Equal("71", s.Get(true, Root20 + @"\Profiles\Mine\Editor Configuration", "UcsIconSize"));
				Assert.Contains("*DASHED2", File.ReadAllText(s.Put("roaming20/Support/acad.lin")));
				Assert.Contains("*CONTINUOUS", File.ReadAllText(s.Put("roaming20/Support/acad.lin")));
				Assert.Contains("*ZOOM", File.ReadAllText(s.Put("roaming20/Support/acad.pgp")));
				Assert.True(File.Exists(s.Put("roaming20/Support/acad.pat")));
				Assert.True(File.Exists(s.Put("roaming20/Support/MyFavorites.matlib")));
				Assert.Equal(s.Put("roaming20/Support/ToolPalette"), s.Get(true, Root20 + @"\Profiles\Mine\General", "ToolPalettePath"));
				// The palette is expected as a linked file under Palettes, named after its braced
				// ID, as the ToolPalette code writes links.
				Assert.True(File.Exists(s.Put("roaming20/Support/ToolPalette/Palettes/{22222222-2222-2222-2222-222222222222}.atc")));
				// The recorded AutoMigrate and MigrationPath are what make the second run below
				// show the Settings Utility dialog instead of the migration window.
				Assert.Equal("0", s.Get(true, Root20, "AutoMigrate"));
				Assert.Equal("18.0", s.Get(true, Root20 + @"\Customization", "MigrationPath"));

				output = s.Run("migrate", "cancel\n").Output;
				Assert.Contains("[dialog Settings Utility] ok cancel", output);
				Assert.DoesNotContain("[window", output);
			}
		}

		[Fact]
		public void SuppressedMigrationOnlyRecordsItAndAProductNotRunOrRunningStopsIt()
		{
			using (var s = new SettingsProgram())
			{
				SeedEarlierRelease(s);
				// With migration suppressed and the product check skipped, only AutoMigrate = 3 is
				// written and no window opens.
				var (code, output) = s.Run("migrate /skipacadcheck", "", "true");
				Assert.Equal("3", s.Get(true, Root20, "AutoMigrate"));
				Assert.DoesNotContain("[window", output);
				using (var product = s.RunningProduct())
				{
					// A running product makes migrate end with exit code 1.
					code = s.Run("migrate", "OK\n").Code;
					product.Kill();
					product.WaitForExit();
					Assert.Equal(1, code);
				}
				// Without home the product looks never run, and migrate again ends with 1 and no
				// window.
				Directory.Delete(Path.Combine(s.W, "home"), true);
				(code, output) = s.Run("migrate", "OK\n");
				Assert.Equal(1, code);
				Assert.DoesNotContain("[window", output);
			}
		}
	}
}
