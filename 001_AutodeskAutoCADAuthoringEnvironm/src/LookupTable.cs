/*
 * Holds the rows and columns of a block lookup action in a DataTable so they can be edited,
 * checked and written back. Load reads a flat, row-major string array and its column descriptors
 * inside a transaction. It builds hidden string columns plus hidden integer RowType and RowWeight
 * columns, then adds the data rows followed by a default-new row, an unmatched row and an
 * invertible row. Save, Validate and the invertibility checks all flatten the table the same way:
 * SaveColumns picks and orders the descriptors, and SaveRows emits the data-row cells. The
 * mbUpdating flag silences the change handlers during bulk rewrites, and mnNextDataRowWeight
 * numbers the data and new rows.
 */
using System;
using System.Collections;
using System.Data;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.DatabaseServices;

namespace Autodesk.AutoCAD.AuthoringEnvironment {

internal class LookupTable : DataTable {

   //--- instance data ---

   private ObjectId mLookupActionId;
   /// <summary>
   /// AddColumns adds to this collection and to Columns in the same order, so DeleteColumn can
   /// remove the same index from both.
   /// </summary>
   private LookupColumnCollection mLookupColumns;
   /// <summary>
   /// True while Load or Sort rewrites many cells, so the ColumnChanged and RowDeleted handlers
   /// skip recomputing InvertibleEnabled after every change.
   /// </summary>
   private bool mbUpdating;
   /// <summary>
   /// Next RowWeight to give a data or new row. LoadRows, Sort and OrderRowWeights restart it at 1,
   /// and AddNewRow takes one value when it turns the old default-new row into data.
   /// </summary>
   private int mnNextDataRowWeight;

   //--- constructor/destructor ---

   /// <summary>
   /// Constructor 1.  Do NOT use LookupTable().
   /// </summary>
   public LookupTable() {
      mbUpdating = false;
      mnNextDataRowWeight = 1;
   }

   /// <summary>
   /// Constructor 2 
   /// </summary>
   public LookupTable(ObjectId lookupActionId) {
      mLookupActionId = lookupActionId;
      mLookupColumns = new LookupColumnCollection();
      mbUpdating = false;
      mnNextDataRowWeight = 1;
      // These handlers keep each output column's InvertibleEnabled flag current after the user
      // edits a cell or deletes a row.
      ColumnChanged += new DataColumnChangeEventHandler(LookupTable_ColumnChanged);
      RowDeleted += new DataRowChangeEventHandler(LookupTable_RowDeleted);
   }

   //--- properties --- not lazy set

   public ObjectId LookupActionId { get { return mLookupActionId; } }

   public LookupColumnCollection LookupColumns { get { return mLookupColumns; } }

   //-------------------------------------------------GetXXXColumnCount

   public int GetOutputColumnCount() {
      return GetColumnCount(true /* bOutput */);
   }

   public int GetInputColumnCount() {
      return GetColumnCount(false /* bOutput */);
   }

   /// <summary>
   /// Counts only Lookup-type columns, so the RowType and RowWeight entries are never counted. For
   /// example, two inputs and one output give 2 for inputs and 1 for outputs.
   /// </summary>
   public int GetColumnCount(bool bOutput) {
      int nCount = 0;
      foreach (LookupColumn lc in mLookupColumns) {
         if (lc.ColumnType == ColumnType.Lookup) {
            if ((bOutput  &&  lc.LookupColumnDescriptor.IsOutputColumn)  ||
                (!bOutput && !lc.LookupColumnDescriptor.IsOutputColumn)) {
               nCount++;
            }
         }
      }
      return nCount;
   }

   //-------------------------------------------------GetDataRowCount

   private int GetDataRowCount() {
      // Deleted rows are skipped because reading a field of a deleted DataRow throws. Unmatched,
      // invertible, new and default-new rows are not counted.
      int nRows = 0;
      foreach (DataRow dataRow in Rows) {
         if (dataRow.RowState != DataRowState.Deleted) {
            RowType rowType = (RowType)(dataRow[ColumnName.RowType]);
            if (rowType == RowType.Data) {
               nRows++;
            }
         }
      }
      return nRows;
   }

   //-------------------------------------------------

   public void Load() {
      mbUpdating = true;   // e.g., turn off the ColumnChanged handler

      Array lookupTable = null;
      LookupColumnDescriptorCollection colDescCol = null;
      int nRows = 0;
      int nCols = 0;
      // The action is opened for read only. Its row count and input plus output column count give
      // the size of the flat array read below.
      using (Transaction trans = mLookupActionId.Database.TransactionManager.StartTransaction()) {
         BlockLookupAction lookupAction = (BlockLookupAction) trans.GetObject(mLookupActionId, OpenMode.ForRead);
         lookupAction.GetLookupTable(ref lookupTable, ref colDescCol);
         nRows = lookupAction.NumberOfRows;
         nCols = lookupAction.NumberOfInputColumns + lookupAction.NumberOfOutputColumns;
         trans.Commit();
      }   // using Transaction

      // The order matters. Columns must exist before rows set cells by name. AddNewRow puts the
      // default-new row just before the unmatched row, and the invertible row goes last, giving
      // data rows, default-new, unmatched, invertible.
      LoadColumns(colDescCol);
      LoadRows(lookupTable, colDescCol, nRows, nCols);
      AddUnmatchedRow(colDescCol);
      AddNewRow();
      AddInvertibleRow(colDescCol);
      // AddColumns ran in loading mode, which skips this step, so invertibility is computed here
      // once the whole table is built.
      UpdateInvertibleEnabled();

      mbUpdating = false;
   }

