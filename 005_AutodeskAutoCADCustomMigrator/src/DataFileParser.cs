/*
 * Converts a DataFile to XML and back by plugging hand-written reader and writer classes into
 * XmlSerializer instead of a type-mapped schema. DataFileParser is bound to one DataFile: on read
 * it marks it as parsing and lets the reader fill that same object, and on write it passes the
 * object to DataFilelSerializationWriter. Under DataFileRoot the writer emits a ProductInfo block
 * with optional environment variables, then the material library package through a standard
 * XmlSerializer, then the loose file list, then one RegistryNode per registry entry. Within each
 * node, every value is tagged by its runtime type.
 */
using System;

using System.Resources;
using Autodesk.AutoCAD.Internal;
using System.Xml.Serialization;
using System.Xml;
using System.Collections;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.CustomMigrator
{
	#region XmlSerializer derived classes
	internal class DataFileParser : XmlSerializer
	{
		public const int MaxByteValueCount = 4096; //Maximum of 4096 bytes per value to avoid a potential bug that causes AutoCAD to hang/crash	

		DataFile _datafile;

		/// <summary>
		/// Uses XmlSerializer's parameterless constructor, so no type mapping is built and all work
		/// goes through the overridden reader and writer factories.
		/// </summary>
		public DataFileParser(DataFile data)
		{
			_datafile = data;
		}

		protected override object Deserialize(XmlSerializationReader reader)
		{
			try 
			{
				// IsParsing stays true only while Read_DataFile runs and is reset in finally even
				// if reading throws; the cast relies on CreateReader supplying the reader.
				_datafile.IsParsing = true;
				((DataFileSerializationReader)reader).Read_DataFile(_datafile);
			}
			finally
			{
				_datafile.IsParsing = false;
			}

			// Returns the bound instance, the same object whose Open started the read.
			return _datafile;
		}


		protected override XmlSerializationReader CreateReader()
		{
			return new DataFileSerializationReader();
		}


		protected override void Serialize(object value, XmlSerializationWriter writer)
		{
			((DataFilelSerializationWriter)writer).Write_DataFile(value);
		}


		protected override XmlSerializationWriter CreateWriter()
		{
			return new DataFilelSerializationWriter();
		}
	}


	internal class DataFilelSerializationWriter : XmlSerializationWriter 
	{
		public void Write_DataFile(object o) 
		{
			this.WriteStartDocument();
			// A fixed comment text is written before the root element.
			this.Writer.WriteComment("Cuix_edit_warning");

			// A null object yields an empty DataFileRoot element rather than no root.
			if (o == null) 
			{
				WriteEmptyTag("DataFileRoot", null);
				return;
			}

			TopLevelElement();
			Write1_DataFile("DataFileRoot", null, ((DataFile)o), false);
		}

		void Write1_DataFile(string n, string ns, DataFile o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable)	WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			WriteStartElement("ProductInfo", null);
			WriteElementString("RegistryRootKey", o.RegRootKey);
			WriteElementString("ProductName", o.ProductName);
			WriteElementString("Version", o.Version);
			WriteElementString("ProductID", o.ProductID);
			WriteElementString("ProductTag", o.ProductTag);
			WriteElementString("Language", o.Language);
			WriteElementString("CurrentCulture", o.Culture);

			// The EnvironmentVariables wrapper is left out entirely when the dictionary is null or
			// empty; StringDictionary hands back its keys in lowercase.
			if (null != o.EnvVars && 0 < o.EnvVars.Count)
			{
				WriteStartElement("EnvironmentVariables", null);
				foreach (string key in o.EnvVars.Keys)
				{
					Write9_EnvVar("EnvironmentVariable", null, key, o.EnvVars[key], false);
				}
				WriteEndElement();
			}

			// Closes ProductInfo; every later section is its sibling under the root.
			WriteEndElement();

            // Write the packaged matlib files.
            XmlSerializer matlibSerializer = new XmlSerializer(typeof(MatLibFilePackage));
            // A separate type-mapped XmlSerializer writes the package through the same underlying
            // XmlWriter, so its element lands inline at this point.
            matlibSerializer.Serialize(Writer, o.MaterialLibraryFiles);

			// LooseFiles is written even when the collection is empty, giving an empty element.
			WriteStartElement("LooseFiles", null);
			for (int i = 0; i < o.LooseFiles.Count; i++)
			{
				WriteElementString("LooseFile", o.LooseFiles[i]);
			}

			WriteEndElement();

			if(null != o.RegNodes) 
			{
				for (int ii = 0; ii < o.RegNodes.Count; ii++ ) 
				{
					// Each entry must be a MachineRegEntry or the cast throws; RegistryNode
					// elements sit directly under the root with no wrapper element.
					Write3_RegNode("RegistryNode", null, ((MachineRegEntry)(o.RegNodes[ii])), false);
				}
			}

			WriteEndElement(o);
		}

		void Write3_RegNode(string n, string ns, MachineRegEntry o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			WriteElementString("NodeName", o.NodeName);
			Write4_RegValues("Values", ns, o.Values, false);
			WriteEndElement(o);
		}

		void Write4_RegValues(string n, string ns, RegValuePairCollection o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			for (int i = 0; i < o.Count; i++) 
			{
				RegValuePair oRegValuePair = o[i];

				// Dispatches on the exact runtime type: int becomes DWordValue, string StringValue
				// and byte[] ByteValue, while a value of any other type, such as long, produces no
				// element.
				if (oRegValuePair.Value.GetType() == typeof(int))
				{
					Write5_DWordValue("DWordValue", null, oRegValuePair, false);
				}
				else if (oRegValuePair.Value.GetType() == typeof(string))
				{
					Write6_StringValue("StringValue", null, oRegValuePair, false);
				}
				else if (oRegValuePair.Value.GetType() == typeof(byte[]))
				{
					Write7_ByteValue("ByteValue", null, oRegValuePair, false);
				}
			}
			WriteEndElement(o);
		}

		void Write5_DWordValue(string n, string ns, RegValuePair o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			WriteElementString("Name", ns, o.Name);
			// XmlConvert gives culture-independent text, so -5 is written as "-5" whatever the
			// current culture.
			WriteElementString("Value", ns, XmlConvert.ToString((int)o.Value));
			// The Files list is written only when it holds at least one name.
			if ((o.Files != null) && (o.Files.Count > 0)) 
			{
				Write8_RegValueFiles("Files", ns, o.Files, false);
			}
			WriteEndElement(o);
		}
		void Write6_StringValue(string n, string ns, RegValuePair o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			WriteElementString("Name", ns, o.Name);
			WriteElementString("Value", ns, (string)o.Value);
			if ((o.Files != null) && (o.Files.Count > 0)) 
			{
				Write8_RegValueFiles("Files", ns, o.Files, false);
			}
			WriteEndElement(o);
		}
		void Write7_ByteValue(string n, string ns, RegValuePair o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			WriteElementString("Name", o.Name);

			//Create byte subarray of 4096
			byte[] val = (byte[]) o.Value;
			// Values of MaxByteValueCount bytes or more are cut to their first 4096 bytes: a
			// 5000-byte value loses its last 904 bytes, while a value of exactly 4096 bytes is
			// copied with its content unchanged.
			if ( (val != null) && (val.Length >= DataFileParser.MaxByteValueCount) )
			{
				byte[] newVal = new byte[DataFileParser.MaxByteValueCount];
				Array.Copy (val, newVal, newVal.Length);
				val = newVal;
			}

			WriteStartElement("Value", ns, val);
			// WriteValue emits the bytes as base64 text.
			WriteValue((byte[])val);
			WriteEndElement(val);
			if ((o.Files != null) && (o.Files.Count > 0)) 
			{
				Write8_RegValueFiles("Files", ns, o.Files, false);
			}
			WriteEndElement(o);
		}
		void Write8_RegValueFiles(string n, string ns, StringCollection o, bool isNullable) 
		{
			if (o == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, o);
			foreach (string o_item in ((IEnumerable)o)) 
			{
				WriteElementString("FileName", o_item);
			}
			WriteEndElement(o);
		}

		void Write9_EnvVar(string n, string ns, string key, string value, bool isNullable) 
		{
			// With isNullable false, as every caller passes it, a null key writes nothing.
			if (key == null) 
			{
				if (isNullable) WriteNullTagLiteral(n, ns);
				return;
			}
			WriteStartElement(n, ns, key);
			WriteElementString("Key", key);
			WriteElementString("Value", value);
			WriteEndElement(key);
		}

		void NullStatement () 
		{
		}

		/// <summary>
		/// Required override of the abstract base member; this writer registers no callbacks.
		/// </summary>
		protected override void InitCallbacks() 
		{
		}
	}

	#endregion // XmlSerializer derived classes
}
