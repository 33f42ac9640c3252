// Part 005: the exchange data file read back as it was written (the reader was missing).
using System.Collections.Specialized;
using System.IO;
using Autodesk.AutoCAD.CustomMigrator;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Writes a data file from a filled-in product, then reads it into a second product object and
	/// checks that every kind of entry comes back: the product identity, environment variables,
	/// loose files, the favourite material library and registry values of three types.
	/// </summary>
	public class Part005Tests
	{
		[Fact]
		public void TheDataFileReadsBackWhatItWrote()
		{
			string dir = HostFixture.TempDir(), path = Path.Combine(dir, "MigrationDataFile.xml");
			var product = new ProductInfo { m_productName = "CAD 20", m_version = "20.0", m_productId = "ACAD", m_productTag = "001", m_languageTag = "409", m_regRootKey = @"Software\M\CAD\R20.0\ACAD-E001:409" };
			product.dataFile = new DataFile(path);
			// The data file gets the product identity before any entries are added, so the file
			// that is written carries it.
			product.dataFile.SetProductInfo(product);
			product.dataFile.EnvVars.Add("RoamableRootFolder", "/r/");
			product.dataFile.LooseFiles.Add("/r/a.txt");
			product.dataFile.MaterialLibraryFiles.MyFavMaterialLibrary = new MyFavMatLibFileInfo { Path = "/r/fav.matlib" };
			var node = new MachineRegEntry(product.m_regRootKey + @"\Profiles\p\General", product);
			// A string value with a file list attached: the round trip must keep the list as well
			// as the value.
			var withFile = new RegValuePair("ACAD", "/r/support");
			withFile.Files.Add("/r/support/bigfont.ini");
			node.Values.Set(withFile);
			node.Values.Set(new RegValuePair("CursorSize", 5));
			// With the int above and this byte array, three value kinds are covered (string with
			// files, number, binary). The 255 checks the top of the byte range.
			node.Values.Set(new RegValuePair("Bits", new byte[] { 1, 2, 255 }));
			product.dataFile.RegNodes.Add(node);
			product.dataFile.Save();

			// Only the data file is set here; the product fields stay empty until
			// PostProcessDataFile fills them from the file.
			var read = new ProductInfo { dataFile = new DataFile(path) };
			read.PostProcessDataFile();
			Assert.Equal(new[] { "ACAD", "001", "20.0", "409", "CAD 20" }, new[] { read.m_productId, read.m_productTag, read.m_version, read.m_languageTag, read.m_productName });
			Assert.Equal("/r/", read.dataFile.EnvVars["RoamableRootFolder"]);
			Assert.Equal("/r/a.txt", read.dataFile.LooseFiles[0]);
			Assert.Equal("/r/fav.matlib", read.dataFile.MaterialLibraryFiles.MyFavMaterialLibrary.Path);
			// The node is found by the name taken from the written node, so a changed name on
			// reading fails here.
			var values = ((MachineRegEntry)read.GetRegEntryFromFile(node.NodeName)).Values;
			Assert.Equal("/r/support/bigfont.ini", values.FindWithName("ACAD").Files[0]);
			Assert.Equal(5, values.FindWithName("CursorSize").Value);
			Assert.Equal(new byte[] { 1, 2, 255 }, values.FindWithName("Bits").Value);
			Directory.Delete(dir, true);
		}
	}
}