   //-------------------------------------------------Save

   public bool Save() {
      return Save(null /* rowOrder */, null /* colOrder */);
   }

   /// <summary>
   /// Descriptors named in colOrder and rows in rowOrder come first, and the rest follow in table
   /// order. Exceptions from the transaction propagate, and the finally block disposes the
   /// transaction without committing it.
   /// </summary>
   public bool Save(ArrayList rowOrder, ArrayList colOrder) {
      ArrayList dataArray = new ArrayList();
      LookupColumnDescriptorCollection colDescCol = new LookupColumnDescriptorCollection();
      SaveColumns(colDescCol, colOrder);
      SaveRows(dataArray, colDescCol, rowOrder);

      Transaction trans = mLookupActionId.Database.TransactionManager.StartTransaction();
      try {
         BlockLookupAction lookupAction = (BlockLookupAction) 
            trans.GetObject(mLookupActionId, OpenMode.ForWrite);
         // Cell (r, c) sits at index r * column count + c, the same layout LoadRows reads.
         lookupAction.SetLookupTable(dataArray.ToArray(typeof(Object)),
                                     colDescCol);
         trans.Commit();
      } finally {
         if (trans != null) { 
            trans.Dispose(); 
         }
      }
      return true;
   }

   /// <summary>
   /// If any input column holds a non-singleton range, every column is made non-invertible.
   /// Otherwise each output column is judged on its own, and input columns are left as they are.
   /// </summary>
   private void UpdateInvertibleEnabled() {
      bool bHasRanges = HasRanges();
      foreach (LookupColumn lc in mLookupColumns) {
         if (bHasRanges) {
            lc.InvertibleEnabled = false;
         } else {
            UpdateInvertibleEnabled(lc);
         }
      }
   }

   /// <summary>
   /// An output column is invertible only when there is at least one data row, no value repeats and
   /// no cell is empty. For example, output cells "A", "B", "A" repeat, so the flag becomes false.
   /// </summary>
   private void UpdateInvertibleEnabled(LookupColumn lc) {
      if (lc.ColumnType == ColumnType.Lookup  &&  lc.LookupColumnDescriptor.IsOutputColumn) {
         int nRows = GetDataRowCount();

         lc.InvertibleEnabled = nRows > 0  &&
                               !HasDuplicatesInLookupColumn(lc)  &&
                               !HasNullsInLookupColumn(lc);
      }
   }

   private bool HasDuplicatesInLookupColumn(String sColName) {
      return HasDuplicatesInLookupColumn(GetColumn(sColName));
   }

   private bool HasDuplicatesInLookupColumn(LookupColumn lc) {
      if (lc.ColumnType != ColumnType.Lookup  ||  
          !lc.LookupColumnDescriptor.IsOutputColumn) {
         return false;
      }

      ArrayList lookupTable = new ArrayList();
      LookupColumnDescriptorCollection lookupColDescCol = 
         new LookupColumnDescriptorCollection();
      // Passing the column name selects only this column's descriptor, so the flattened table has
      // one cell per data row and index 0 refers to that column.
      SaveColumns(lookupColDescCol, null /* colOrder */, lc.ColumnName);
      SaveRows(lookupTable, lookupColDescCol, null /* rowOrder */);

      Array lookupIndex;
      bool bDup = 
         BlockLookupAction.DuplicateCellsInLookupColumn(lookupTable.ToArray(typeof(Object)),
                                                        lookupColDescCol,
                                                        0,
                                                        out lookupIndex);
      return bDup;
   }

   private bool HasRanges() {
      // With no input column there can be no range, so the check against the action is skipped.
      if (GetColumnCount(false /* not output, i.e., input */) < 1) {
         return false;   // no input columns
      }

      ArrayList lookupTable = new ArrayList();
      LookupColumnDescriptorCollection lookupColDescCol = 
         new LookupColumnDescriptorCollection();
      // Selects input columns only (nInputOrOutput 0).
      SaveColumns(lookupColDescCol, false /* select input columns */);
      SaveRows(lookupTable, lookupColDescCol, null /* rowOrder */);

      Array lookupIndex;
      bool bRange =
         BlockLookupAction.NonSingletonRangeInInputColumns(lookupTable.ToArray(typeof(Object)),
                                                           lookupColDescCol,
                                                           out lookupIndex);
      return bRange;
   }

