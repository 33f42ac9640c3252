/*
 * Merges command aliases from an older PGP file into a newer one. MigrateFile parses both files
 * into alias-to-command collections, passes both encodings to MatchFileEncoding (which may change
 * the destination encoding by ref), then appends to the destination every source alias whose
 * command is missing or different there. Only lines of the form "alias, *command" are kept as
 * aliases.
 */
using System;
using System.Text;
using Autodesk.Customization;

namespace Autodesk.AutoCAD.CustomMigrator
{
    using System.IO;
    using System.Collections.Specialized;

    /// <summary>
    /// Worker methods for migration of PGP files.
    /// </summary>
    public class PGPFileMigrator : FileMigrator
    {
        /// <summary>
        /// Returns the names of the aliases appended to destPgpFile. If the source cannot be
        /// opened, its collection is empty and nothing is appended.
        /// </summary>
        public override StringCollection MigrateFile(string srcPgpFile, string destPgpFile)
        {
            Encoding srcEncoding;
            NameValueCollection srcPgpNVC = PopulateNameValueCollection(srcPgpFile, out srcEncoding);

            Encoding destEncoding;
            NameValueCollection destPgpNVC = PopulateNameValueCollection(destPgpFile, out destEncoding);
            MatchFileEncoding(srcEncoding, ref destEncoding, destPgpFile);

            StringCollection newRecordsCollection = CompareAndAppendNewValues(srcPgpNVC, destPgpNVC, destPgpFile, destEncoding);

            return newRecordsCollection;
        }

        private StringCollection CompareAndAppendNewValues(NameValueCollection oldList, NameValueCollection newList, string newFileName, Encoding encoding)
        {
            char[] delimiters = new char[] { ',' };
            string line;
            string strSrc = "";
            string strDest = "";
            string strTemp = "";
            string strSegment = "";
            StringCollection resultCollection = new StringCollection();
            // The loop reads the whole destination only to leave strTemp holding its last line,
            // which decides whether a separating newline is written first.
            StreamReader newPgpFile = new StreamReader(newFileName, true);
            while ((line = newPgpFile.ReadLine()) != null)
            {
                strTemp = line;
            }
            newPgpFile.Close();

            // Opens in append mode, so existing destination content is kept and new records go at
            // the end in the encoding chosen by MigrateFile.
            StreamWriter currPgpFile = new StreamWriter(newFileName, true, encoding);

            if (strTemp.Length > 0)
                currPgpFile.WriteLine();

            foreach (string key in oldList.AllKeys)
            {
                // NameValueCollection joins duplicate keys with commas, so whole values may differ
                // while their final commands match; the comparison below settles that.
                if (newList[key] == null || oldList[key].Equals(newList[key]) == false)
                {
                    // write the old value to string
                    strTemp = oldList[key] == null ? "" : oldList[key];

                    // Keeps only the last comma segment, the command of the last duplicate: for
                    // "C, *CIRCLE" then "C, *COPY" the value "*CIRCLE,*COPY" gives "*COPY".
                    string[] segments = strTemp.Split(delimiters);
                    foreach (string s in segments)
                    {
                        strSegment = s == null ? "" : s;
                    }
                    strSrc = strSegment == null ? "" : strSegment;

                    // write the new value to string
                    strTemp = newList[key] == null ? "" : newList[key];

                    string[] segments1 = strTemp.Split(delimiters);
                    foreach (string s1 in segments1)
                    {
                        strSegment = s1 == null ? "" : s1;
                    }
                    strDest = strSegment == null ? "" : strSegment;


                    // Append the old alias definition if it differs from
                    // the one in the new version file
                    if (strSrc.Equals(strDest) == false)
                    {
                        // Writes a record such as "C,      *COPY" and reports the alias to the
                        // caller.
                        resultCollection.Add(key);
                        currPgpFile.Write(key);
                        currPgpFile.WriteLine(",      " + strSrc);
                    }

                }
            }

            currPgpFile.Flush();
            currPgpFile.Close();

            return resultCollection;
        }

        private NameValueCollection PopulateNameValueCollection(string Filename, out Encoding streamEncoding)
        {
            char[] delimiters = new char[] { ',' };
            NameValueCollection srcPgpNVC = new NameValueCollection();
            // Stays Encoding.Default when the file cannot be opened.
            streamEncoding = Encoding.Default;

            StreamReader sr;
            try
            {
                // Any open failure yields an empty collection instead of an exception.
                sr = new StreamReader(Filename, Encoding.Default);
            }
            catch
            {
                return srcPgpNVC;
            }

            // build key and value pairs into the custom dictionary for easy lookup
            string line;
            string alias = "";
            string cmd = "";
            int elementCount = 0;

            while ((line = sr.ReadLine()) != null)
            {
                line = line.Trim();

                // Skips comment lines starting with ";" and trimmed lines under three characters.
                if (!line.StartsWith(";") && line.Length > 2)
                {
                    elementCount = 0;
                    int isValidCommandFlag = 0;
                    string items = "";

                    // Empty segments are ignored, so "CP,,*COPY" still parses. "CP, *COPY" yields
                    // alias CP and command *COPY; "CP, COPY" breaks on the missing "*", and "CP,
                    // *COPY, x" reaches a count of 3, so neither is added.
                    String[] segments = line.Split(delimiters);
                    foreach (string s in segments)
                    {
                        if (s == null)
                            break;

                        items = s.Trim();

                        if (items != null && items.Length > 0 && !items.Equals(","))
                        {
                            elementCount++;
                            if (elementCount == 1)
                            {
                                // the first field is the alias
                                alias = items;
                                continue;
                            }
                            else if (elementCount == 2 && items.StartsWith("*"))
                            {
                                // the second field must be in the form of an AutoCAD command name
                                cmd = items;
                                isValidCommandFlag = 1;
                            }
                            else // elementCount > 2 or elementCounrt == 2 && !items.StartsWith("*")
                                break;
                        }
                    }

                    if (elementCount == 2 && isValidCommandFlag == 1)
                        srcPgpNVC.Add(alias, cmd);
                }
            }
            // Read after parsing so that encoding detected from a byte order mark is reported.
            streamEncoding = sr.CurrentEncoding;
            sr.Close();

            return srcPgpNVC;
        }

        #region Construction routines
        public PGPFileMigrator()
        {
        }
        #endregion Construction routines
    }
}
