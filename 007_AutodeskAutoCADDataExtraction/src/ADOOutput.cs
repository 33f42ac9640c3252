using System;
using System.Collections.Generic;
using System.Collections;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Security;

using Autodesk.AutoCAD.Internal;

namespace Autodesk.AutoCAD.DataExtraction
{
    /// <summary>
    /// Class to handle writing the extracted data to the various supported formats
    /// </summary>
    public class AdoOutput
    {
        /// <summary>
        /// Enumeration for the different types supported file formats.
        /// </summary>
        public enum OutputType
        {
            none,
            xls,
            mdb,
            xml,
            csvSystemDefault,
            csvAnsi,
            csvUnicode,
            tabSystemDefault,
            tabAnsi,
            tabUnicode
        };

        //
        // There should be no public constructors for this class, since
        // it is simply a convenient way to group all of the public
        // utility routines into one place
        //
        private AdoOutput()
        {
        }

        #region Local Utility Methods

        /// <summary>
        /// Extracts the Microsoft Access (.mdb) database template file from
        /// the embedded resources repository.
        /// </summary>
        /// <param name="ot">The format of the output file</param>
        /// <param name="destfile">The fully qualified path to write the file</param>
        /// <returns></returns>
        internal static bool extractSeedFileFromResource(OutputType ot, string destfile)
        {
            if (String.IsNullOrEmpty(destfile))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "destfile");
            }

            FileStream   fs = null;
            Stream       s = null;
            IResourceReader reader = null;

            try
            {
                //
                // Setup the filter for which resource we need
                //
                string key = "";
                if (OutputType.mdb == ot)
                {
                    key = "seed.mdb";
                }
                else if (OutputType.xls == ot)
                {
                    key = "seed.xls";
                }
                else
                {
                    DebugUtil.Assert(false);
                    return false;
                }

                //
                // Now extract that seed file and write it to disk
                // Note DataExtraction.GlobalResources.resources - the actual
                // embedded resource name is the root namespace name (DataExtraction)
                // plus rc generated embedded resource name
                // GlobalResources.resources
                // Retrieve our embedded resources and copy the file out to disk
                // The resource management framework adds the namespace
                // even if the seed file was added to the project root
                //
                fs = new FileStream(destfile, FileMode.Create);
                s = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                    "Autodesk.AutoCAD.DataExtraction.GlobalResources.resources"
                );

                //
                // If the stream is null it could be because the
                // assembly has been renamed prior to release
                //
                if (null == s)
                {
                    s = Assembly.GetExecutingAssembly().GetManifestResourceStream(
                        "DataExtraction.GlobalResources.resources"
                    );
                }