   private bool HasNullsInLookupColumn(String sColName) {
      return HasNullsInLookupColumn(GetColumn(sColName));
   }

   private bool HasNullsInLookupColumn(LookupColumn lc) {
        
      if (lc.ColumnType != ColumnType.Lookup || 
          !lc.LookupColumnDescriptor.IsOutputColumn) {
         return false;
      }

      // build list of all data cells in the column

      ArrayList lookupTable = new ArrayList();
      LookupColumnDescriptorCollection colDescCol = 
         new LookupColumnDescriptorCollection();
      // The check runs on a one-column table built from this output column's data-row cells, as in
      // HasDuplicatesInLookupColumn.
      SaveColumns(colDescCol, null /* colOrder */, lc.ColumnName);
      SaveRows(lookupTable, colDescCol, null /* rowOrder */);

      Array lookupIndex;
      bool bNull = 
         BlockLookupAction.NullsInInputColumns(lookupTable.ToArray(typeof(Object)),
                                               colDescCol,
                                               out lookupIndex);
      if (bNull) {
         return bNull;
      }

      // Determine if the column's value in the unmatched row is not allowed.

      DataRow dataRow = GetRow(RowType.Unmatched);
      if (dataRow == null) {
         return false;
      }

      object oValue = dataRow[lc.ColumnName];
      // The unmatched row's value also counts: DBNull or an empty string there makes the column
      // non-invertible.
      bNull = Util.IsNull(oValue) || ((string) oValue).Length < 1;

      return bNull;
   }

   /// <summary>
   /// The first pass checks each input cell of each data row and returns at the first bad one, with
   /// failedObjs holding the row and then the column. The second pass runs structural checks on the
   /// flattened table and maps the failing indices back to rows and columns. Output cells are
   /// checked only by the structural null test.
   /// </summary>
   public ValidationError Validate(out ArrayList failedObjs) {
      failedObjs = null;

      // With no output column the table has nothing to look up, so no cell is checked.
      if (GetOutputColumnCount() < 1) {
         return ValidationError.NoLookupParameter;
      }

      ValidationError valErr = ValidationError.Success;

      foreach (DataRow dataRow in Rows) {
         if (dataRow.RowState != DataRowState.Deleted) {
            RowType rowType = (RowType)(dataRow[ColumnName.RowType]);
            if (rowType == RowType.Data) {
               foreach (LookupColumn lc in mLookupColumns) {
                  if (lc.ColumnType == ColumnType.Lookup && 
                    !lc.LookupColumnDescriptor.IsOutputColumn) {
                     object oValue = dataRow[lc.ColumnName];
                     if (oValue == null || oValue == System.DBNull.Value) {
                        valErr = ValidationError.NullsInInputOrOutput;
                     } else {
                        string sCellValue = (String) oValue;
                        DwgDataType propType = (DwgDataType) lc.LookupColumnDescriptor.PropertyType;
                        if (propType == DwgDataType.DwgReal) {  // distance, angle, double
                           string sCanonical;
                           // An empty canonical form means the text did not read as a value or
                           // range in the column's units.
                           RangeParser.SystemRangeToCanonical((int) lc.LookupColumnDescriptor.PropertyUnits, 
                              sCellValue, out sCanonical);
                           if (sCanonical.Trim().Length < 1) {
                              valErr = ValidationError.InvalidValueInInput;
                           }
                        } else {  // integer
                           try {
                              // For example, "40000" overflows Int16 and "abc" fails to parse;
                              // both give InvalidValueInInput. Other property types get no check
                              // here.
                              if (propType == DwgDataType.DwgInt16) {
                                 Convert.ToInt16(sCellValue);
                              } else if (propType == DwgDataType.DwgInt32) {
                                 Convert.ToInt32(sCellValue);
                              }
                           } catch (FormatException) {
                              valErr = ValidationError.InvalidValueInInput;
                           } catch (OverflowException) {
                              valErr = ValidationError.InvalidValueInInput;
                           }
                        }
                     }
                     // The check runs after each cell, so the first failing cell in row and column
                     // order is reported.
                     if (valErr != ValidationError.Success) {
                        failedObjs = new ArrayList();
                        failedObjs.Add(dataRow);
                        failedObjs.Add(lc);
                        return valErr;
                     }
                  }
               }
            }   // if it's not Data row
         }   // if it's not Deleted row
      }   // foreach dataRow

      // Now for structural tests

      ArrayList dataArray = new ArrayList();
      LookupColumnDescriptorCollection colDescCol = 
         new LookupColumnDescriptorCollection();
      // No row or column reordering is applied, so the failure indices count data rows in Rows
      // order and lookup columns in mLookupColumns order, matching GetRowFromLookupIndex and
      // GetColumnFromLookupIndex.
      SaveColumns(colDescCol, null /* colOrder */);
      SaveRows(dataArray, colDescCol, null /* rowOrder */);
      bool bErr;
      Array failures;

      // test for nulls in Lookup columns

      bErr = BlockLookupAction.NullsInInputColumns(dataArray.ToArray(typeof(Object)), 
                                                   colDescCol, 
                                                   out failures);
      if (bErr) {
         failedObjs = new ArrayList();
         // Element 0 is the data-row index and element 1 the lookup-column index.
         failedObjs.Add(GetRowFromLookupIndex((int) failures.GetValue(0)));
         failedObjs.Add(GetColumnFromLookupIndex((int) failures.GetValue(1)));
         return ValidationError.NullsInInputOrOutput;
      }

      // test for duplicate rows in Lookup (input) columns
      bErr = BlockLookupAction.DuplicateRowsOverInputColumns(dataArray.ToArray(typeof(Object)), 
                                                             colDescCol, 
                                                             ref failures); 
      if (bErr) {
         failedObjs = new ArrayList();
         failedObjs.Add(GetRowFromLookupIndex((int) failures.GetValue(0)));
         // Both elements are data-row indices of two rows whose input values match.
         failedObjs.Add(GetRowFromLookupIndex((int) failures.GetValue(1)));
         return ValidationError.DuplicateRowsInInput;
      }

      return valErr;
   }

