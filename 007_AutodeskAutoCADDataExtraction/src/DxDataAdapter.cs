/*
 * Links an AutoCAD table to a data extraction settings file named by the data link's connection
 * string, with relative names resolved against the drawing's folder. Update reloads that file,
 * runs its extraction, builds a report DataTable and then resizes and fills the linked
 * TableContent, adding a header row of captions when the output settings ask for one.
 * GetSourceFiles reports the file for the link, and also the drawings it references when the
 * context is Etransmit. RepathSourceFiles rewrites the connection string. Failures surface as
 * AutoCAD runtime exceptions carrying an ErrorStatus.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Data;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace Autodesk.AutoCAD.DataExtraction
{
    /// <summary>
    /// The only fields are static strings, so the adapter keeps no per-link state and one instance
    /// can serve every link.
    /// </summary>
    public class DxDataAdapter : DataAdapter
    {
        protected static string m_strName = "Data Extraction Adapter";
        
        protected static string m_strDescription = "Data Adapter for Data Extraction files";

        //----------PUBLIC VARIABLES-----//
        public const string AdapterId = "Autodesk.AutoCAD.DataExtraction.DxDataLinkAdapter";
        //----------PUBLIC VARIABLES-----//

        //----------PUBLIC METHODS-----//
           
        //Constructor
        public DxDataAdapter()
        {
        }

        //Destructor
        ~DxDataAdapter()
        {
        }

        //Adapter Id used to identify this adapter relative to other adapters defined for AutoCAD
        public override string DataAdapterId
        {
            get
            {
                return AdapterId;
            }
        }

        public override string Description 
        {
            get
            { 
                return m_strDescription; 
            }
        }

        public override string Name
        {
            get
            {
                return m_strName;
            }
        }

        //Returns whether adapter is consistent i.e adapter can access source file.
        public override bool IsValid(DataLink dataLink)
        { 
            // Links owned by other adapters are rejected before their connection string is treated
            // as a file path.
            if (dataLink.DataAdapterId != DataAdapterId)
            {
                return false;
            }

            FileInfo info = new FileInfo(GetDxeFilePathName(dataLink));
            if (!info.Exists)
            {
                return false;
            }

            return true;
        }

        // This function should create a data object that will hold the data for this table.
        // The data object will become the owner of this created object.
        public override LinkedData CreateDataObject(DataLink dataLink)
        {
            if(dataLink.DataAdapterId != DataAdapterId)
            {
                DebugUtil.Assert(false, "Invalid data adapter");
                return null;
            }
            
            // A 1x1 table is only a starting shape; Update appends or deletes rows and columns to
            // match the report.
            TableContent tableData = new TableContent();
            tableData.AppendColumn(1);
            tableData.AppendRow(1);
            
            return tableData;
        }

        public override void Update(DataLink dataLink, LinkedData data, UpdateDirection direction, UpdateOption option)
        {
            try
            {                
                // Only pulling data from the source file into the table is supported; any other
                // direction reports NotApplicable.
                if (direction != UpdateDirection.SourceToData)
                {
                    throw new Exception(ErrorStatus.NotApplicable);
                }

                if ((dataLink == null) || (!IsValid(dataLink)))
                {
                    throw new Exception(ErrorStatus.FileNotFound);
                }
                
                string strDxeFilename = GetDxeFilePathName(dataLink);
                
                if(strDxeFilename.Length == 0)
                {
                    throw new Exception(ErrorStatus.FileNotFound);
                }

                FileInfo file = new FileInfo(strDxeFilename);
                if (!file.Exists)
                {
                    throw new Exception(ErrorStatus.FileNotFound);
                }

                // The linked data must be a TableContent, such as the one CreateDataObject
                // returns, because cells are written through SetValue.
                TableContent table = data as TableContent;
                if (table == null)
                {
                    throw new Exception(ErrorStatus.InvalidInput);
                }

                IDxExtractionSettings dxeOrgSettings;
                dxeOrgSettings = DxExtractionSettings.FromFile(strDxeFilename);
                if (dxeOrgSettings == null)
                {
                    throw new Exception(ErrorStatus.FileNotFound);
                }

                // UpdateDxeContent exists only on the concrete settings class, so it is called
                // only when FromFile returned that type.
                DxExtractionSettings dxe = dxeOrgSettings as DxExtractionSettings;
                if (dxe != null)
                {
                    //Update DXE's content in case DXE has been upgraded
                    dxe.UpdateDxeContent();
                }

                // The settings file's folder is passed to ExtractData as the base folder. The
                // process working directory is used only when that folder can't be determined.
                string strBaseFolder = file.Directory == null ? "" : file.Directory.FullName;
                if((strBaseFolder == null) || (strBaseFolder.Length == 0))
                {
                    strBaseFolder = Environment.CurrentDirectory;  
                }

                // The error handler is attached to the settings object loaded by this call, so a
                // handler is added on each Update.
                dxeOrgSettings.DrawingDataExtractor.OnError += new DxErrorHandler(DxUtil.DrawingDataExtractor_OnError);
                if ( !dxeOrgSettings.DrawingDataExtractor.ExtractData (strBaseFolder))
                {
                    throw new Exception(ErrorStatus.InvalidInput);
                }

                // The report holds the extracted data, limited to the types and properties
                // selected in the settings.
                DataTable dataTable = dxeOrgSettings.Report.CreateReport (dxeOrgSettings.DrawingDataExtractor.ExtractedData,
                                                                            dxeOrgSettings.DrawingDataExtractor.Settings.SelectedTypesAndProperties);
                bool bColumnHeader = dxeOrgSettings.OutputSettings.UsePropertyNameAsColumnHeader;

                // The header row takes one extra table row. For example, 5 report rows with
                // headers give nRow = 6; a table with 8 rows then runs DeleteRow(6, 2), removing
                // rows 6 and 7.
                int nRow = dataTable.Rows.Count;
                if (bColumnHeader)
                {
                    nRow++;
                }

                if (table.NumberOfRows < nRow)
                {
                    table.AppendRow(nRow - table.NumberOfRows);
                }
                else if (table.NumberOfRows > nRow)
                {
                    table.DeleteRow(nRow, table.NumberOfRows-nRow);
                }

                // Columns follow the same rule. For example, 3 report columns and a 1-column table
                // give AppendColumn(2).
                if (table.NumberOfColumns < dataTable.Columns.Count)
                {
                    table.AppendColumn(dataTable.Columns.Count - table.NumberOfColumns);
                }
                else if (table.NumberOfColumns > dataTable.Columns.Count)
                {
                    table.DeleteColumn(dataTable.Columns.Count, table.NumberOfColumns - dataTable.Columns.Count);
                }

                if(bColumnHeader == true)
                {
                    // fill out the first row with the property name.
                    for (int nCol = 0; nCol < dataTable.Columns.Count; nCol ++)
                    {
                        table.SetValue (0, nCol, dataTable.Columns[nCol].Caption);
                    }
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    for (int j = 0; j < dataTable.Columns.Count; j ++)
                    {
                        // Data rows move down one row when row 0 holds the captions. Every cell is
                        // stored as text through ToString, so a DBNull value becomes an empty
                        // string.
                        table.SetValue(i + (bColumnHeader ? 1 : 0), j, dataTable.Rows[i][j].ToString());
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // The assertion fires for any status except FileNotFound, so a missing source is
                // treated as an expected failure. The original exception is always rethrown to the
                // caller.
                DebugUtil.Assert(ex.ErrorStatus != ErrorStatus.FileNotFound,
                                    "Update Data Link failed", ex.ErrorStatus.ToString());
                throw ex;
            }
            catch (System.Exception)
            {
                // Any non-AutoCAD exception becomes DataLinkOtherError, so callers only see
                // runtime exceptions with a status.
                throw new Exception (ErrorStatus.DataLinkOtherError);
            }
        }

        /// <summary>
        /// A rooted base is combined with the file name as is. Any other base is taken relative to
        /// the drawing's folder and normalised by GetFullPath. For example, drawing
        /// C:\Work\plan.dwg, base "..\Data" and file "a.dxe" give C:\Data\a.dxe. The method returns
        /// null when the link has no database.
        /// </summary>
        private string MakeAbsFileName(DataLink dataLink, string strBase, string strFile)
        {
            if (Path.IsPathRooted(strBase))
            {
                string strAbs = Path.Combine(strBase, strFile);
                return strAbs;
            }

            Database db = dataLink.Database;
            if (null == db)
            {
                DebugUtil.Assert(false, "No database");
                return null;
            }
            string strBaseFile = Path.Combine(Path.GetDirectoryName(db.Filename), strBase);
            strBaseFile = Path.GetFullPath(Path.Combine(strBaseFile, strFile));
            return strBaseFile;
        }

        /// <summary>
        /// A rooted connection string is returned unchanged. Otherwise an empty base makes
        /// MakeAbsFileName resolve the name against the drawing's own folder. A null link returns
        /// null.
        /// </summary>
        private string GetDxeFilePathName(DataLink dataLink)
        {
            if (null == dataLink)
            {
                DebugUtil.Assert(false, "Invalid data link");
                return null;
            }

            string sDxeFile = dataLink.ConnectionString;
            if (Path.IsPathRooted(sDxeFile))
            {
                return sDxeFile;
            }
            
            // try relative path
            return MakeAbsFileName(dataLink, String.Empty, sDxeFile);
        }

        /// <summary>
        /// The list's first entry is the raw connection string when the OrignalPath flag is set,
        /// and otherwise the resolved path. The list built so far travels inside every
        /// DataAdapterSourceFilesException thrown here.
        /// </summary>
        public override ArrayList GetSourceFiles(DataLink dataLink, DataLinkGetSourceContext nContext)
        {
            ArrayList sourceFiles = new ArrayList();

            if (null == dataLink)
            {
                throw new DataAdapterSourceFilesException(ErrorStatus.DataLinkNotFound, sourceFiles);
            }

            string dxeFileName = GetDxeFilePathName(dataLink);

            if ((nContext & DataLinkGetSourceContext.OrignalPath) == DataLinkGetSourceContext.OrignalPath)
            {
                sourceFiles.Add(dataLink.ConnectionString);
            }
            else
            {
                sourceFiles.Add(dxeFileName);
            }
            
            // Check if the file note is valid.
            if (!dataLink.IsValid)
            {
                if (!File.Exists(dxeFileName))
                {
                    throw new DataAdapterSourceFilesException(
                        ErrorStatus.DataLinkSourceNotFound,
                        sourceFiles);
                }
                else
                {
                    throw new DataAdapterSourceFilesException(
                        ErrorStatus.DataLinkOtherError,
                        sourceFiles);
                }
            }

            // This is an equality test, not a flag test, so the referenced drawings are added only
            // when the context is exactly Etransmit. Each reference is resolved against the
            // settings file's folder.
            if (nContext == DataLinkGetSourceContext.Etransmit)
            {
                IDxExtractionSettings settings = DxExtractionSettings.FromFile(GetDxeFilePathName(dataLink));
                List<IDxFileReference> externalFileReferences = 
                    settings.DrawingDataExtractor.Settings.DrawingList.GetAllFiles(settings.Filename);
                foreach (IDxFileReference dxFileRef in externalFileReferences)
                {
                    sourceFiles.Add(dxFileRef.Resolve(Path.GetDirectoryName(settings.Filename)));
                }
            }

            return sourceFiles;
        }

        /// <summary>
        /// The link must exist, belong to a database and be open for write before its connection
        /// string may change.
        /// </summary>
        public override void RepathSourceFiles(DataLink dataLink, string sBasePath, PathOption nOption)
        {
            if (null == dataLink)
            {
                DebugUtil.Assert(false, "Invalid data link");
                throw new Exception(ErrorStatus.DataLinkNotFound);
            }

            if (!DebugUtil.Verify(dataLink.Database != null))
            {
                throw new Exception(ErrorStatus.NoDatabase);
            }

            if (!DebugUtil.Verify(dataLink.IsWriteEnabled))
            {
                throw new Exception(ErrorStatus.NotOpenForWrite);
            }

            // Only the file name of the current target is kept; the new base path replaces its
            // folder.
            string fileName = Path.GetFileName(GetDxeFilePathName(dataLink));
            string newPath;

            switch (nOption)
            {
                // The stored value is a full path. A relative base is first resolved against the
                // drawing's folder.
                case PathOption.AbsolutePath:
                    newPath = MakeAbsFileName(dataLink, sBasePath, fileName);
                    if (newPath == null || newPath == String.Empty)
                    {
                        throw new Exception(ErrorStatus.FileNotFound);
                    }

                    dataLink.ConnectionString = newPath;
                    break;

                // The base must be relative and the combined target must already exist. The stored
                // value stays relative: base "Data" and file "a.dxe" store "Data\a.dxe", and an
                // empty base stores just "a.dxe".
                case PathOption.RelativePath:
                    bool bRooted = false;
                    bool bExist = false;
                    string strDxeFileName;
                    try
                    {
                        bRooted = Path.IsPathRooted(sBasePath);
                        strDxeFileName = MakeAbsFileName(dataLink, sBasePath, fileName);
                        bExist = File.Exists(strDxeFileName);
                    }
                    catch (System.Exception)
                    {
                        throw new Exception(ErrorStatus.FileNotFound);
                    }

                    if (bRooted || !bExist)
                    {
                        throw new Exception(ErrorStatus.FileNotFound);
                    }

                    if (sBasePath == null || sBasePath == String.Empty)
                    {
                        sBasePath = fileName;
                    }
                    else
                    {
                        sBasePath = Path.Combine(sBasePath, fileName);
                    } 

                    // Loading the file checks that it parses as settings. On failure the status is
                    // FileInternalErr and the connection string is left unchanged.
                    try
                    {
                        // Use DxExtractionSettings.FromFile(String sDxFilename) to verify if sDxfilename points to a valid DXe.
                        DxExtractionSettings.FromFile(strDxeFileName);
                    }
                    catch(System.Exception e)
                    {
                        DebugUtil.Assert(false, e.Message);
                        throw new Exception(ErrorStatus.FileInternalErr);
                    }

                    dataLink.ConnectionString = sBasePath;
                    break;

                // Here sBasePath is the complete file path. It is validated by loading and then
                // stored exactly as given.
                case PathOption.PathAndFile:
                    // Use DxExtractionSettings.FromFile(String sDxFilename) to verify if sDxfilename points to a valid DXe.
                    try
                    {
                        DxExtractionSettings.FromFile(sBasePath);
                    }
                    catch(System.Exception e)
                    {
                        DebugUtil.Assert(false, e.Message);
                        throw new Exception(ErrorStatus.FileInternalErr);
                    }

                    dataLink.ConnectionString = sBasePath;
                    break;
                
                case PathOption.NoPath:
                    DebugUtil.Assert(false, "RepathSourceFiles() for NoPath is not implemented.");
                    throw new Exception(ErrorStatus.NotImplementedYet); 
            }
        }

        public override void SourceFileModified(DataLink dataLink, string sModifiedFile, out UpdateAction pAction)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        //----------PUBLIC METHODS-----//

    }
}
