/*
 * Holds one product's migration data and reads or writes it as a single XML file. The data covers
 * product identity, culture, registry nodes, environment variables, loose files and material
 * library files. Open and Save hand the stream to DataFileParser, which fills this same instance
 * on read and writes it back on save, and IsParsing is true only while that read runs. Save writes
 * to FileName, so Open, SaveAs or a direct assignment must set that path first.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public class DataFile
    {
		#region constructors

		public DataFile()
		{
			//Default constructor
			IsParsing = false;
			RegNodes = new System.Collections.ArrayList();
			// Defaults to the running thread's culture name, such as "en-US".
			Culture = System.Globalization.CultureInfo.CurrentCulture.Name;
			EnvVars = new StringDictionary();
            LooseFiles = new StringCollection();
            MaterialLibraryFiles = new MatLibFilePackage();
		}

		public DataFile(string filename) : this()
		{
			// The default constructor runs first, so every collection exists before the parser
			// fills them; a missing file is created at once instead of read.
			Open(filename);
		}
		#endregion


		#region properties

		public bool IsParsing { get; set; }
		public string FileName { get; set; }
		public string ProductName { get; set; }
		public string ProductID { get; set; }
		public string ProductTag { get; set; }
		public string Language { get; set; }
		public string Culture { get; set; }
		public string Version { get; set; }
		public string RegRootKey { get; set; }
		public System.Collections.ArrayList RegNodes { get; private set; }
		public StringDictionary EnvVars { get; private set; }
		public StringCollection LooseFiles { get; private set; }
		public MatLibFilePackage MaterialLibraryFiles { get; set; }
		#endregion


		#region public methods

		public void SetProductInfo(ProductInfo prodInfo)
		{
			ProductName = prodInfo.m_productName;
			Version = prodInfo.m_version;
			ProductID = prodInfo.m_productId;
			ProductTag = prodInfo.m_productTag;
			Language = prodInfo.m_languageTag;
			RegRootKey = prodInfo.m_regRootKey;
		}


		public void SetSourceVariables(EnvVar srcEnvVar)
		{
			// StringDictionary keys are case-insensitive and Add throws on a key already present,
			// so keys that overlap earlier calls, or differ only in case, stop the loop partway;
			// existing entries are never cleared.
			foreach (string key in srcEnvVar.GetKeys())
			{
				EnvVars.Add(key, srcEnvVar.GetValue(key));
			}
		}


		#endregion //public methods

		#region internal methods

		internal bool Open(string filename)
		{
			// FileName is set first so that Save, used when the file does not exist, writes the
			// current defaults to this path and its result becomes Open's result.
			this.FileName = filename;

			//  Create new file if necessary
			if ( !System.IO.File.Exists(filename) )
				return Save();

			FileStream fs = null;
			try
			{
				//  Open existing file
				//  Access.ReadWrite with Read share keeps others from writing while we read.
				fs = new FileStream(filename, FileMode.Open, FileAccess.ReadWrite, FileShare.Read);
				DataFileParser dfp = new DataFileParser(this);
				// The overridden CreateReader and Deserialize fill this instance in place, so the
				// returned object is not needed.
				dfp.Deserialize(fs);
				fs.Close();
			}
			catch(IOException exc)
			{
				string m = "MSG_FileReadError";
				m = string.Format(m, Path.GetFileName(FileName));
				throw(exc);
			}
			catch(UnauthorizedAccessException exc2)
			{
				string m = "MSG_FileAccessError";
				m = string.Format(m, Path.GetFileName(FileName));
				throw(exc2);
			}
			finally
			{
				// Closes the stream when parsing throws; after the Close above, a second Close has
				// no effect.
				if (fs != null)
					fs.Close();
			}
			return true;
		}

		public bool Save()
		{
			try
			{
				// FileMode.Create replaces any existing file content.
				using (FileStream fs = new FileStream(FileName, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
				XmlSerializer xs = new DataFileParser(this);
				xs.Serialize(fs, this);
				fs.Close();
				}
				return true;
			}
			catch(IOException exc)
			{
				string m = "MSG_UnableToSaveFileIOError";
				m = string.Format(m, Path.GetFileName(FileName));
				throw(exc);
			}
			catch(UnauthorizedAccessException exc2)
			{
				string m = String.Empty;
				if(System.IO.File.Exists(FileName))
				{
					m = "MSG_UnableToSaveFileWriteProtected";
					m = string.Format(m, Path.GetFileName(FileName));
				}
				else
				{
					m = "MSG_UnableToCreateFileDirAccess";
					m = string.Format(m, FileName);
				}
				throw(exc2);
			}
		}


		internal bool SaveAs(string filename)
		{
			// FileName keeps the new path even when Save throws.
			this.FileName = filename;
			return Save();
		}
		#endregion //internal methods
    }
}