   //--- Column manipulation

   public void AddColumns(LookupColumnCollection lookupColumns) {
      AddColumns(lookupColumns, false); 
   }

   /// <summary>
   /// Names already present, compared case-insensitively, are skipped. The first call also adds the
   /// hidden RowType and RowWeight columns. If an unmatched row already exists, each new output
   /// column gets the localized unmatched text in that row.
   /// </summary>
   private void AddColumns(LookupColumnCollection lookupColumns, bool bLoading) {
      foreach (LookupColumn lc in lookupColumns) {
         String sLongColumnName = lc.ColumnName;
         if (!ContainsColumn(sLongColumnName)) {
            DataColumn dataColumn = new DataColumn(sLongColumnName, typeof(string));

            dataColumn.ColumnMapping = MappingType.Hidden;
            Columns.Add(dataColumn);
            mLookupColumns.Add(lc);
         }
      }

      // The check on RowType alone guards both hidden columns, since they are always added
      // together.
      if (!ContainsColumn(ColumnName.RowType)) {
         DataColumn dataColumn = new DataColumn(ColumnName.RowType, typeof(int));
         Columns.Add(dataColumn);
         dataColumn.ColumnMapping = MappingType.Hidden;
         mLookupColumns.Add(new LookupColumn(ColumnName.RowType));

         dataColumn = new DataColumn(ColumnName.RowWeight, typeof(int));
         Columns.Add(dataColumn);
         dataColumn.ColumnMapping = MappingType.Hidden;
         mLookupColumns.Add(new LookupColumn(ColumnName.RowWeight));
      }

      DataRow drUnmatched = GetRow(RowType.Unmatched);
      if (drUnmatched != null) {
         String sUnmatched = LocalResources.GetString("OutputUnmatched");
         foreach (LookupColumn lc in lookupColumns) {
            if (lc.LookupColumnDescriptor.IsOutputColumn) {
               if (drUnmatched != null) {
                  drUnmatched[lc.ColumnName] = sUnmatched;
               }
            }
         }
      }
      // Load passes true here and recomputes invertibility once at its end.
      if (!bLoading) {
         UpdateInvertibleEnabled();
      }
   }

   /// <summary>
   /// The name must exist in mLookupColumns, and the index is valid for Columns because both
   /// collections share one order.
   /// </summary>
   public void DeleteColumn(String sColumnName) {
      int nColIndex = GetColumnIndex(sColumnName);

      mLookupColumns.RemoveAt(nColIndex);
      Columns.RemoveAt(nColIndex);
      UpdateInvertibleEnabled();
   }

   /// <summary>
   /// Clears the column in every remaining row, including the unmatched and invertible rows.
   /// Assigning null to a DataRow cell stores DBNull.
   /// </summary>
   public void DeleteContents(String sColumnName) {
      foreach (DataRow dataRow in Rows) {
         if (dataRow.RowState != DataRowState.Deleted) {
            dataRow[sColumnName] = null;
         }
      }
   }

   //--- Row manipulation

   public void DeleteRows(ArrayList rows) {
      foreach (DataRow dataRow in rows) {
         if (!IsDefaultNewRow(dataRow)  &&  
             !IsUnmatchedRow(dataRow)  &&
             !IsInvertibleRow(dataRow)) {
            dataRow.Delete();
            // A row made unchanged by DeleteContents would stay in Rows as Deleted; drop it.
            if (dataRow.RowState == DataRowState.Deleted) {
               dataRow.AcceptChanges();
            }
         }
      }
   }

