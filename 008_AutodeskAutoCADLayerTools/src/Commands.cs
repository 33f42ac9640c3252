using System;
using System.Collections;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Internal;
using Core = Autodesk.AutoCAD.ApplicationServices.Core;

#pragma warning disable 618   // having warnings generated for using LayerStateManager.AddLayerState is annoying
#pragma warning disable 67
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Autodesk.AutoCAD.LayerTools
{
  public class Commands
  {
    [CommandMethod("LayerToolsCommands", "LAYISO", "LAYISO",
     CommandFlags.UsePickSet, "LAYISO")]
    public static void LAYISO()
    {
      // Call the IsoVpiOffFrz class constructor and pass in the LAYISO function
      IsoVpiOffFrz isoOff = new IsoVpiOffFrz(LayerCommand.LAYISO);
      // Have user select an entity
      bool userSelected = isoOff.ISOSelecEntity();
      // If user didn't press ESC key
      if (userSelected == true)
      {
        // Save layer state
        isoOff.SaveLayerState();
        // Isolatie selected layer
        isoOff.IsolateLayer();
      }
    }

    [CommandMethod("LayerToolsCommands", "LAYUNISO", "LAYUNISO",
     CommandFlags.Modal, "LAYUNISO")]
    public static void LAYUNISO()
    {
      // Set only after the commit succeeds; any exception inside the try leaves it false, so the
      // failure message is printed.
      bool successUnIsolate = false;

      Document doc = Core.Application.DocumentManager.MdiActiveDocument;
      Editor ed = doc.Editor;
      Database db = doc.Database;
      DatabaseServices.TransactionManager tm = db.TransactionManager;

      using (Transaction trans = tm.StartTransaction())
      {
        try
        {
          if (db.LayerStateManager.HasLayerState("_LAYISO_STATE"))
          {
            // The isolate state's extra data is kept as xdata on the layer states dictionary, so
            // it is opened for write to read it and then reset.
            ObjectId objDictId = db.LayerStateManager.LayerStatesDictionaryId(false);

            DBDictionary dbDict = trans.GetObject(objDictId, OpenMode.ForWrite) as DBDictionary;
            // Reads the "AcLayerTools" xdata: index 1 holds the layout handle and index 2 the
            // viewport handle, both as hex strings. A missing xdata record throws here and is
            // reported as a failure.
            TypedValue[] tvArray = dbDict.GetXDataForApplication("AcLayerTools").AsArray();

            //Get Layout Type ObjectId
            Handle h1 = new Handle(Int64.Parse((string)tvArray[1].Value, System.Globalization.NumberStyles.HexNumber));
            // Handle strings are parsed as hex, so a stored value such as "1F" becomes the handle
            // 31.
            ObjectId structureOwnerId = db.GetObjectId(false, h1, 0);

            //Get ViewPort Type objectId
            Handle h2;
            ObjectId vpType = ObjectId.Null;
            // The string "0" means no viewport was recorded, so vpType stays ObjectId.Null for the
            // restore.
            if ((string)tvArray[2].Value != "0")
            {
              h2 = new Handle(Int64.Parse((string)tvArray[2].Value, System.Globalization.NumberStyles.HexNumber));
              vpType = db.GetObjectId(false, h2, 0);
            }

            //Clear the xdata on the layer states dictionary
            dbDict.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "AcLayerTools"));

            //Check which tab we are in and switch to that tab
            //Make layout current layout that was made current when layiso command was called
            Layout lay = trans.GetObject(structureOwnerId, OpenMode.ForRead, false) as Layout;
            // While the block editor is open the layout cannot be switched, so the command fails
            // unless the recorded layout is already current.
            short blockEditor = (short)Application.GetSystemVariable("BLOCKEDITOR");
            if (blockEditor != 0)
            {
              if (LayoutManager.Current.CurrentLayout != lay.LayoutName)
              {
                throw new System.Exception("Unable to switch layout");
              }
            }
            else
              LayoutManager.Current.CurrentLayout = lay.LayoutName;

            //Create an array of layers that match the isolated layer state
            //It doesn't seem like the Layerstate's EntryId (returned by LayerStateManager.GetLayerStateLayers)
            //maps directly to the LayerTableRecord's ObjectId, so we have to do this hopscotch to
            //get around that.
            LayerTable lt = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForRead, false);
            // Collects the table ids of the layers that the saved state names, so those layers
            // alone are regenerated after the restore.
            ArrayList layersIdArray = new ArrayList();
            ArrayList layersMatchArray = db.LayerStateManager.GetLayerStateLayers("_LAYISO_STATE", false);

            foreach (ObjectId id in lt)
            {
              LayerTableRecord lRecord = trans.GetObject(id, OpenMode.ForRead) as LayerTableRecord;
              // The layer state lists layers by name, so each table record is matched by name
              // rather than by id.
              if (layersMatchArray.Contains(lRecord.Name))
              {
                layersIdArray.Add(id);
              }
            }

            //Restore VisStates Layer State named "_LAYISO_STATE" (delete this saved layerstate after restore)
            db.LayerStateManager.RestoreLayerState("_LAYISO_STATE", vpType, 0,
              LayerStateMasks.On | LayerStateMasks.Frozen | LayerStateMasks.Locked | LayerStateMasks.NewViewport | LayerStateMasks.CurrentViewport);
            // The saved state is deleted once restored, so a second LAYUNISO finds no state and
            // reports failure.
            db.LayerStateManager.DeleteLayerState("_LAYISO_STATE");

            // Commit comes before the regen so that it sees the restored on, freeze and lock
            // flags.
            trans.Commit();
            successUnIsolate = true;
            if (layersIdArray.Count > 0)
            {
              //Convert ArrayList into a ObjectId[] type array before handing off to the external function
              Internal.LayerUtilities.RegenLayers((ObjectId[])layersIdArray.ToArray(typeof(ObjectId)), Internal.LayerUtilities.RegenPending);
            }
            // When there is no "_LAYISO_STATE" the try block does nothing, successUnIsolate stays
            // false and the failure message is written.
            layersIdArray.Clear();
          }
        }
        catch
        {
        }
      }
      // Any exception in the try block is swallowed by the empty catch, so the transaction is
      // disposed without a commit and the failure message follows.
      if (successUnIsolate)
      {
        ed.WriteMessage(LocalResources.GetString("IDS_UNISO_SUCCESS"));
      }
      else
      {
        ed.WriteMessage(LocalResources.GetString("IDS_UNISO_FAILURE"));
      }
    }

    [CommandMethod("LayerToolsCommands", "LAYON", "LAYON",
     CommandFlags.Transparent, "LAYON")]
    public static void LAYON()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYON function
      CurOnThwLckUlkMch currLayer = new CurOnThwLckUlkMch(LayerCommand.LAYON);

      // Have user select an entity
      currLayer.ON_THWEntity();
    }

    [CommandMethod("LayerToolsCommands", "LAYOFF", "LAYOFF",
     CommandFlags.Modal, "LAYOFF")]
    public static void LAYOFF()
    {
      // Call the IsoVpiOffFrz class constructor and pass in the LAYOFF function
      IsoVpiOffFrz isoOff = new IsoVpiOffFrz(LayerCommand.LAYOFF);
      // Have user select entities
      isoOff.OFF_FRZSelecEntity(true);
    }

    [CommandMethod("LayerToolsCommands", "LAYCUR", "LAYCUR",
     CommandFlags.UsePickSet, "LAYCUR")]
    public static void LAYCUR()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYCUR function
      CurOnThwLckUlkMch currLayer = new CurOnThwLckUlkMch(LayerCommand.LAYCUR);
      // Have user select an entity
      currLayer.CURSelecEntity();
    }

    [CommandMethod("LayerToolsCommands", "LAYFRZ", "LAYFRZ",
     CommandFlags.Modal, "LAYFRZ")]
    public static void LAYFRZ()
    {
      // Call the IsoVpiOffFrz class constructor and pass in the LAYFRZ function
      IsoVpiOffFrz isoFrz = new IsoVpiOffFrz(LayerCommand.LAYFRZ);
      // Have user select entities
      isoFrz.OFF_FRZSelecEntity(true);
    }

    [CommandMethod("LayerToolsCommands", "LAYTHW", "LAYTHW",
     CommandFlags.Modal, "LAYTHW")]
    public static void LAYTHW()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYTHW function
      CurOnThwLckUlkMch thawLayer = new CurOnThwLckUlkMch(LayerCommand.LAYTHW);
      // Have user select an entity
      thawLayer.ON_THWEntity();
    }

    [CommandMethod("LayerToolsCommands", "LAYLCK", "LAYLCK",
   CommandFlags.Modal, "LAYLCK")]
    public static void LAYLCK()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYLCK function
      CurOnThwLckUlkMch lockLayer = new CurOnThwLckUlkMch(LayerCommand.LAYLCK);
      // Have user select an entity
      lockLayer.LCK_ULKEntity();
    }

    [CommandMethod("LayerToolsCommands", "LAYULK", "LAYULK",
     CommandFlags.Modal, "LAYULK")]
    public static void LAYULK()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYULK function
      CurOnThwLckUlkMch unlockLayer = new CurOnThwLckUlkMch(LayerCommand.LAYULK);
      // Have user select an entity
      unlockLayer.LCK_ULKEntity();
    }

    [CommandMethod("LayerToolsCommands", "LAYVPI", "LAYVPI",
     CommandFlags.Modal, "LAYVPI")]
    public static void LAYVPI()
    {
      // Call the IsoVpiOffFrz class constructor and pass in the LAYVPI function
      IsoVpiOffFrz vpiOn = new IsoVpiOffFrz(LayerCommand.LAYVPI);
      // Have user select entities
      vpiOn.VPI_SelectEntity(true);
    }

    [CommandMethod("LayerToolsCommands", "LAYMCH", "LAYMCH",
     CommandFlags.UsePickSet, "LAYMCH")]
    public static void LAYMCH()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYMCH function
      CurOnThwLckUlkMch matchLayer = new CurOnThwLckUlkMch(LayerCommand.LAYMCH);
      // Have user select an entity
      matchLayer.MCH_SelectEntity(true);
    }
    [CommandMethod("LayerToolsCommands", "-LAYMCH", "-LAYMCH",
    CommandFlags.UsePickSet, "-LAYMCH")]
    public static void DASHLAYMCH()
    {
      // Call the CurOnThwLckUlkMch class constructor and pass in the LAYMCH function
      CurOnThwLckUlkMch matchLayer = new CurOnThwLckUlkMch(LayerCommand.LAYMCH);
      // Have user select an entity without calling out a cmdname
      matchLayer.MCH_SelectEntity(false);
    }

    [CommandMethod("LayerToolsCommands", "LAYDEL", "LAYDEL",
     CommandFlags.Session, "LAYDEL")]
    public static void LAYDEL()
    {
      // Delete and merge are refused while FULLOPEN is 0, meaning the drawing holds unloaded
      // objects.
      if (inPartiallyOpenedFile("IDS_LAYDEL_NOPARTIALLYOPEN"))
      {
        return;
      }
      LayerDeleteMergeCommand LayerDeleteCmd = new LayerDeleteMergeCommand(LayerCommand.LAYDEL);
      Editor ed = Core.Application.DocumentManager.MdiActiveDocument.Editor;
      // A command version of 1 or lower takes the command-line path (false); higher versions pass
      // true.
      if (Utils.GetCommandVersion() <= 1)
      {
        LayerDeleteCmd.DoCommand(false);
      }
      else
      {
        LayerDeleteCmd.DoCommand(true);
      }
    }

    [CommandMethod("LayerToolsCommands", "-LAYDEL", "-LAYDEL",
     CommandFlags.Session, "-LAYDEL")]
    public static void DASHLAYDEL()
    {
      if (inPartiallyOpenedFile("IDS_LAYDEL_NOPARTIALLYOPEN"))
      {
        return;
      }
      // The dashed form always passes false, whatever the command version.
      LayerDeleteMergeCommand LayerDeleteCmd = new LayerDeleteMergeCommand(LayerCommand.LAYDEL);
      LayerDeleteCmd.DoCommand(false);
    }
    [CommandMethod("LayerToolsCommands", "LAYMRG", "LAYMRG",
     CommandFlags.Session, "LAYMRG")]
    public static void LAYMRG()
    {
      if (inPartiallyOpenedFile("IDS_LAYMRG_NOPARTIALLYOPEN"))
      {
        return;
      }
      LayerDeleteMergeCommand LayerMergeCmd = new LayerDeleteMergeCommand(LayerCommand.LAYMRG);
      Editor ed = Core.Application.DocumentManager.MdiActiveDocument.Editor;
      // Same version switch as LAYDEL: a version of 1 or lower passes false.
      if (Utils.GetCommandVersion() <= 1)
      {
        LayerMergeCmd.DoCommand(false);
      }
      else
      {
        LayerMergeCmd.DoCommand(true);
      }
    }

    [CommandMethod("LayerToolsCommands", "-LAYMRG", "-LAYMRG",
     CommandFlags.Session, "-LAYMRG")]
    public static void DASHLAYMRG()
    {
      if (inPartiallyOpenedFile("IDS_LAYMRG_NOPARTIALLYOPEN"))
      {
        return;
      }
      // The dashed form always passes false, whatever the command version.
      LayerDeleteMergeCommand LayerMergeCmd = new LayerDeleteMergeCommand(LayerCommand.LAYMRG);
      LayerMergeCmd.DoCommand(false);
    }

    [CommandMethod("LayerToolsCommands", "COPYTOLAYER", "COPYTOLAYER",
      CommandFlags.UsePickSet, "COPYTOLAYER")]
    public static void COPYTOLAYER()
    {
      Editor acDocEd = Core.Application.DocumentManager.MdiActiveDocument.Editor;

      // Note the flag here is the inverse of LAYDEL and LAYMRG: a version of 1 or lower passes
      // true, as the dashed form does.
      if (Utils.GetCommandVersion() <= 1)
      {
        new CopyToLayerCmd(true);
      }
      else
      {
        new CopyToLayerCmd(false);
      }
    }

    [CommandMethod("LayerToolsCommands", "-COPYTOLAYER", "-COPYTOLAYER",
      CommandFlags.UsePickSet, "-COPYTOLAYER")]
    public static void DASHCOPYTOLAYER()
    {
      // The dashed form always passes true, whatever the command version.
      new CopyToLayerCmd(true);
    }

    [CommandMethod("LayerToolsCommands", "CHSPACE", "CHSPACE",
     CommandFlags.Session | CommandFlags.NoTileMode | CommandFlags.NoPerspective | CommandFlags.UsePickSet, "CHSPACE")]
    public static void CHSPACE()
    {
      //chspace is not allowed while in a refedit
      string refeditName = Core.Application.GetSystemVariable("REFEDITNAME") as string;
      // Whitespace-only REFEDITNAME counts as no refedit session, so CHSPACE may still run.
      if (refeditName != null && refeditName.Trim().Length > 0)
      {
        Editor ed = Core.Application.DocumentManager.MdiActiveDocument.Editor;
        ed.WriteMessage(LocalResources.GetString("IDS_CHSPACE_NOREFEDIT") + "\n");
        return;
      }
      new ChSpaceCmd();
    }
    [CommandMethod("LayerToolsCommands", "SETBYLAYER", "SETBYLAYER",
      CommandFlags.UsePickSet, "SETBYLAYER")]
    public static void SetBylayer()
    {
      SetByLayerCommand setByLayerCommand = new SetByLayerCommand();
      setByLayerCommand.SetBylayer();
    }


    //The inpartiallyOpenedFile method checks FULLOPEN value to see if it's
    //0 or 1.
    //  FULLOPEN        - Indicates if the drawing is fully
    //                    loaded. A value of 1 indicates it is loaded.
    //                    A value of 0 indicates there are unloaded proxy
    //                    objects in the drawing. (type: integer, set: only in a
    //                    drawing, stored: nowhere)
    private static bool inPartiallyOpenedFile(String errorMsg)
    {
      // Returns true, after printing the message for errorMsg, when FULLOPEN is 0. Otherwise it
      // returns false and prints nothing.
      short fullOpen = (short)Application.GetSystemVariable("FULLOPEN");
      if (fullOpen == 0)
      {
        Editor ed = Core.Application.DocumentManager.MdiActiveDocument.Editor;
        ed.WriteMessage(LocalResources.GetString(errorMsg) + "\n");
        return true;
      }
      return false;
    }

  }
}
#pragma warning restore
#pragma warning restore 67
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