                reader = new ResourceReader(s);
                IDictionaryEnumerator resEnum = reader.GetEnumerator();
                string dictionaryEntryKeyName = "";
                while (resEnum.MoveNext())
                {
                    dictionaryEntryKeyName = resEnum.Key.ToString();
                    if (dictionaryEntryKeyName.CompareTo(key) == 0)
                    {
                        byte[] buf = (byte[])resEnum.Value;
                        fs.Write(buf, 0, buf.Length); //copy to the path passed in
                        break;
                    }
                }
            }
            finally
            {
                //
                // We're being good citizens here and closing the
                // reader explicitly
                //
                if (null != reader)
                {
                    reader.Close();
                    reader = null;
                }

                //
                // Close the file stream
                //
                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }

                //
                // Close our resource stream
                //
                if (null != s)
                {
                    s.Close();
                    s = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Takes a connection string and returns true if the format provided is
        /// handled as an ASCII delimited text file.
        /// </summary>
        /// <param name="ot">The outputtype</param>
        /// <returns>Returns true if the type is a ASCII delimited text file</returns>
        private static bool isTextFormat(OutputType ot)
        {
            return ((OutputType.csvSystemDefault == ot) ||
                (OutputType.csvAnsi == ot) ||
                (OutputType.csvUnicode == ot) ||
                (OutputType.tabSystemDefault == ot) ||
                (OutputType.tabAnsi == ot) ||
                (OutputType.tabUnicode == ot));
        }

        /// <summary>
        /// Takes a connection string and returns true if the format provided is
        /// handled as an ASCII encoded text file. Default system encoding is
        /// considered to be ANSI.
        /// </summary>
        /// <param name="ot">The outputtype</param>
        /// <returns>Returns true if the type is a UNICODE delimited text file</returns>
        private static bool isAnsiTextFormat(OutputType ot)
        {
            return ot.ToString().EndsWith("Ansi");
        }

        /// <summary>
        /// Takes a connection string and returns true if the format provided is
        /// handled as an UNICODE encoded text file.
        /// </summary>
        /// <param name="ot">The outputtype</param>
        /// <returns>Returns true if the type is a UNICODE delimited text file</returns>
        private static bool isUnicodeTextFormat(OutputType ot)
        {
            return ot.ToString().EndsWith("Unicode");
        }

        /// <summary>
        /// Helper routine to build a connection string for our resource data which
        /// is formatted from the outputFileNameBox
        /// </summary>
        /// <param name="filename">The path to our template database</param>
        /// <param name="ot">The type of file to save as</param>
        /// <returns>Returns a valid connection string</returns>
        private static
            string getConnectString(string filename, OutputType ot) 
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "filename");
            }

            //
            // Handle the text formats first.  For text formats
            // ADO requires the path to the file, not the path and
            // filename
            //
            if (isTextFormat(ot))
            {
                FileInfo fi = new FileInfo(filename);
                return String.Format(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source='{0}'", fi.DirectoryName) +
                    ";Extended Properties='text;HDR=yes;FMT=Delimited'";
            }

            //
            // Handle the Access & Excel formats, here file is a file
            //
            string connectString = String.Format(@"Provider=Microsoft.Jet.OLEDB.4.0; Data Source='{0}'", filename);
            if (OutputType.xls == ot)
            {
                //
                // Be sure the first column (expected to be MtextID is at least
                // 16 characters wide or numbers will overflow and be
                // written in exponential notation.
                // THIS IS HANDLED WITH A REGISTRY HACK THAT'S
                // EXPLAINED HERE.
                // http://support.microsoft.com/default.aspx?scid=kb;en-us;194124
                // REGISTRY HACK -- EMPIRICAL PROOF SUPPORTS THAT THE REGISTRY MUST BE FIXED
                //
                connectString = connectString + ";Extended Properties='Excel 8.0;HDR=YES';";
            }
            return connectString;
        }

        /// <summary>
        /// Writes the schema.ini file to disk. Properly formatting
        /// file will force ADO to enumerate csv, tab-delimited or pipe
        /// text files to enable SQL access to the data.
        /// </summary>
        /// <param name="directory">The fully qualified directory path where the files
        /// will be written to with this schema.ini file.</param>
        /// <param name="ds">The DataSet to be written to the directory.</param>
        /// <param name="ot">The DataExtraction.OutputType value (text only)</param>
        private static bool createTextOuputSchema(string directory, DataSet ds, OutputType ot)
        {
            if (String.IsNullOrEmpty(directory))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "directory");
            }
            if (null == ds)
            {
                throw new System.ArgumentNullException("ds");
            }
            DebugUtil.Assert(
                true == isTextFormat(ot), "Invalid outputtype");

            //
            // Setup our schema.ini file header
            //
            string schemaline = "Format={0}";
            if (ot.ToString().StartsWith("csv"))
            {
                schemaline = String.Format(schemaline, "CSVDelimited");
            } 
            else if (ot.ToString().StartsWith("tab"))
            {
                schemaline = String.Format(schemaline, "TabDelimited");
            }
            else
            {
                DebugUtil.Assert(false, "Invalid OutputType");
                return false;
            }
            string charsetline = "";

            //
            // Header is formatted, data on the sample rows
            // will be appended to the current buffer
            //
            Encoding enc = getEncoding(ot);
            FileStream fs = null;
            StreamWriter writer = null;
            bool retValue = false;
            try
            {
                fs = new FileStream(
                    directory + "\\schema.ini",
                    FileMode.Create);
                writer = new StreamWriter(fs, enc);
                foreach (DataTable dt in ds.Tables)
                {
                    writer.WriteLine("[" + dt.TableName + "]");
                    writer.WriteLine(schemaline);
                    writer.WriteLine("ColNameHeader=True");
                    if (charsetline.Length > 0)
                        writer.WriteLine(charsetline);
                }
                retValue = true;
            }
            finally
            {
                if (null != writer)
                {
                    writer.Close();
                }
                if (null != fs)
                {
                    fs.Close();
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the proper System.Text.Encoding instance based on
        /// the output type and operating system.
        /// </summary>
        /// <param name="ot">The requested OutputType from the user.</param>
        /// <returns>Reserved for future expansion, will always be UTF8 for all OS</returns>
        private static Encoding getEncoding(OutputType ot)
        {
            DebugUtil.Assert(true == isTextFormat(ot));
            return Encoding.UTF8;
        }

        /// <summary>
        /// Takes a user specified directory, dataset and format and calls
        /// createTxtFile for each datatable in the dataset.
        /// </summary>
        /// <param name="directory">The fully qualified directory path where
        ///     we will write our files.</param>
        /// <param name="ds">The DataSet containing one or more tables from the current drawing.</param>
        /// <param name="ot">The user specified OutputType for the resulting file.</param>
        /// <param name="headerOnly">When true will output only the header</param>
        private static void createTxtTables(string directory, DataSet ds, OutputType ot,
            bool headerOnly)
        {
            if (String.IsNullOrEmpty(directory))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "directory");
            }
            if (null == ds)
            {
                throw new System.ArgumentNullException("ds");
            }
            try
            {
                //
                // Go through the dataset and write out each table
                // as a separate tab or comma delimited file.
                //
                foreach (DataTable dt in ds.Tables)
                {
                    dt.TableName = dt.TableName + ".txt";
                    string filename = directory + "\\" + dt.TableName;
                    createTxtTable(filename, dt, ot, headerOnly);
                }
            }
            catch (System.Exception elocal)
            {
                string msg = elocal.Message;
                throw elocal;
            }
        }

        /// <summary>
        /// Takes a user specified file name, datatable and format and
        /// writes out a comma or tab-delimited version of the table.
        /// </summary>
        /// <param name="filename">The fully qualified path to which we'll write our file.</param>
        /// <param name="dt">The DataTable instance we're going to convert to text.</param>
        /// <param name="ot">The user specified OutputType (if not tab will assume comma).</param>
        /// <param name="headerOnly">When true will output only the headers.</param>
        private static void createTxtTable(string filename, DataTable dt, OutputType ot, 
            bool headerOnly)
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "filename");
            }
            if (null == dt)
            {
                throw new System.ArgumentNullException("dt");
            }

            FileStream fs = null; 
            StreamWriter writer = null;
            try
            {
                Encoding enc = getEncoding(ot);

                string csvDelimiter = "";
                if (ot.ToString().StartsWith("tab"))
                {
                    csvDelimiter = "\t";
                }
                else if (ot.ToString().StartsWith("csv"))
                {
                    csvDelimiter = ",";
                }
                else
                {
                    throw new System.ComponentModel.InvalidEnumArgumentException();
                }

                //
                // Perf improvements for File IO
                //
                fs = new FileStream(filename, System.IO.FileMode.Create);
                writer = new StreamWriter(fs, enc);

                // Write out the column headings
                System.Text.StringBuilder builder = new System.Text.StringBuilder(512);
                foreach (DataColumn dc in dt.Columns)
                {
                    if (dc.Ordinal > 0)
                    {
                        builder.AppendFormat("{0}{1}", csvDelimiter, QuoteField(dc.ColumnName, csvDelimiter));
                    }
                    else
                    {
                        builder.AppendFormat("{0}", QuoteField(dc.ColumnName, csvDelimiter));
                    }
                }
                writer.WriteLine(builder.ToString());

                //
                // We only need to write out the header when
                // doing a header only operation.
                //
                if (true == headerOnly)
                {
                    return;
                }

                // Write out all the row data
                foreach (DataRow dr in dt.Rows)
                {
                    builder = new System.Text.StringBuilder(512);

                    foreach (DataColumn dc in dt.Columns)
                    {
                        if (dc.Ordinal > 0)
                        {
                            builder.AppendFormat("{0}{1}", csvDelimiter, QuoteField(dr[dc].ToString(), csvDelimiter));
                        }
                        else
                        {
                            builder.AppendFormat("{0}", QuoteField(dr[dc].ToString(), csvDelimiter));
                        }
                    }
                    writer.WriteLine(builder.ToString());
                }
            }
            catch (System.Exception elocal)
            {
                string msg = elocal.Message;
                throw elocal;
            }
            finally
            {
                if (null != writer)
                {
                    writer.Close();
                    writer = null;
                }

                if (null != fs)
                {
                    fs.Close();
                    fs = null;
                }
            }
        }

        /// <summary>
        /// Creates an empty empty Database from a Dataset given an OutputType
        /// </summary>
        /// <remarks>
        /// If the Outputtype is text format an instance of the Access template
        /// database will be extracted from the assembly.  If the Outputtype
        /// is Jet OLEDB 4.0 template database and a sample worksheet will be
        /// extracted.  Tables will be added to the empty database
        /// that match the structure of the DataSet.  The destination file
        /// will be overwritten and tables dropped in the event of a conflict.
        /// </remarks>
        /// /// <param name="filename">The fully qualified path to the database.</param>
        /// <param name="ds">The DataSet containing data to be output to the database.</param>
        /// <param name="ot">The user specified OutputType for the database.</param>
        /// <returns>
        /// Returns the open ADO connection that the database is open under
        /// or null if the database was not open during this operation.
        /// </returns>
        private static OleDbConnection createEmptyDbFromDataSet(string filename, DataSet ds, OutputType ot)
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "filename");
            }
            if (null == ds)
            {
                throw new System.ArgumentNullException("ds");
            }

            OleDbConnection conn = null;
            bool retvalue = false;
            try
            {
                //
                // Confirm the filename doesn't exist yet
                //
                FileInfo fi = new FileInfo(filename);
                DebugUtil.Assert(false == fi.Exists);

                //
                // Handle our Microsoft Access™ and Excel desitnations as
                // binary databases.
                //
                string connectString = getConnectString(filename, ot);
                if (ot == OutputType.mdb || ot == OutputType.xls)
                {
                    //
                    // This only needs to be done if we're not overwriting
                    // the original database or if the file was deleted
                    //
                    extractSeedFileFromResource(ot, filename);
                }
                else
                {
                    bool headerOnly = true;

                    //
                    // Handle our text format conversions
                    //
                    createTxtTables(fi.DirectoryName, ds, ot, headerOnly);
                    createTextOuputSchema(fi.DirectoryName, ds, ot);
                    return conn;
                }

                //
                // Now open an ADO connection to our database
                //
                conn =
                    new OleDbConnection(connectString);
                conn.Open();

                //
                // Excel needs a specific range to define the sheet
                // All other dialects need just the table name
                // for maximum compatibility, Excel allows the
                // following syntax:
                // select * from sheetname$
                // select * from sheetname$A1:Z20
                //
                if (ot == OutputType.xls)
                {
                    ds.Tables[0].TableName = "Summary";
                }

                //
                // For each table in the DataTable drop any old
                // tables in our database and create new ones in the
                // connected database.
                //
                foreach (DataTable dt in ds.Tables)
                {
                    createMdbTable(dt, conn, ot);
                }
                retvalue = true;
                return conn;
            }
            finally
            {
                //
                // If we get an exception opening the database close
                // the Oledb connection and clear out remaining resources
                //
                if (false == retvalue)
                {
                    if (null != conn)
                    {
                        conn.Close();
                        conn.Dispose();
                        conn = null;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a List&lt;string>&gt; containing the names of the tables currently in the
        /// Microsoft Access database.
        /// </summary>
        /// <param name="conn">An OleDbConnection to a Microsoft Access database.</param>
        /// <returns>Returns List&lt;string>&gt; with all Microsoft Access database
        /// table names.</returns>
        private static List<string> getTableNames(OleDbConnection conn)
        {
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            DataTable ssc = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, 
                new object[] {null, null, null, "TABLE"});

            List<string> retSchema = new List<string>(ssc.Rows.Count);
            foreach (DataRow dr in ssc.Rows)
            {
                retSchema.Add((string)dr["TABLE_NAME"]);
            }
            return retSchema;
        }

        /// <summary>
        /// Returns true if a table with the given name is currently in the opened
        /// database.
        /// </summary>
        /// <param name="tablename">The table name to look for.</param>
        /// <param name="conn">The connection to query for tables.</param>
        /// <returns>Returns true if the table exists in the database</returns>
        private static bool tableExists(string tablename, OleDbConnection conn)
        {
            if (String.IsNullOrEmpty(tablename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "tablename");
            }
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            List<string> al = getTableNames(conn);
            return al.Contains(tablename);
        }

        /// <summary>
        /// Deletes a specified table column from a given data table
        /// if the data column doesn't exist an ADO exception will be returned.
        /// </summary>
        /// <param name="dc">The DataColumn to remove from the currently opened table</param>
        /// <param name="conn">The OleDbConnection to the Microsoft Access database</param>
        /// <param name="ot">The type of database we're currently working with (Jet OLEDB/Microsoft Access)</param>
        /// <returns>returns true or false depending on success or failure of request.</returns>
        private static bool deleteTableColumn(DataColumn dc, OleDbConnection conn, OutputType ot)
        {
            if (null == dc)
            {
                throw new System.ArgumentNullException("dc");
            }
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            return deleteTableColumn(dc.Table.TableName, dc.ColumnName, conn, ot);
        }

        /// <summary>
        /// Deletes a specified column from a given table name.  If the table or
        /// column name does not exist the ADO exception will be returned.
        /// </summary>
        /// <param name="tablename">The table we will drop a column from</param>
        /// <param name="columnname">The name of the column to drop</param>
        /// <param name="conn">The OleDbConnection to the Microsoft Access database</param>
        /// <param name="ot">The type of database we're currently working with (Jet OLEDB/Microsoft Access)</param>
        /// <returns></returns>
        private static bool deleteTableColumn(string tablename, string columnname, OleDbConnection conn, OutputType ot)
        {
            if (String.IsNullOrEmpty(tablename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "tablename");
            }
            if (String.IsNullOrEmpty(columnname))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "columnname");
            }
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            bool retValue = false;
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText =
                    String.Format("ALTER TABLE [{0}] DROP [{1}]", tablename, columnname);
                cmd.ExecuteNonQuery();
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Adds a column to a given table in an open Microsoft Access database.
        /// </summary>
        /// <param name="dc">The DataColumn instance we wish to add to a table</param>
        /// <param name="conn">The OleDbConnection to the Microsoft Access database</param>
        /// <param name="ot">The type of database we're currently working with (Jet OLEDB/Microsoft Access)</param>
        /// <returns></returns>
        private static bool addTableColumn(DataColumn dc, OleDbConnection conn, OutputType ot)
        {
            if (null == dc)
            {
                throw new System.ArgumentNullException("dc");
            }
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            if (conn.State == ConnectionState.Closed)
            {
                conn.Open();
            }
            bool retValue = false;
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText =
                    String.Format("ALTER TABLE [{0}] ADD {1}", dc.Table.TableName, getColumnDefinition(dc, ot));
                cmd.ExecuteNonQuery();
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Deletes a given table from the currently opened Microsoft Access database.
        /// </summary>
        /// <param name="tablename">The name of the table to drop for the given connection.</param>
        /// <param name="conn">The OleDbConnection to the Microsoft Access database</param>
        /// <param name="ot">The type of database we're currently working with (Jet OLEDB/Microsoft Access)</param>
        /// <returns>Returns true if the command to drop the table succeeded.</returns>
        private static bool deleteTable(string tablename, OleDbConnection conn, OutputType ot)
        {
            if (String.IsNullOrEmpty(tablename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "tablename");
            }
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            bool retValue = false;
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText =
                    String.Format("DROP TABLE [{0}]", tablename);
                cmd.ExecuteNonQuery();
                retValue = true;
            }
            return retValue;
        }

        /// <summary>
        /// Returns the DDL column defintion that coresponds with a particular
        /// Microsoft Access Database Data Type.
        /// </summary>
        /// <remarks>
        /// Sets the schema and data types for MSAccess tables.  Currently supported
        /// data types are limited to the following:
        /// int      (integer types and Boolean)
        /// float    (Double, Single, Decimal)
        /// text     (String)
        /// datetime (DateTime)
        /// </remarks>
        /// <param name="dc">The DataColumn to retrieve a DDL statement for.</param>
        /// <returns>The string containing the DDL formatted column name.</returns>
        private static string getColumnDefinition(DataColumn dc, OutputType ot)
        {
            if (null == dc)
            {
                throw new System.ArgumentNullException("dc");
            }
            string colDefinition = "";
            if (ot == OutputType.mdb)
            {
                ForeignKeyConstraint fk = GetForeignKeyConstraint(dc.Table, dc);
                if ((null != fk) && (null != fk.RelatedColumns[0]))
                {
                    DataColumn pc =
                        fk.RelatedColumns[0];

                    colDefinition =
                        "[<COLUMNNAME>] <DATATYPE> " +
                        "CONSTRAINT FK_<TABLENAME>_<COLUMNNAME>_TO_<PARENTTABLENAME>_<COLUMNNAME> " +
                        "REFERENCES [<PARENTTABLENAME>]([<PARENTCOLUMNNAME>])";
                    colDefinition = colDefinition.Replace("<PARENTTABLENAME>", pc.Table.TableName);
                    colDefinition = colDefinition.Replace("<PARENTCOLUMNNAME>", NameToAdoName(pc.ColumnName));
                    colDefinition = colDefinition.Replace("<TABLENAME>", dc.Table.TableName);

                }
                else if (ColumnIsPrimaryKey(dc.Table, dc))
                {
                    colDefinition = "[<COLUMNNAME>] <DATATYPE> IDENTITY(1, 1) CONSTRAINT PK_<COLUMNNAME> PRIMARY KEY";
                }
                else
                {
                    colDefinition = "[<COLUMNNAME>] <DATATYPE>";
                }
            }
            else
            {
                colDefinition = "[<COLUMNNAME>] <DATATYPE>";
            }

            colDefinition = colDefinition.Replace("<COLUMNNAME>", NameToAdoName(dc.ColumnName));
            colDefinition = colDefinition.Replace("<DATATYPE>", GetDbDataType(dc));
            return colDefinition;
        }

        /// <summary>
        /// Defines the schema of an Microsoft Access worksheet or table from
        /// a given DataTable.
        /// </summary>
        /// <param name="dt">The DataTable to extract sheet/table data from</param>
        /// <param name="conn">A connection to the Jet OLEDB constructed database</param>
        /// <param name="ot">The OutputType currently being defined</param>
        /// <returns></returns>
        private static bool createMdbTable(DataTable dt, OleDbConnection conn, OutputType ot)
        {
            if (null == dt)
            {
                throw new System.ArgumentNullException("dt");
            }
            if (null == conn)
            {
                throw new System.ArgumentNullException("conn");
            }
            if (isTextFormat(ot))
            {
                return false;
            }

            bool retValue = false;

            int fieldcount;
            StringBuilder sb;

            //
            // The only problem left with this code path is that if the table exists
            // in Excel It will add all of the columns again. Since there's not really
            // a way to tell the user that it's because they need to delete the file
            // before running this tool again we could instead add the creation timestamp
            // To the name when building the worksheet name.
            //
            if ((ot == OutputType.xls) && (true == tableExists(dt.TableName + "$", conn)))
            {
                //
                // In case we're adding these fields on to an existing Excel Sheet
                // we can't just overwrite the column headings.  Delete
                // the first column entry and then add the columns back in.
                //
                deleteTableColumn(dt.TableName, "DeleteMe", conn, ot);
                fieldcount = dt.Columns.Count > 255 ? 255 : dt.Columns.Count;
                for (int i = 0; i < fieldcount; i++)
                {
                    System.Data.DataColumn dc = dt.Columns[i];
                    try
                    {
                        addTableColumn(dc, conn, ot);
                    }
                    catch
                    {
                        conn.Close();
                    }
                }

                return true;
            }
            sb = new StringBuilder(512); //preallocate 512 character string
            //
            // Limited to 255 DataColumns per my research
            //
            fieldcount = dt.Columns.Count > 255 ? 255 : dt.Columns.Count;
            if (0 == fieldcount)
            {
                throw new System.ArgumentException("No fields defined in DataTable", "dt");
            }

            //
            // Loop through and get the DB data types needed for schema
            //
            for (int i = 0; i < fieldcount; i++)
            {
                System.Data.DataColumn dc = dt.Columns[i];
                string colDefinition = getColumnDefinition(dc, ot);
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(colDefinition);
            }

            //
            // Create the final command object
            //
            string strSql = "CREATE TABLE [<TABLENAME>] ( <COLUMNDATA> )".Replace("<TABLENAME>", dt.TableName);
            strSql = strSql.Replace("<COLUMNDATA>", sb.ToString());

            //
            // Create the table and any indices
            //
            using (OleDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = strSql;
                cmd.ExecuteNonQuery();
            }
            retValue = true;
            return retValue;
        }

        /// <summary>
        /// Returns the associated Microsoft Access data type for a given given
        /// DataColumn instance type.
        /// </summary>
        /// <param name="dc">The DataColumn instance to retrieve a database data type for.</param>
        /// <returns>Returns the appropriate Microsoft Access database type.</returns>
        private static string GetDbDataType(DataColumn dc)
        {
            if (null == dc)
            {
                throw new System.ArgumentNullException("dc");
            }
            if ((dc.DataType == typeof(System.Int32)) ||
                (dc.DataType == typeof(System.Int64)) ||
                (dc.DataType == typeof(System.Int16)) ||
                (dc.DataType == typeof(System.Byte)) ||
                (dc.DataType == typeof(System.Boolean)))
            {
                return "int";
            }

            if ((dc.DataType == typeof(System.Double)) ||
                (dc.DataType == typeof(System.Single)) ||
                (dc.DataType == typeof(System.Decimal)))
            {
                return "float";
            }

            if (dc.DataType == typeof(System.String))
            {
                return "text";   
            }

            if (dc.DataType == typeof(System.DateTime))
            {
                return "datetime";
            }
            System.Diagnostics.Trace.WriteLine(
                "Forcing DatColumn.DataType to string.  Column: " + dc.ColumnName,
                "AdoOutput");
            DebugUtil.Assert(false);
            return "text";
        }

        /// <summary>
        /// OLEDB strips the primary key constraint
        /// from columns in our access database because it can be
        /// an autonumber column.  This routine detects the constraint violation
        /// so the column can be handled properly in the future.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dc"></param>
        /// <returns></returns>
        private static bool ColumnIsPrimaryKey(DataTable dt, DataColumn dc)
        {
            if (null == dt)
            {
                throw new System.ArgumentNullException("dt");
            }
            if (null == dc)
            {
                throw new System.ArgumentNullException("dc");
            }
            DataColumn[] colekeys =
                dt.PrimaryKey;
            foreach (DataColumn c in colekeys)
            {
                if (c.ColumnName.CompareTo(dc.ColumnName) == 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// OLEDB Does not load Foreign Key Constraints back from existing Microsoft
        /// Access databases.  This method attempts to walk the constraints and determine
        /// if a particlar DataColumn is in a given table definition.
        /// </summary>
        /// <param name="dt"></param>
        /// <param name="dc"></param>
        /// <returns></returns>
        private static ForeignKeyConstraint GetForeignKeyConstraint(DataTable dt, DataColumn dc)
        {
            if (null == dt)
            {
                throw new System.ArgumentNullException("dt");
            }
            if (null == dc)
            {
                throw new System.ArgumentNullException("dc");
            }
            foreach (Constraint c in dt.Constraints)
            {
                if (c is System.Data.ForeignKeyConstraint)
                {
                    System.Data.ForeignKeyConstraint fk =
                        c as System.Data.ForeignKeyConstraint;
                    foreach (DataColumn dCol in fk.Columns)
                    {
                        //
                        // We've got to find the specific foreign key
                        // constraint to which the column belongs
                        //
                        if (dCol.ColumnName.CompareTo(dc.ColumnName) == 0)
                        {
                            return fk;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Method to create the appropriate insert strings based upon a
        /// particular data rows current data.  The values are added to
        /// the given command as parameters.
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="ot"></param>
        /// <param name="cmd">The command receiving the value parameters.</param>
        /// <returns></returns>
        private static string getInsertString(DataRow dr, OutputType ot, OleDbCommand cmd)
        {
            if (null == dr)
            {
                throw new System.ArgumentNullException("dr");
            }
            if (null == cmd)
            {
                throw new System.ArgumentNullException("cmd");
            }
            
            string tablename = dr.Table.TableName;
            StringBuilder sb = new StringBuilder("INSERT INTO [" + tablename + "] (");
            StringBuilder valuesb = new StringBuilder("VALUES (");

            //
            // When we're exporting to Excel we can only
            // export a few columns otherwise we run into
            // the column character width issue
            //
            bool colsAdded = false;
            int cols = dr.Table.Columns.Count > 255 ? 255 : dr.Table.Columns.Count;
            for (int i = 0; i < cols; i++)
            {
                System.Data.DataColumn dc = dr.Table.Columns[i];
                object valObject = dr[dc];
                if (valObject is System.DBNull)
                {
                    continue;
                }

                //
                // Strings and dates are always written, even when empty
                //
                bool isQuotedValue = (valObject is string) || (valObject is System.DateTime);
                string strValue = valObject.ToString();
                DebugUtil.Assert(isQuotedValue || (0 < strValue.Length));

                //
                // Ignore zero-length column names or zero-length rows because
                // it will fail the insert.
                //
                if (!isQuotedValue && 0 == strValue.Length)
                {
                    continue;
                }

                if (colsAdded == true)
                {
                    sb.Append(", ");
                    valuesb.Append(", ");
                }
                colsAdded = true;

                string colname = NameToAdoName(dr.Table.Columns[i].ColumnName);
                sb.Append("[");
                sb.Append(colname);
                sb.Append("]");
                valuesb.Append("?");   //insert call is added w/ data
                cmd.Parameters.AddWithValue("@p" + i.ToString(), valObject);
            }
            if (colsAdded == false)
            {
                return null;
            }
            sb.Append(") ");
            valuesb.Append(") ");
            return sb.Append(valuesb).ToString();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Saves a DataTable object to a file using it's default template.
        /// </summary>
        /// <param name="filename">The name and path of our file.</param>
        /// <param name="dt">A DataTable instance containing the data to be saved.</param>
        /// <param name="ot">The current file format.</param>
        public static void SaveDataTableToFile(string filename, DataTable dt, OutputType ot)
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "filename");
            }
            if (null == dt)
            {
                throw new System.ArgumentNullException("dt");
            }

            DataSet ds =
                new DataSet();
            ds.Tables.Add(dt.Copy());
            SaveDataSetToFile(filename, ds, ot);
        }

        /// <summary>
        /// This is the main entry point for saving the data out to a file.
        /// This routine is responsible for creating the blank database from
        /// our template and inserting the data from our DataSet instance.
        /// </summary>
        /// <remarks>
        /// See the Tables property of the DataSet object for a collection of Extracted
        /// Blocks and Attributes in the event the extraction settings were set to only
        /// extract a summary.
        /// </remarks>
        /// <param name="filename">A string containing the path and filename of our new database</param>
        /// <param name="ds">A DataSet instance containing the entities and attributes.</param>
        /// <param name="ot">The OutputType of the resulting database.</param>
        public static void SaveDataSetToFile(string filename, DataSet ds, OutputType ot) 
        {
            if (String.IsNullOrEmpty(filename))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "filename");
            }
            if (null == ds)
            {
                throw new System.ArgumentNullException("ds");
            }
            if (0 == ds.Tables.Count)
            {
                throw new System.ArgumentException("No tables present in dataset", "ds");
            }

            //
            // Normal Control Flow
            //
            switch (ot)
            {
                //
                // Main Write Block
                //
                case OutputType.xls:
                case OutputType.mdb:
                case OutputType.xml:
                case OutputType.csvSystemDefault:
                case OutputType.csvAnsi:
                case OutputType.csvUnicode:
                case OutputType.tabSystemDefault:
                case OutputType.tabAnsi:
                case OutputType.tabUnicode:
                {
                    OleDbConnection conn = null;
                    try
                    {
                        //
                        // Before creating any new file we always delete the
                        // existing if it does exist.
                        //
                        FileInfo fi = new FileInfo(filename);
                        if (true == fi.Exists)
                        {
                            try
                            {
                                fi.Delete();
                            }
                            catch (IOException)
                            {
                                throw new IOException(
                                    String.Format(LocalResources.GetString("ErrorWritingFile"), 
                                    filename));
                            }
                            fi = new FileInfo(filename);
                            if (true == fi.Exists)
                            {
                                throw new IOException("Unable to write to file: " + filename);
                            }
                        }
                        if (OutputType.xml == ot)
                        {
                            ds.WriteXml(filename, XmlWriteMode.IgnoreSchema);
                            break;
                        }
                        if (isTextFormat(ot))
                        {
                            createTxtTable(filename, ds.Tables[0], ot, false);
                            break;
                        }

                        DataSet workingDS =
                            ds.Copy();

                        //
                        // When creating an empty database this method will also create
                        // the tables.  If it's a text format it will not create anything
                        //
                        conn = createEmptyDbFromDataSet(filename, workingDS, ot);
                        if (null == conn)
                        {
                            //
                            // If we're dealing with text data create the connectstring and
                            // open ADO again.
                            //
                            string connectString = getConnectString(filename, ot);
                            conn = new OleDbConnection(connectString);
                            conn.Open();
                        }

                        //
                        // Loop through the tables, creating commands for inserting
                        // data
                        //
                        foreach (System.Data.DataTable dt in workingDS.Tables)
                        {
                            //
                            // For each row in the database create an insert line
                            //
                            foreach (System.Data.DataRow dr in dt.Rows)
                            {
                                using (OleDbCommand cmd =
                                    conn.CreateCommand())
                                {
                                    String cmdsql = getInsertString(dr, ot, cmd);
                                    if (!String.IsNullOrEmpty(cmdsql))
                                    {
                                        cmd.CommandText = cmdsql;
                                        cmd.ExecuteNonQuery();
                                    }
                                    else
                                    {
                                        DebugUtil.Assert(false, "Empty SQL string for insert");
                                    }
                                }
                            }
                        }
                        workingDS = null;
                    }
                    finally
                    {
                        if (null != conn)
                        {
                            conn.Close();
                            conn.Dispose();
                            conn = null;
                        }
                    }
                    break;
                }
                default:
                {
                    throw new System.ArgumentException("Invalid output type", "ot");
                }
            }
        }


        /// <summary>
        /// Encloses a field that holds the delimiter, a quote or a line break
        /// in quotes, doubling its quotes, so it stays one field.
        /// </summary>
        private static string QuoteField(string field, string delimiter)
        {
            if (field.IndexOfAny((delimiter + "\"\r\n").ToCharArray()) < 0)
            {
                return field;
            }
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Removes character sequences that are not considered valid
        /// characters for a tablename or column header.
        /// </summary>
        /// <param name="name">The name to be cleansed for DDL statement use.</param>
        /// <returns>Returns the name or column header with invalid chars removed.</returns>
        private static string NameToAdoName(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new System.ArgumentException("Null or empty string not allowed", "name");
            }

            //
            // For our first pass through the table and column names
            // we're going to remove all of the characters that are
            // explicitly called out as invalid column characters
            // for Jet/OLEDB 4.0
            // . ` [ ] # !
            //
            StringBuilder sb = new StringBuilder(name.Length);
            string invalidChars = ".`[]#!";
            foreach (char c in name)
            {
                if (invalidChars.IndexOf(c) >= 0)
                {
                    int val = (int)c;
                    sb.Append(String.Format(@"\U+00{0}", val.ToString("X")));
                }
                else
                {
                    sb.Append(c);
                }
            }
            string retString = sb.ToString();

            //
            // Starts with letter or underscore, no punctuation (except
            // OLE disambiguator lines)
            // We're going to take the liberty here of validating
            // that the first letter is valid otherwise we're going
            // to pre-pend an underscore to the string
            //
            if ((!Char.IsLetter(retString[0])) &&
                (retString[0] != '_'))
            {
                retString = "_" + retString;
            }

            //
            // Desc is a reserved keyword all other reserved
            // keywords can be trapped by borders around the column
            // header.
            //
            if (retString.CompareTo("DESC") == 0)
            {
                retString = "_DESC";
            }

            //
            // I really doubt we're going to get to this point
            // but... Microsoft limits total column names to
            // 64 characters always leaving our little tilda
            // followed by the hash code intact.
            //
            if (retString.Length > 64)
            {
                int hashCode = retString.GetHashCode();
                string hashTag = "~" + hashCode.ToString("X");
                string prefixName = retString.Substring(0, 64-hashTag.Length);
                retString = prefixName + hashTag;
            }
            return retString;
        }
        #endregion
    }
}