   /// <summary>
   /// Builds the new order with the moved rows, in list order, placed just before drMoveTo and
   /// removed from their old places. It then numbers data and new rows 1, 2, … and sorts on the
   /// weights. For example, with A, B, C, D moving D to B, the order becomes A, D, B, C with
   /// weights 1 to 4.
   /// </summary>
   public void MoveRows(ArrayList rowsToMove, DataRow drMoveTo) {
      if (rowsToMove.Count < 1) {
         return;
      }
      ArrayList allRows = new ArrayList();
      foreach (DataRow dataRow in Rows) {
         if (Object.ReferenceEquals(dataRow, drMoveTo)) {
            allRows.AddRange(rowsToMove);
         }
         bool bMoved = false;
         foreach (DataRow dataRowToMove in rowsToMove) {
            if (Object.ReferenceEquals(dataRow, dataRowToMove)) {
               bMoved = true;
               break;
            }
         }
         if (!bMoved) {
            allRows.Add(dataRow);
         }
      }

      int i = 1;
      foreach (DataRow dataRow in allRows) {
         if (IsDataRow(dataRow) || IsNewRow(dataRow)) {
            dataRow[ColumnName.RowWeight] = i++;
         } 
      }

      Sort(ColumnName.RowWeight, true);
   }

   /// <summary>
   /// Only Lookup-type cells are cleared, and the invertible row is left alone. AcceptChanges then
   /// commits each row, so it is no longer in the Added state.
   /// </summary>
   public void DeleteContents(ArrayList rows) {
      foreach (DataRow dataRow in rows) {
         foreach (LookupColumn lc in mLookupColumns) {
            if (lc.ColumnType == ColumnType.Lookup  &&
                !IsInvertibleRow(dataRow)) {
               dataRow[lc.ColumnName] = null;
            }
         }
         dataRow.AcceptChanges();
      }
   }

   //--- miscellaneous

   private DataRow GetRowFromLookupIndex(int nIndex) {
      int n = 0;

      foreach (DataRow dataRow in Rows) {
         if (dataRow.RowState != DataRowState.Deleted) {
            RowType rowType = (RowType)(dataRow[ColumnName.RowType]);
            if (rowType == RowType.Data) {
               if (n++ == nIndex) {
                  return dataRow;
               }
            }
         }
      }
      return null;
   }

   /// <summary>
   /// Counts Lookup columns in mLookupColumns order, the order SaveColumns uses when no colOrder is
   /// given.
   /// </summary>
   private LookupColumn GetColumnFromLookupIndex(int nIndex) {
      int n = 0;
      
      foreach (LookupColumn lc in mLookupColumns) {
         if (lc.ColumnType == ColumnType.Lookup) {
            if (n++ == nIndex) {
               return lc;
            } 
         }
      }
      return null;
   }

   public bool ContainsColumn(uint connectableId, String sConnectionName) {
      // Builds the long column name from the connectable id and connection name, then matches it
      // case-insensitively.
      String sLongConnectionName =
         LookupColumn.FormatColumnName(connectableId, sConnectionName);
      return GetColumnIndex(sLongConnectionName) >= 0;
   }

   public bool ContainsColumn(String sColName) {
      return GetColumnIndex(sColName) >= 0;
   }

   /// <summary>
   /// Columns are created in descriptor order, so the descriptor at position c matches cell c of
   /// each row in LoadRows.
   /// </summary>
   private void LoadColumns(LookupColumnDescriptorCollection colDescCol) {

      LookupColumnCollection lookupColumns = new LookupColumnCollection();

      foreach (LookupColumnDescriptor lcd in colDescCol) {
         LookupColumn lc = new LookupColumn(lcd, mLookupActionId);
         lookupColumns.Add(lc);
      }
      AddColumns(lookupColumns, true);
   }

   /// <summary>
   /// Reads cell (r, c) at r * nCols + c; with nCols 3, row 2, column 1 is index 7. Each row
   /// becomes a Data row with weights 1, 2, 3, ….
   /// </summary>
   private void LoadRows(Array table, LookupColumnDescriptorCollection colDescCol,
                         int nRows, int nCols) {
      mnNextDataRowWeight = 1;

      for (int r = 0; r < nRows; r++) {
         DataRow dataRow = NewRow();
         for (int c = 0; c < nCols; c++) {
            LookupColumnDescriptor lcd = colDescCol[c];
            String sColName = LookupColumn.FormatColumnName(lcd);

            string sCell = (string) table.GetValue((r * nCols) + c);
            DwgDataType propType = (DwgDataType) lcd.PropertyType;
            string sValue;
            sValue = sCell;
            dataRow[sColName] = sValue;
         }
         dataRow[ColumnName.RowType] = RowType.Data;
         dataRow[ColumnName.RowWeight] = mnNextDataRowWeight++;
         Rows.Add(dataRow);
      }
   }

   /// <summary>
   /// The last argument selects columns: -1 for all, 0 for inputs, 1 for outputs.
   /// </summary>
   private void SaveColumns(LookupColumnDescriptorCollection colDescCol) {
      SaveColumns(colDescCol, null, null, -1);
   }

   private void SaveColumns(LookupColumnDescriptorCollection colDescCol, ArrayList colOrder) {
      SaveColumns(colDescCol, colOrder, null, -1);
   }

