using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     The parameters of Attach DWF, DGN or PDF File Dialog.
  internal class UnderlayAttachDlgParameters
  {
    // Summary:
    //     Constructs a UnderlayAttachDlgParameters.
    //
    // Parameters:
    //   pageNumber:
    //     The page number to attach.
    //
    //   key:
    //     The layout name/ or sheet name.
    //
    //   sheetUnits:
    //     The units of the drawing currently open.
    //
    //   extents:
    //     The extents of the layout/sheet.
    public UnderlayAttachDlgParameters(int pageNumber, string key, UnitsValue sheetUnits, Extents2d extents)
    {
      // Per attachment values are kept per instance, unlike the static last dialog settings.
      PageNumber = pageNumber;
      Key = key;
      SheetUnits = sheetUnits;
      SheetExtents = extents;
    }

    // Summary:
    //     Sets the last dialog settings after OK button clicked.
    //
    // Parameters:
    //   promptInsertion:
    //     The state of dialog's insert point check box.
    //
    //   promptScale:
    //     The state of dialog's scale factor check box.
    //
    //   promptRotation:
    //     The state of dialog's rotation angle check box.
    //
    //   insertionPt:
    //     The insert point value of the dialog.
    //
    //   scaleFactor:
    //     The scale factor value of the dialog.
    //
    //   rotationFactor:
    //     The rotation angle value of the dialog.
    //
    //   masterUnits:
    //     The unit of the dialog.
    //
    //   savedfile:
    //     The file path of the dialog.
    public static void SetDlgSetting(bool promptInsertion, bool promptScale, bool promptRotation, Point3d insertionPt, Scale3d scaleFactor,
      double rotationFactor, bool masterUnits, string savedfile)
    {
      // These are static, so the last OK'd dialog values are shared by all later dialogs in the
      // session.
      PromptInsertion = promptInsertion;
      PromptScale = promptScale;
      PromptRotation = promptRotation;
      MasterUnits = masterUnits;
      InsertionPoint = insertionPt;
      ScaleFactor = scaleFactor;
      RotationFactor = rotationFactor;
      SavedPath = savedfile;
    }

    // Summary:
    //     Gets a value indicating whether to show inserting point.
    public static bool PromptInsertion { get; private set; }

    // Summary:
    //     Gets a value indicating whether to show scale factor.
    public static bool PromptScale { get; private set; }

    // Summary:
    //     Gets a value indicating whether to show rotation factor.
    public static bool PromptRotation { get; private set; }

    // Summary:
    //     Gets a value indicating whether use master unit.
    public static bool MasterUnits { get; private set; }

    // Summary:
    //     Gets the insert point value.
    public static Point3d InsertionPoint { get; private set; }

    // Summary:
    //     Gets the scale factor value.
    public static Scale3d ScaleFactor { get; private set; }

    // Summary:
    //     Gets the rotation factor value.
    public static double RotationFactor { get; private set; }

    // Summary:
    //     Gets the path file name.
    public static string SavedPath { get; private set; }

    // Summary:
    //     Gets the page number to attach.
    public int PageNumber { get; private set; }

    // Summary:
    //     Gets the layout/sheet name.
    public string Key { get; private set; }

    // Summary:
    //     Gets the extent of the layout/sheet.
    public Extents2d SheetExtents { get; private set; }

    // Summary:
    //     Gets the units of the drawing.
    public UnitsValue SheetUnits { get; private set; }
  }
}
