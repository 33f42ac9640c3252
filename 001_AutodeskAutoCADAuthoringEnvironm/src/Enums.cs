// The part's small enums, written from their callers (LookupTable, LookupGrid, the lookup dialog).
namespace Autodesk.AutoCAD.AuthoringEnvironment
{
    /// <summary>Kind of a LookupTable column: a private bookkeeping column, a lookup column, or one whose parameter is gone.</summary>
    internal enum ColumnType
    {
        Private,
        Lookup,
        Invalid
    }

    /// <summary>Kind of a LookupTable row; stored in the int column __RowType.</summary>
    internal enum RowType
    {
        Data,
        New,
        DefaultNew,
        Unmatched,
        Invertible
    }

    /// <summary>
    /// Weights of the fixed rows, stored in __RowWeight. They sit above every data weight and keep
    /// the order DefaultNew, Unmatched, Invertible at the end of the weight-sorted view.
    /// </summary>
    internal enum RowWeight
    {
        DefaultNew = int.MaxValue - 2,
        Unmatched = int.MaxValue - 1,
        Invertible = int.MaxValue
    }

    /// <summary>Result of LookupTable.Validate.</summary>
    internal enum ValidationError
    {
        Success,
        NoLookupParameter,
        NullsInInputOrOutput,
        InvalidValueInInput,
        DuplicateRowsInInput
    }
}