   private void SaveColumns(LookupColumnDescriptorCollection colDescCol, ArrayList colOrder, 
                            String sColName) {
      // Selects only the named column, taking descriptors in mLookupColumns order.
      SaveColumns(colDescCol, null, sColName, -1);
   }      

   private void SaveColumns(LookupColumnDescriptorCollection colDescCol, bool bOutput) {
      SaveColumns(colDescCol, null, null, bOutput ? 1 : 0);
   }      

   /// <summary>
   /// colOrder entries are added first, filtered by name only. Then the remaining Lookup columns
   /// that pass the name and input/output filters are appended, unless colOrder already added the
   /// same descriptor object. For example, columns In1, In2, Out1 with colOrder [Out1] give Out1,
   /// In1, In2. A null or empty name means no name filter.
   /// </summary>
   private void SaveColumns(LookupColumnDescriptorCollection colDescCol, ArrayList colOrder,
                            String sColName, int nInputOrOutput) {
      // preserve order of columns in colDescCol generated from colOrder
      if (colOrder != null) {
         foreach (LookupColumn lc in colOrder) {
            if ((sColName == null)  ||  
                 (sColName == "")  || 
                 (sColName == lc.ColumnName)) {
               colDescCol.Add(lc.LookupColumnDescriptor);
            }
         }
      }

      foreach (LookupColumn lc in mLookupColumns) {
         if (lc.ColumnType == ColumnType.Lookup) {
            if ((sColName == null)  || 
                 (sColName == "")  ||
                 (sColName == lc.ColumnName)) {
               int nIsOutputColumn = lc.LookupColumnDescriptor.IsOutputColumn ? 1 : 0;
               if ((nInputOrOutput < 0)  ||  (nInputOrOutput == nIsOutputColumn)) { 
                  bool bIsInColOrder = false;
                  if (colOrder != null) {
                     foreach (LookupColumnDescriptor colDesc in colDescCol) {
                        if (Object.ReferenceEquals(colDesc, lc.LookupColumnDescriptor)) {
                           bIsInColOrder = true;
                           break;
                        }
                     }
                  }
                  if (!bIsInColOrder) {
                     colDescCol.Add(lc.LookupColumnDescriptor);
                  }
               }
            }
         }
      }
   }

   /// <summary>
   /// Only data rows emit cells, one string per descriptor in colDescCol order. The unmatched row
   /// is remembered, and new, default-new and invertible rows emit nothing. The method also changes
   /// the descriptors by storing the unmatched values in them.
   /// </summary>
   private void SaveRows(ArrayList table, LookupColumnDescriptorCollection colDescCol,
                         ArrayList rowOrder) {

      // build list of rows in rowOrder and add any missing rows to that list

      ArrayList rowsInOrder = new ArrayList();

      // add any in rowOrder first

      if (rowOrder != null) {
         rowsInOrder.AddRange(rowOrder);
         foreach (DataRow dataRow in Rows) {
            if (dataRow.RowState != DataRowState.Deleted) {
               bool bAlreadyInRowOrder = false;
               foreach (DataRow drAlreadyInOrder in rowsInOrder) {
                  if (Object.ReferenceEquals(dataRow, drAlreadyInOrder)) {
                     bAlreadyInRowOrder = true;
                     break;
                  }
               }
               if (!bAlreadyInRowOrder) {
                  rowsInOrder.Add(dataRow);
               }
            }
         }
      } else {
         // With no rowOrder, Rows order is used, and deleted rows are filtered in the loop below.
         rowsInOrder.AddRange(Rows);
      }

      DataRow unmatchedRow = null;
      int nCols = colDescCol.Count;

      foreach (DataRow dataRow in rowsInOrder) {
         if (dataRow.RowState != DataRowState.Deleted) {
            RowType rowType = (RowType) (dataRow[ColumnName.RowType]);
            if (rowType == RowType.Data) {
               foreach (LookupColumnDescriptor lcd in colDescCol) {
                  string sColName = LookupColumn.FormatColumnName(lcd);
                  object oValue = dataRow[sColName];
                  if (oValue != null  &&  oValue != System.DBNull.Value) {
                     string sCellValue = (String) oValue;
                  }

                  table.Add(oValue.ToString());
               }
            } else if ((RowType) (dataRow[ColumnName.RowType]) == RowType.Unmatched) {
               unmatchedRow = dataRow;
            } else if ((RowType) (dataRow[ColumnName.RowType]) == RowType.Invertible) {
               continue;
            } 
         }
      }

      // Each output descriptor gets the unmatched row's string, or "" when the cell is DBNull or
      // not a string, so the descriptor collection carries the unmatched values into
      // SetLookupTable.
      foreach (LookupColumnDescriptor lcd in colDescCol) {
         if (lcd.IsOutputColumn) {
            String sColName = LookupColumn.FormatColumnName(lcd);
            if (unmatchedRow != null) {
               String sUnmatched = "";
               object oUnmatched = unmatchedRow[sColName];
               if (oUnmatched != null  &&  oUnmatched != System.DBNull.Value) {
                  if (oUnmatched is string) {
                     sUnmatched = (string) oUnmatched;
                  }
               }
               lcd.UnmatchedValue = sUnmatched;
            }
         }
      }
   }

