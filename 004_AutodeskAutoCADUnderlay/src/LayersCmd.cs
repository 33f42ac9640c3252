using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     A class which can create a dialog to list and control underlay layers, and then
  //     easily display it.
  internal class LayersCmd
  {
    // Summary:
    //     Constructs a LayersCmd object.
    public LayersCmd()
    {
    }

    // Summary:
    //     Execute the command: Create the Layer dialog, and then show it.
    //
    // Parameters:
    //   id:
    //     The ObjectId of the new UnderlayReference.
    //
    //   fileType:
    //     The file type of the new underlay.
    public void Execute(ObjectId id, ValidateFileType.FileType fileType)
    {
      try
      {
        // Only DWF, DGN, PDF or the all type open the dialog; any other type returns without
        // showing anything.
        if (fileType != ValidateFileType.FileType.ekDwf && fileType != ValidateFileType.FileType.ekDgn &&
          fileType != ValidateFileType.FileType.ekPdf && fileType != ValidateFileType.FileType.ekAll)
        {
          return;
        }
        using (UnderlayLayersDialog layersDialog = new UnderlayLayersDialog(id, fileType))
        {
          // Shown modally, so the using block disposes the dialog only after the user closes it.
          Application.ShowModalDialog(layersDialog);
        }
      }
      catch (System.Exception) { }
    }
  }
}
