namespace Autodesk.AutoCAD.DatabaseServices
{
    // The two enums of DimensionAssociation, used nowhere else: the association flags (one bit per
    // point reference, up to DimensionAssociation.MaxPointRefs) and the kind of a rotated dimension.
    [System.Flags]
    public enum DimensionAssociationFlags
    {
        None = 0,
        FirstPointReference = 1,
        SecondPointReference = 2,
        ThirdPointReference = 4,
        FourthPointReference = 8
    }

    public enum DimensionAssociationRotatedDimType
    {
        Unknown = 0,
        Parallel = 1,
        Perpendicular = 2
    }
}