   /// <summary>
   /// The name must exist, since a missing name gives an index of -1.
   /// </summary>
   private LookupColumn GetColumn(string sColName) {
      return mLookupColumns[GetColumnIndex(sColName)];
   }

   /// <summary>
   /// The match ignores case and returns the position in mLookupColumns, or -1 when no name
   /// matches.
   /// </summary>
   private int GetColumnIndex(String sColName) {
      int nIndex = 0;
      foreach (LookupColumn lc in mLookupColumns) {
         if (String.Compare(sColName, lc.ColumnName, true /* ignoreCase */) == 0) {
            return nIndex;
         }
         nIndex++;
      }
      return -1;
   }

   /// <summary>
   /// Returns the first non-deleted row of the given type. The guard avoids reading a RowType
   /// column before any column exists.
   /// </summary>
   private DataRow GetRow(RowType rowType) {
      if (Columns.Count < 1) {
         return null;
      }
      foreach (DataRow dataRow in Rows) {
         if (dataRow.RowState != DataRowState.Deleted) {
            if ((RowType) (dataRow[ColumnName.RowType]) == rowType) {
               return dataRow;
            }
         }
      }
      return null;
   }

   /// <summary>
   /// The index counts every entry in Rows, including deleted ones still present, so it can be
   /// passed to Rows.InsertAt.
   /// </summary>
   private int GetRowIndex(RowType rowType) {
      if (Columns.Count < 1) {
         return -1;
      }
      int nRows = Rows.Count;
      for (int iRow = 0; iRow < nRows; iRow++) {
         DataRow dataRow = Rows[iRow];
         if (dataRow.RowState != DataRowState.Deleted) {
            if ((RowType) (dataRow[ColumnName.RowType]) == rowType) {
               return iRow;
            }
         }
      }
      return -1;
   }

   /// <summary>
   /// Matches by reference, not by cell values.
   /// </summary>
   private int GetRowIndex(DataRow drToFind) {
      int nRows = Rows.Count;
      for (int iRow = 0; iRow < nRows; iRow++) {
         DataRow dataRow = Rows[iRow];
         if (dataRow.RowState != DataRowState.Deleted) {
            if (Object.ReferenceEquals(dataRow, drToFind)) {
               return iRow;
            }
         }
      }
      return -1;
   }

   // Sort duplicates this DataTable and sorts the copy.  Then it sets this DataTable to
   // have the same row order. 

   public void Sort(String sSortColumn, bool bAscending) {
      try {
         if (sSortColumn.Length < 1  ||  Columns.Count < 1) {
            return; // nothing to do
         }

         // Sorting is done on a copy, and the sorted values are then written back into this
         // table's existing DataRow objects, which keep their positions while their contents move.
         LookupTable copyOfTable = (LookupTable) Copy();

         mbUpdating = true;

         // Build an array of just the data and new rows.
         // We'll set the column values in this DataTable to those in the array
         // in the same order.

         ArrayList drDataAndNewRows = new ArrayList();

         // separate the 'unmatched', 'invertible', and 'new' rows from the data rows

         ArrayList drOtherRows = new ArrayList();

         foreach (DataRow dataRow in copyOfTable.Rows) {
            RowType rowType = (RowType) dataRow[ColumnName.RowType];
            // Data and new rows are sorted together, while default-new, unmatched and invertible
            // rows keep their copy order after them.
            if (rowType == RowType.Data  ||  rowType == RowType.New) {
               drDataAndNewRows.Add(dataRow);
            } else {
               drOtherRows.Add(dataRow);
            }
         }

         // RowComparer compares rows on the given column, and descending order is made by
         // reversing the ascending result.
         RowComparer comparer = new RowComparer(this, sSortColumn);
         drDataAndNewRows.Sort(comparer);

         if (!bAscending) {
            drDataAndNewRows.Reverse();
         }

         // add the 'unmatched', etc., rows back

         foreach (DataRow dataRow in drOtherRows) {
            drDataAndNewRows.Add(dataRow);
         }

         // copy the values over this DataTable and adjust the row weights

         mnNextDataRowWeight = 1;
         // Row r of this table takes the values of the r-th row in the sorted list, and data and
         // new rows are renumbered 1, 2, … in their new order.
         for (int r = 0; r < Rows.Count; r++) {
            DataRow drCopy = (DataRow) (drDataAndNewRows[r]);
            DataRow drOrig = Rows[r];
            foreach (DataColumn dataCol in Columns) {
               drOrig[dataCol.ColumnName] = drCopy[dataCol.ColumnName];
            }
            if (IsDataRow(drOrig) || IsNewRow(drOrig)) {
               drOrig[ColumnName.RowWeight] = mnNextDataRowWeight ++;
            } 
         }

         mbUpdating = false;
      } catch (Exception) {
         throw;
      }
   }

   //--- AddXXXRow

