/*
 * Models the columns of a block's lookup table and converts each cell between its stored form and
 * the form shown in the editor grid. A column built from a lookup column descriptor reads the
 * block's evaluation graph once to find the matching parameter property and its value set. A
 * column built from a plain name is not a lookup column. For each row, CanEdit and the two value
 * converters first apply LookupTable's row-kind tests (unmatched, invertible). The collection
 * keeps columns in order and finds them by name, Constraint and ConstraintValue hold the value-set
 * list for pop-ups, and RowComparer sorts rows using the sort column's property type.
 */
using System;
using System.Data;
using System.Collections;
using System.Globalization;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal.DatabaseServices;
using Autodesk.AutoCAD.Internal.Forms;
using ColumnType = Autodesk.AutoCAD.AuthoringEnvironment.ColumnType;
using AcRx = Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    #region LookupColumn class
    /// <summary>
    /// Most behaviour depends on two things: whether the column has a lookup descriptor (making it
    /// a lookup column), and whether that descriptor marks the column as output.
    /// </summary>
    internal class LookupColumn
    {
        /// <summary>
        /// Null marks a non-lookup column; CanEdit, ColumnName and ValueToDisplayValue all branch
        /// on it.
        /// </summary>
        LookupColumnDescriptor mColumnDesc;
        /// <summary>
        /// Stays null when no property of the parameter has a matching connection name, and then
        /// ColumnDisplayName falls back to the internal column name.
        /// </summary>
        BlockParameterPropertyDescriptor mPropertyDesc;   // This refers to the action's property corresponding to the lookup column.
        /// <summary>
        /// Filled with the parameter's Name only when the graph node turns out to be a
        /// BlockParameter; otherwise it stays empty.
        /// </summary>
        string msParameterName;
        string msColumnName;
        /// <summary>
        /// Private for name-built columns, Lookup for descriptor-built ones, and Invalid when
        /// reading the graph throws.
        /// </summary>
        ColumnType mnColumnType;
        bool mbVisible;
        bool mbInvertibleEnabled;
        /// <summary>
        /// Lookup columns always have one because Initialize creates it before the graph read; it
        /// stays empty for output columns, for properties without a value set, and when the read
        /// fails early.
        /// </summary>
        Constraint mConstraint;

        static internal string FormatColumnName(LookupColumnDescriptor colDesc)
        {
            return FormatColumnName(colDesc.ConnectableId, colDesc.ConnectionName);
        }

        static internal string FormatColumnName(uint connectableId, string sConnectionName)
        {
            // Builds the internal key from the id and the connection name, e.g. connectable id 12
            // and connection name "Dist" give "12.Dist"; ColumnName and the collection's name
            // indexer compare against this form.
            return string.Format("{0}.{1}", connectableId.ToString(), sConnectionName);
        }

        static internal string FormatColumnDisplayName(BlockParameterPropertyDescriptor desc)
        {
            string sLabel = desc.PropertyName;
            if (sLabel.Length < 1)
            {
                // If no property name is given (like "Distance1"), we 
                // use the connection name as the display name.
                sLabel = desc.ConnectionName;
            }
            return sLabel;
        }

        public LookupColumn(string sColName)
        {
            // A name-built column has no descriptor, so it is never editable, it stays hidden, and
            // its display name is this name.
            msParameterName = "";
            msColumnName = sColName;
            mnColumnType = ColumnType.Private;
            mbVisible = false;
            mbInvertibleEnabled = true;
        }

        public LookupColumn(LookupColumnDescriptor colDesc, ObjectId lookupActionId)
        {
            Initialize(colDesc, lookupActionId);
        }

        internal LookupColumn(uint connectableId, BlockParameterPropertyDescriptor propDesc, bool bOutput, ObjectId lookupActionId)
        {
            // The descriptor is built from the property descriptor; new columns start
            // non-invertible, and bOutput decides input versus output, which drives CanEdit and
            // the display rules.
            LookupColumnDescriptor colDesc = new LookupColumnDescriptor();
            colDesc.ConnectableId = connectableId;
            colDesc.ConnectionName = propDesc.ConnectionName;
            colDesc.PropertyType = propDesc.PropertyType;
            colDesc.PropertyUnits = propDesc.UnitsType;
            colDesc.IsInvertible = false;
            colDesc.IsOutputColumn = bOutput;

            Initialize(colDesc, lookupActionId);
        }

        private void Initialize(LookupColumnDescriptor colDesc, ObjectId lookupActionId)
        {
            msParameterName = "";
            mColumnDesc = colDesc;
            // Derived from the descriptor, e.g. "12.Dist"; ColumnName recomputes the same string
            // later.
            msColumnName = FormatColumnName(colDesc.ConnectableId, colDesc.ConnectionName);
            mnColumnType = ColumnType.Lookup;
            mbVisible = true; // Lookup columns are always visible.
            mbInvertibleEnabled = true; // Lookup columns are always invertible.

            // Created before the try block so the column has a constraint even if the read below
            // fails.
            mConstraint = new Constraint();

            try
            {
                // Read-only use: every object is opened ForRead, and the action id must belong to
                // a database so that its Database property can supply the transaction manager.
                using (Transaction tr = lookupActionId.Database.TransactionManager.StartTransaction())
                {
                    BlockLookupAction blockaction =
                        (BlockLookupAction)tr.GetObject(lookupActionId, OpenMode.ForRead);

                    // The action's owner is opened as the EvalGraph that holds the column's node,
                    // and GetNode resolves the connectable id within that graph.
                    EvalGraph graph =
                        (EvalGraph)tr.GetObject(blockaction.OwnerId, OpenMode.ForRead);

                    // The node is disposed at the end of this block, so everything needed later
                    // (the name, the matched property descriptor and the value labels) is stored
                    // in fields before then.
                    using (DBObject node = graph.GetNode(colDesc.ConnectableId, OpenMode.ForRead, tr))
                    {
                        // Nodes that are not block parameters leave the parameter name, property
                        // descriptor and value list empty, but the column stays a visible Lookup
                        // column.
                        BlockParameter param = node as BlockParameter;
                        if (param != null)
                        {
                            msParameterName = param.Name;

                            BlockParameterPropertyDescriptorCollection desccol = param.PropertyDescription;
                            // Each descriptor's model-space property name is mapped through
                            // GetPropertyConnectionName and compared with the column's connection
                            // name; the first match wins.
                            foreach (BlockParameterPropertyDescriptor pd in desccol)
                            {
                                // property name is model space property name (i.e., distance).
                                string sPropConnectionName = param.GetPropertyConnectionName(pd.PropertyName);
                                if (colDesc.ConnectionName == sPropConnectionName)
                                {
                                    mPropertyDesc = pd;
                                    break;
                                }
                            }

                            // Without a matched property there is no value list, even for an input
                            // column.
                            if (mPropertyDesc != null && !mColumnDesc.IsOutputColumn)
                            {
                                // No constraint on Output columns.
                                if (mPropertyDesc.HasValueSet)
                                {                                  
                                    // Flip parameters take their labels from the parameter's state
                                    // labels instead of the raw value.
                                    BlockFlipParameter flipParam = param as BlockFlipParameter;
                                    CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                                    // Invariant culture makes val.ToString write reals with a
                                    // period, e.g. 2.5 as "2.5" rather than "2,5", so stored value
                                    // strings do not depend on the user's locale; the previous
                                    // culture is put back after the loop.
                                    System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                                    foreach (object val in mPropertyDesc.ValueSetValues)
                                    {
                                        string sValue = val.ToString();
                                        // Get the display name.
                                        if (flipParam != null)
                                        {
                                            // Flip values are unboxed as short; 1 maps to the
                                            // flipped-state label and every other value to the
                                            // base-state label.
                                            short nFlipState = (short)val;
                                            string sLabel;
                                            if (nFlipState == 1)
                                            {
                                                // State 1
                                                sLabel = flipParam.FlippedStateLabel;
                                            }
                                            else
                                            {
                                                // State 0
                                                sLabel = flipParam.BaseStateLabel;
                                            }
                                            // The stored value is the invariant string, and the
                                            // label is what the pop-up list shows.
                                            mConstraint.List.Add(new ConstraintValue(
                                                sValue, sLabel));
                                        }
                                        else
                                        {
                                            // Use the value string as the display name.
                                            DwgDataType nPropType = (DwgDataType)LookupColumnDescriptor.PropertyType;
                                            string sLabel;
                                            // Reals are stored in canonical units and labelled
                                            // through RangeParser.CanonicalToSystemRange in the
                                            // column's units; other types use the value string as
                                            // the label.
                                            if (nPropType == DwgDataType.DwgReal)
                                            {
                                                RangeParser.CanonicalToSystemRange(
                                                    (int)LookupColumnDescriptor.PropertyUnits, sValue, out sLabel);
                                            }
                                            else
                                            {
                                                sLabel = sValue;
                                            }
                                            mConstraint.List.Add(new ConstraintValue(
                                                sValue, sLabel));
                                        }
                                    }
                                    System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
                                }
                            }
                        }                      
                    }
                    // The commit is reached only when every read above has succeeded.
                    tr.Commit();
                }
            }
            catch(AcRx.Exception )
            {
                // An AutoCAD runtime exception during the read marks the column Invalid and hides
                // it, while fields already set keep their values; exceptions of other types
                // propagate to the caller.
                mnColumnType = ColumnType.Invalid;
                mbVisible = false;
            }
        }

        public string ColumnName
        {
            get
            {
                // Recomputed from the current descriptor, so assigning a different descriptor
                // later changes the name; columns without a descriptor keep the name given at
                // construction.
                if (mColumnDesc != null)
                {
                    return FormatColumnName(mColumnDesc.ConnectableId, mColumnDesc.ConnectionName);
                }
                return msColumnName;
            }
        }

        public string ColumnDisplayName
        {
            get
            {
                // Columns with no matched property, including name-built ones, show their internal
                // name, e.g. "12.Dist".
                if ( mPropertyDesc == null )
                {
                    return msColumnName;
                }
                return FormatColumnDisplayName(mPropertyDesc);
            }
        }

        public bool Visible
        {
            get
            {
                return mbVisible;
            }
        }

        public LookupColumnDescriptor LookupColumnDescriptor
        {
            get
            {
                return mColumnDesc;
            }
            set
            {
                // Replacing the descriptor does not rebuild the property descriptor or the value
                // list found at construction; it only affects ColumnName and the type and output
                // checks that read the descriptor.
                mColumnDesc = value;
            }
        }

        public BlockParameterPropertyDescriptor BlockParameterPropertyDescriptor
        {
            get
            {
                return mPropertyDesc;
            }
        }

        public ColumnType ColumnType
        {
            get
            {
                return mnColumnType;
            }
            set
            {
                mnColumnType = value;
            }
        }

        public bool InvertibleEnabled
        {
            get
            {
                return mbInvertibleEnabled;
            }
            set
            {
                // Written through to the descriptor's IsInvertible flag, which ValueToDisplayValue
                // reads to choose between the invertible and not-invertible texts; columns without
                // a descriptor change only this flag.
                mbInvertibleEnabled = value;
                if (mColumnDesc != null)
                {
                    mColumnDesc.IsInvertible = mbInvertibleEnabled;
                }
            }
        }

        public bool HasConstraint
        {
            // True exactly while the value list is non-empty, because ConstraintType is derived
            // from the list.
            get
                {return mConstraint != null && mConstraint.ConstraintType != Constraint.Type.None;}
        }

        public Constraint Constraint
        {
            get
                { return mConstraint; }
        }

        /// <summary>
        /// Non-lookup columns are never editable. Output columns are editable except on invertible
        /// rows when InvertibleEnabled is false. Input columns are editable except on unmatched and
        /// invertible rows.
        /// </summary>
        public bool CanEdit(DataRow dr)
        {
            if (mColumnDesc == null)
            {
                // Not a lookup column.
                return false;
            }
            if (mColumnDesc.IsOutputColumn)
            {
                // E.g. an output cell on an invertible row stays editable as long as
                // InvertibleEnabled is true.
                if (LookupTable.IsInvertibleRow(dr) && !InvertibleEnabled)
                {
                    // Since it is not invertible.
                    return false;
                }
            }
            else
            {
                if (LookupTable.IsUnmatchedRow(dr) || LookupTable.IsInvertibleRow(dr))
                {
                    // Since input columns are always read-only to Unmatched and Invertible rows.
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks run in this order. An input cell on an unmatched row shows the localized
        /// unmatched text. An output cell on an invertible row shows the invertible or
        /// not-invertible text. Otherwise null and DBNull pass through unchanged, a matching
        /// value-set entry returns its label, and reals are converted to system units.
        /// </summary>
        public object ValueToDisplayValue(object obj, DataRow dr)
        {
            if (mColumnDesc != null && !mColumnDesc.IsOutputColumn && LookupTable.IsUnmatchedRow(dr))
            {
                // Input "Unmatched" for Unmatched input rows.
                obj = LocalResources.GetString("InputUnmatched");
            }
            else if (mColumnDesc != null && mColumnDesc.IsOutputColumn && LookupTable.IsInvertibleRow(dr))
            {
                // Output "invertible" or "not invertible" for Invertible rows.
                if (mColumnDesc.IsInvertible)
                {
                    obj = LocalResources.GetString("OutputInvertible");
                }
                else
                {
                    obj = LocalResources.GetString("OutputNotInvertible");
                }
            }
            else
            {
                if (obj != null && obj != System.DBNull.Value)
                {
                    if (HasConstraint && mConstraint.HasList)
                    {
                        CultureInfo prevCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
                        System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                        try
                        {
                        foreach (ConstraintValue cv in mConstraint.List)
                        {
                            // Reals are matched numerically through Util.FuzzEqual and other types
                            // by Equals against the stored value, e.g. a stored "10.0" matches a
                            // list value of "10" even though the strings differ.
                            DwgDataType nPropType = (DwgDataType)mColumnDesc.PropertyType;
                            if (nPropType == DwgDataType.DwgReal)
                            {
                                // Use threshold in comparison since DistanceToString may discard
                                // significant digits, e.g., 10.0 -> 1e+001
                                string sThreshold = (string)obj;
                                if (sThreshold.Length <= 0)
                                {
                                    // Prevent converting empty string to double value, which is 0.0.
                                    continue;
                                }
                                double dThreshold = Convert.ToDouble(sThreshold);
                                double dValue = Convert.ToDouble(cv.Value);
                                if (Util.FuzzEqual(dThreshold, dValue))
                                {
                                    System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
                                    return cv.DisplayName;
                                }
                            }
                            else 
                            {
                                if (obj.Equals(cv.Value))
                                {
                                    System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
                                    return cv.DisplayName;
                                }
                            }
                            
                        }
                        }
                        finally
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = prevCulture;
                        }
                    }

                    // When nothing in the list matches, reals are still converted from canonical
                    // to system units, and other types are returned as stored.
                    if (mColumnDesc != null)
                    {
                        DwgDataType nPropType = (DwgDataType)mColumnDesc.PropertyType;
                        if (nPropType == DwgDataType.DwgReal)
                        {
                            // Should be a string representing double value.
                            string sVal;
                            RangeParser.CanonicalToSystemRange((int)mColumnDesc.PropertyUnits, (string)obj, out sVal);
                            obj = (object)sVal;
                        }
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Turns edited text back into the stored form. Reals go through RangeParser into a
        /// canonical string, and a blank result gives null. For other types with a value list, the
        /// label maps back to its value; the loop does not stop early, so with duplicate labels the
        /// last entry wins, and no match gives null. Any other text is returned as typed. A
        /// descriptor is required.
        /// </summary>
        public object DisplayValueToValue(object displayVal)
        {
            if (displayVal == null || displayVal == System.DBNull.Value)
            {
                return displayVal;
            }
            // Any value that is neither null nor DBNull must be a string.
            string sDisplayVal = (string)displayVal;
            object val = null;

            DwgDataType nPropType = (DwgDataType)LookupColumnDescriptor.PropertyType;
            // Reals skip the value list, so typed text is converted by units instead of being
            // looked up by label.
            if (nPropType == DwgDataType.DwgReal)
            {
                // display value is system unit, while the value is canonical unit.
                string sVal;
                RangeParser.SystemRangeToCanonical((int)LookupColumnDescriptor.PropertyUnits, sDisplayVal, out sVal);
                if (sVal.Trim().Length > 0)
                {
                    val = sVal;
                }
            }
            else if (HasConstraint && mConstraint.HasList)
            {
                foreach (ConstraintValue child in mConstraint.List)
                {
                    if (child.DisplayName == sDisplayVal)
                    {
                        val = child.Value;
                    }
                }
            }
            else
            {
                // Simply convert it to a string.
                val = sDisplayVal;
            }
            return val;
        }
    }
    #endregion // LookupColumn class

    #region LookupColumnCollection

    /// <summary>
    /// Ordered list of columns over an ArrayList; items stay in the order they were added, and both
    /// indexers search in that order.
    /// </summary>
    internal class LookupColumnCollection : ICollection
    {
        #region Constructors
		/// <summary>
		/// Initializes a new instance of LookupColumnCollection
		/// </summary>
		public LookupColumnCollection( )
		{
            mArray = new ArrayList();
		}

        #endregion

        public int Count
        { get { return mArray.Count; } }

        public LookupColumn Last
        { 
            get
            {
                // On an empty collection the index becomes -1, and ArrayList throws
                // ArgumentOutOfRangeException.
                return (LookupColumn)mArray[mArray.Count-1];
            }
        }

        public bool IsSynchronized
        {
            get
            { return mArray.IsSynchronized; }
        }

		/// <summary>
		/// Gets the object used to synchronize the collection
		/// </summary>
		public object SyncRoot {
			get {
				return mArray.SyncRoot;
			}
		}

        public bool Exists(LookupColumn lc)
        {
            foreach( object obj in mArray )
            {
                // Identity test, not a name test: a different column object with the same name is
                // not found.
                if( object.ReferenceEquals(obj, lc) )
                {
                    return true;
                }
            }
            return false;
        }
        
        public void CopyTo( Array ary, int nIndex )
        {
            mArray.CopyTo(ary, nIndex);
        }

		public void Clear()
		{
			mArray.Clear();
		}

		/// <summary>
		/// Appends a LookupColumn to the collection.
		/// </summary>
		/// <param name="child"></param>
		public void Add(LookupColumn child)
		{
            mArray.Add(child);
		}

		public void Remove(LookupColumn child)
		{
			// LookupColumn does not override Equals, so this removes the first reference to this
			// exact object; if the object is absent, nothing changes.
			mArray.Remove( child );
		}

        /// <summary>
        /// Remove the <see cref="LookupColumn"/> at the specified index.
        /// </summary>
        /// <param name="nIndex"></param>
        public void RemoveAt(int nIndex)
        {
            mArray.RemoveAt(nIndex);
        }

		/// <summary>
		/// Clears the collection
		/// </summary>
        protected void Reset()
        {
            // Gives derived classes the same effect as Clear.
            Clear();
        }

		public IEnumerator GetEnumerator()
		{
            return new LookupColumnCollection.Enumerator(this);
		}

        public LookupColumn this[int nIndex]
        {
            get
            {
                return (LookupColumn)mArray[nIndex];
            }
        }

        public LookupColumn this[string sColName]
        {
            get
            {
                // Linear search on ColumnName, which is the "id.connection" form for lookup
                // columns; the first match is returned.
                foreach (LookupColumn lc in mArray)
                {
                    if (lc.ColumnName == sColName)
                    {
                        return lc;
                    }
                }
                // An unknown name throws instead of returning null, so callers must ask only for
                // names that exist.
                throw new ArgumentException();
            }
        }

        class Enumerator : IEnumerator
        {
            private LookupColumnCollection mCollection;
            /// <summary>
            /// -1 means before the first item; reading Current before MoveNext fails on the list
            /// index.
            /// </summary>
            private int mnPosition = -1;
            #region Constructors

            public Enumerator(LookupColumnCollection rcc)
            {
                mCollection = rcc;
            }
            #endregion

            #region IEnumerator members

            public bool MoveNext()
            {
                // The count is read from the live list at every step, so items added during
                // enumeration are visited and removed items shorten the walk.
                if (mnPosition < mCollection.mArray.Count - 1)
                {
                    mnPosition++;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            public void Reset()
            {
                mnPosition = -1;
            }
            public Object Current
            {
                get
                {
                    return mCollection.mArray[mnPosition];
                }
            }
            #endregion
        }

        private ArrayList mArray;
    }
    #endregion // LookupColumnCollection
    #region Constraint
    /// <summary>
    /// Constraint class used by the lookup table editor UI to determine
    /// the type (currently only value-set is supported) of constraint and to 
    /// provide values for display.
    /// </summary>
    internal class Constraint
    {
        /// <summary>
        /// None means no list; ValueSet means a non-empty list.
        /// </summary>
        public enum Type { None = 0, ValueSet = 1 };

        public Constraint()
        {
            mValueList = new ArrayList();
        }
        public Type ConstraintType
        {
            get
            {
                // Now we only support value set
                if (HasList)
                    return Type.ValueSet;
                return Type.None;
            }
        }
        public bool HasList
        {
            get {
                return ((mValueList != null) && (mValueList.Count > 0));
             }
        }
        public ArrayList List
        {
            // Returns the live list, and callers add ConstraintValue entries to it directly, as
            // Initialize does.
            get { return mValueList; }
        }
        private ArrayList mValueList;
    }

    /// <summary>
    /// Constraint value containing both the real value (used internally as
    /// string representation) for display in a pop-up list.
    /// </summary>
    internal class ConstraintValue
    {
        public ConstraintValue()
        {
            // Value starts as null and the label as empty.
            msDisplayName = "";
        }

        public ConstraintValue(object val, string sDisplayName)
        {
            // Value holds the stored form, e.g. the invariant string of a real; the display name
            // is the pop-up label.
            mValue = val;
            msDisplayName = sDisplayName;
        }

        public object Value
        {
            get
            { return mValue; }
            set
            { mValue = value; }
        }
        public string DisplayName
        {
            get
            { return msDisplayName; }
            set
            { msDisplayName = value; }
        }
        /// <summary>
        /// The method is necessary for the built-in pop-up combo box to show the item
        /// string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return msDisplayName;
        }
        private object mValue;
        private string msDisplayName;
    }
    #endregion // Constraint
    #region RowComparer
    internal class RowComparer : IComparer
    {
        private LookupTable mLookupTable;
        private string msSortColumn;

        public RowComparer(LookupTable dt, string sSortColumn)
        {
            mLookupTable = dt;
            msSortColumn = sSortColumn;
        }

        /// <summary>
        /// Exceptions, such as an unknown sort column, propagate unchanged from the catch below.
        /// </summary>
        public int Compare(Object x, Object y)
        {
            try 
            {
                DataRow dr1 = (DataRow)x;
                DataRow dr2 = (DataRow)y;
                object val1 = dr1[msSortColumn];
                object val2 = dr2[msSortColumn];

                // Nulls, as judged by Util.IsNull, sort first, e.g. null against "3" gives -1, and
                // two nulls compare equal.
                if (Util.IsNull(val1) && Util.IsNull(val2))
                    return 0;
                if (Util.IsNull(val1))
                    return -1;
                if (Util.IsNull(val2))
                    return 1;

                // The sort column's LookupColumn decides the rule: lookup columns compare by
                // property type, and other columns compare by the DataColumn type.
                LookupColumn lc = mLookupTable.LookupColumns[msSortColumn];
                if (lc.LookupColumnDescriptor != null)
                {
                	DwgDataType nPropType = (DwgDataType)lc.LookupColumnDescriptor.PropertyType;
                    string sVal1 = val1 as string;
                    string sVal2 = val2 as string;
                    // Non-string values in a lookup column compare equal to everything.
                    if (sVal1 == null || sVal2 == null)
                    {
                        return 0;
                    }
                    if (nPropType == DwgDataType.DwgReal)
                    {
                        // This is a real value; need to avoid converting the empty string.
                        if (sVal1.Length < 1 || sVal2.Length < 1)
                        {
                            return sVal1.CompareTo(sVal2);
                        }
                        try {
                            // Numeric order differs from text order, e.g. "10" against "9.5" gives
                            // 1 here, while a string comparison would put "10" first.
                            double val1_d = Convert.ToDouble(sVal1, CultureInfo.InvariantCulture);
                            double val2_d = Convert.ToDouble(sVal2, CultureInfo.InvariantCulture);
                            return (val1_d < val2_d ? -1 :
                                            (val1_d > val2_d ? 1 : 0));
                        }
                        catch (System.FormatException ) {
                            // This should only happen if user invoked API to add a "bad value" to the table.
                            return 0;
                        }
                    }
                    // In all other cases -- treat as string comparison.
                    return sVal1.CompareTo(sVal2);
                }
                else
                {
                    // Non-lookup columns compare by the table column's data type: Int32 compares
                    // numerically and String with CompareTo.
                    DataColumn dc = mLookupTable.Columns[msSortColumn];

                    if (dc.DataType == typeof(System.Int32))
                    {
                        int int1 = (int)val1;
                        int int2 = (int)val2;
                        return (int1 < int2 ? -1 : (int1 > int2 ? 1 : 0));
                    }
                    else if (dc.DataType == typeof(System.String))
                    {
                        string str1 = val1 as string;
                        string str2 = val2 as string;
                        return str1.CompareTo(str2);
                    }
                }
                // Columns of any other data type compare every pair as equal, so the sort alone
                // decides their order.
                return 0;
            }
            catch (System.Exception )
            {
                throw;
            }
        }
    }
    #endregion // RowComparer

    /// <summary>
    /// Holds the fixed names of two table columns as static strings; the instance constructor does
    /// nothing.
    /// </summary>
    internal class ColumnName
    {
        public ColumnName()
        {
        }

        public static string RowType = "__RowType";
        public static string RowWeight = "__RowWeight";
    }
}
