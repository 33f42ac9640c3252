/*
 * Merges definition text files from an older release into the newer copy, and copies whole sets of
 * files across. MigrateFile reads both files into name-to-body tables and keeps the source headers
 * in file order. It gives the destination the source's byte order mark encoding if the destination
 * has none. It then appends every source definition that the destination lacks or defines
 * differently. CopyFilesToNewDir only adds files that are missing from the target folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.CustomMigrator
{
    public abstract class FileMigrator
    {
        /// <summary>
        /// Appends the definitions of the source file that are missing or different in the destination file
        /// </summary>
        /// 
        /// <returns>
        /// List of the definition header lines appended to the destination file
        /// </returns>
        public virtual StringCollection MigrateFile(string srcFileName, string destFileName)
        {
            // Filled with the source header lines in file order; the appended output follows this
            // order.
            ArrayList alOldLTypes = new ArrayList();
            System.Text.Encoding srcEncoding, destEncoding;
            //Migrate the lin/shx/fmap files.
            Hashtable OldHashTable = this.PopulateHashTable(srcFileName, alOldLTypes, out srcEncoding);
            Hashtable NewHashtable = this.PopulateHashTable(destFileName, null, out destEncoding);
            MatchFileEncoding(srcEncoding, ref destEncoding, destFileName);

            return this.CompareAndAppendNewValues(OldHashTable, NewHashtable, alOldLTypes, destFileName, destEncoding);
        }

        /// <summary>
        /// A header is a line that starts with "*" after optional spaces, does not start with ";"
        /// and is longer than two characters. Its key is the text up to the first comma, trimmed,
        /// so "*DASHED,Dashed __ __" gives "*DASHED". The body is made of the following lines
        /// joined with CRLF, without the header. A file that cannot be opened yields an empty
        /// table.
        /// </summary>
        protected Hashtable PopulateHashTable(string sFileName, ArrayList OldLTypes, out Encoding streamEncoding)
        {
            Hashtable LTypeHashTable = new Hashtable();
            streamEncoding = Encoding.Default;
            if (OldLTypes != null)
                OldLTypes.Clear();

            StreamReader fin;
            try
            {
                // This StreamReader constructor still detects a byte order mark. CurrentEncoding,
                // read at the end, therefore shows the BOM encoding when one is present and the
                // ANSI code page otherwise.
                fin = new StreamReader(sFileName, Encoding.Default);
            }
            catch
            {
                return LTypeHashTable;
            }

            string strLine = "";
            string strLType = "";
            string sTemp = "";
            try
            {
                strLine = fin.ReadLine();
            }
            catch (Exception)
            {
            }

            while (strLine != null)
            {
                if (!strLine.StartsWith(";") && strLine.Length > 2 && strLine.TrimStart(' ').StartsWith("*"))
                {
                    // The first line after a header always joins the body, even if it is blank, a
                    // comment or another header. Later lines stop the body at end of file, a
                    // comment, a line of two characters or fewer, or a "*" line.
                    sTemp = fin.ReadLine();
                    strLType += sTemp;
                    sTemp = fin.ReadLine();
                    while (sTemp != null && !sTemp.StartsWith(";") && sTemp.Length > 2 && !sTemp.StartsWith("*"))
                    {
                        strLType = strLType + "\r\n" + sTemp;
                        sTemp = fin.ReadLine();
                    }
                    try
                    {
                        // A header without a comma makes Substring throw, and a repeated key makes
                        // Add throw. In both cases the definition is dropped; for a repeated key,
                        // the first body stays.
                        LTypeHashTable.Add(strLine.Substring(0, strLine.IndexOf(",")).Trim(), strLType);
                        if(OldLTypes!=null)
                            OldLTypes.Add(strLine);	//Store the order.
                    }
                    catch(Exception )
                    {
                        strLine = "";
                        // The line that ended the body is checked next as a possible header, so no
                        // new line is read before continue.
                        strLine = sTemp;
                        strLType = "";
                        continue;
                    }
                    strLine = "";
                    strLine = sTemp;
                    strLType = "";
                    continue;
                }
                strLine = fin.ReadLine(); //Read another line.

            }   //While loop.
            streamEncoding = fin.CurrentEncoding;
            fin.Close();
            return LTypeHashTable;
        }

        protected bool MatchFileEncoding(Encoding srcEncoding, ref Encoding destEncoding, string destFileName)
        {
            // Only a destination without a preamble, such as the ANSI default, adopts a source
            // encoding that has one, such as UTF-8 with BOM. Returns false when it rewrote the
            // file.
            if (destEncoding.GetPreamble().Length < 1 && srcEncoding.GetPreamble().Length > 0)
            {
                ChangeFileEncoding(destFileName, srcEncoding);
                try
                {
                    using (StreamReader check = new StreamReader(destFileName, Encoding.Default))
                    {
                        check.Peek();
                        if (check.CurrentEncoding.GetPreamble().Length > 0)
                        {
                            destEncoding = srcEncoding;
                            return false;
                        }
                    }
                }
                catch (Exception) { }
                return true;
            }

            return true;
        }

        protected void ChangeFileEncoding(string destFileName, Encoding destEncoding)
        {

            StreamReader fmapReader = null;
            StreamWriter fmapWriter = null;
            string strFmapContents = null;
            // Write to a temp then copy it back.
            string tmpFileName = destFileName + ".migtemp";
            
            try
            {
                fmapReader = new StreamReader(destFileName, Encoding.Default);
            }
            catch (Exception )
            {
                return ;
            }

            //Read the entire file - should be a small file.


            try
            {
                strFmapContents = fmapReader.ReadToEnd();
                fmapReader.Close();
                fmapReader = null;
            }
            catch (Exception)
            {
                if (fmapReader != null)
                    fmapReader.Close();
                // If any read or write fails, the destination is left unchanged and the method
                // returns without reporting it.
                return;
            }

            try
            {
                fmapWriter = new StreamWriter(tmpFileName, false, destEncoding);
                fmapWriter.Write(strFmapContents);
                // Adds a line break after the existing text, so definitions appended later start
                // on their own line.
                fmapWriter.WriteLine();
                fmapWriter.Flush();
                fmapWriter.Close();
                fmapWriter = null;
            }
            catch (Exception )
            {
                if (fmapWriter != null)
                    fmapWriter.Close();
                return ;
            }
            try
            {
                File.Copy(tmpFileName, destFileName, true);
                File.Delete(tmpFileName);
            }
            catch (Exception ) { }

        }

        protected StringCollection CompareAndAppendNewValues(Hashtable OldHashTable, Hashtable NewHashTable, ArrayList OldLTypes, string Newfilename, Encoding destEncoding)
        {
            char[] CharCollection = {' '};
            StringCollection SCol = new StringCollection();
            StreamWriter fout;
            try
            {
                // Append mode keeps the existing definitions, and new ones follow them. If the
                // file cannot be opened, an empty list is returned and nothing is written.
                fout = new StreamWriter(Newfilename, true, destEncoding);
            }
            catch
            {
                return SCol;
            }

            foreach(string s in OldLTypes)
            {
                string LTypeName = s.Substring(0, s.IndexOf(",")).Trim();
                if(NewHashTable.ContainsKey(LTypeName))
                {
                    //If the definitions match, don't do anything.
                    //Otherwise, append the old def at the end with a comment field to indicate the old versions.
                    StringBuilder oldSB = new StringBuilder();
                    StringBuilder newSB = new StringBuilder();
                    // Bodies are compared with all space characters removed. So "A, .5,-.25" and
                    // "A,.5,-.25" match, and nothing is appended; tabs, case and line breaks still
                    // count as differences.
                    foreach(string oldPart in OldHashTable[LTypeName].ToString().Split(CharCollection))
                        oldSB.Append(oldPart);
                    foreach(string newPart in NewHashTable[LTypeName].ToString().Split(CharCollection))
                        newSB.Append(newPart);
                    if(!oldSB.ToString().Equals(newSB.ToString()))
                    {
                        // The old definition is added after the existing one with the same name,
                        // so the file then holds both.
                        fout.WriteLine(s);
                        fout.WriteLine(OldHashTable[LTypeName]);
                        SCol.Add(s);
                    }
                }
                else
                {
                    fout.WriteLine(s);											//Add the new LType to the current file.
                    fout.WriteLine(OldHashTable[LTypeName]);
                    SCol.Add(s);
                }
            }
            fout.Flush();
            fout.Close();
            return SCol;
        }

        /// <summary>
        /// fileExtension is used as a search pattern, such as "*.lin". Existing target files are
        /// never overwritten. The list holds bare names without their subfolder, so after recursion
        /// the same name can appear more than once.
        /// </summary>
        public static StringCollection CopyFilesToNewDir(string oldDir, string newDir, string fileExtension, bool bRecursive)
        {
            DirectoryInfo oldDI = new DirectoryInfo(oldDir);
            FileInfo[] fIA = oldDI.GetFiles(fileExtension);
            StringCollection fileList = new StringCollection();
            StringCollection bannedNames = new StringCollection();
            bannedNames.AddRange(new string[] { "aclt.","acltiso."});
            
            if(!Directory.Exists(newDir))
                Directory.CreateDirectory(newDir);

            
            foreach(FileInfo fI in fIA)
            {
                // Takes the name up to and including the first dot. "ACLTISO.LIN" gives
                // "ACLTISO.", which is lower-cased and skipped as banned. A name with no dot gives
                // an empty string.
                string shortName = fI.Name.Substring(0, fI.Name.IndexOf(".")+1);
                if (!File.Exists(newDir + "\\" + fI.Name) && !bannedNames.Contains(shortName.ToLower()))
                {
                    fI.CopyTo(newDir + "\\" + fI.Name);
                    fileList.Add(fI.Name);
                }
            }

            if(bRecursive)
            {
                DirectoryInfo[] dIA = oldDI.GetDirectories();
                foreach(DirectoryInfo dI in dIA)
                {
                    // Each subfolder is created in the target even if it receives no files.
                    StringCollection fileColl = CopyFilesToNewDir(oldDir+"\\"+dI.Name, newDir + "\\" + dI.Name, fileExtension, true);
                    foreach (string fileName in fileColl)
                        fileList.Add(fileName);
                }
            }

            return fileList;
        }
    }
}