   public DataRow AddUnmatchedRow(LookupColumnDescriptorCollection colDescCol) {

      DataRow dataRow = NewRow();

      int nCount = colDescCol.Count;
      for (int i = 0; i < nCount; i++) {
         LookupColumnDescriptor lcd = colDescCol[i];
         if (lcd.IsOutputColumn) {
            String sAEColumnName = LookupColumn.FormatColumnName(lcd);
            dataRow[sAEColumnName] = lcd.UnmatchedValue;
         }
      }
      dataRow[ColumnName.RowType]   = RowType.Unmatched;
      dataRow[ColumnName.RowWeight] = RowWeight.Unmatched;
      Rows.Add(dataRow);
      return dataRow;
   }

   /// <summary>
   /// The row holds no cell values, only its type and fixed weight.
   /// </summary>
   public DataRow AddInvertibleRow(LookupColumnDescriptorCollection colDescCol) {
      DataRow dataRow = NewRow();
      dataRow[ColumnName.RowType]   = RowType.Invertible;
      dataRow[ColumnName.RowWeight] = RowWeight.Invertible;
      Rows.Add(dataRow);
      return dataRow;
   }

   /// <summary>
   /// Turns the current default-new row into a data row with the next weight, then adds a blank
   /// default-new row just before the unmatched row, so it stays after the data rows. For example,
   /// with weights 1 to 3 in use, the old default-new row becomes Data with weight 4.
   /// </summary>
   public DataRow AddNewRow() {
      // first, reset the DefaultNew row to Data and increase its weight
      DataRow dataRow = GetRow(RowType.DefaultNew);
      if (dataRow != null) {
         dataRow[ColumnName.RowType] = RowType.Data;
         dataRow[ColumnName.RowWeight] = mnNextDataRowWeight++;
      }
      dataRow      = NewRow();
      dataRow[ColumnName.RowType] = RowType.DefaultNew;
      dataRow[ColumnName.RowWeight] = RowWeight.DefaultNew;
      int iIndex = GetRowIndex(RowType.Unmatched);
      if (iIndex >= 0) {
         Rows.InsertAt(dataRow, iIndex);
      } else {
         Rows.Add(dataRow);
      }
      UpdateInvertibleEnabled();
      return dataRow;
   }

   /// <summary>
   /// Puts a blank New row before drInsertAt and renumbers weights. If drInsertAt is not found, the
   /// row is never added and null is returned.
   /// </summary>
   public DataRow InsertNewRow(DataRow drInsertAt) {
      DataRow dataRow = NewRow();
      dataRow[ColumnName.RowType] = RowType.New;
      int iIndex = GetRowIndex(drInsertAt);

      if (iIndex < 0) {
         return null;
      }
      Rows.InsertAt(dataRow, iIndex);
      OrderRowWeights();
      UpdateInvertibleEnabled();
      return dataRow;
   }

   /// <summary>
   /// Numbers data and new rows in table order. For example, Data, New, Data, DefaultNew give 1, 2,
   /// 3, and the default-new row keeps its fixed weight.
   /// </summary>
   private void OrderRowWeights() {
      mnNextDataRowWeight = 1;            
      foreach (DataRow dataRow in Rows) {
         if (IsDataRow(dataRow) || IsNewRow(dataRow)) {
            dataRow[ColumnName.RowWeight] = mnNextDataRowWeight++;
         }
      }
   }

   //--- Static helpers

   static public bool IsDefaultNewRow(DataRow dr) {
      // These helpers read the RowType column, so the row must belong to a table that AddColumns
      // has already given that column.
      RowType rowType = (RowType) (dr[ColumnName.RowType]);
      return rowType == RowType.DefaultNew;
   }

   static public bool IsNewRow(DataRow dr) {
      RowType rowType = (RowType) (dr[ColumnName.RowType]);
      return rowType == RowType.New;
   }

   static public bool IsUnmatchedRow(DataRow dr) {
      RowType rowType = (RowType) (dr[ColumnName.RowType]);
      return rowType == RowType.Unmatched;
   }

   static public bool IsInvertibleRow(DataRow dr) {
      RowType rowType = (RowType) (dr[ColumnName.RowType]);
      return rowType == RowType.Invertible;
   }

   static public bool IsDataRow(DataRow dr) {
      RowType rowType = (RowType) (dr[ColumnName.RowType]);
      return rowType == RowType.Data;
   }

   //--- Event handlers

   private void LookupTable_ColumnChanged(object sender, DataColumnChangeEventArgs e) {
      if (mbUpdating) {
         return;
      }
      if (IsInvertibleRow(e.Row)) {
         return;  // don't care
      }
      UpdateInvertibleEnabled();
   }

   /// <summary>
   /// Deleting a row can remove a duplicate or the last data row, so invertibility is recomputed.
   /// </summary>
   private void LookupTable_RowDeleted(object sender, DataRowChangeEventArgs e) {
      if (mbUpdating) {
         return;
      }
      UpdateInvertibleEnabled();
   }

}   // class LookupTable

}   // namespace
