/*
 * Exposes the layer tools to AutoLISP: each method is bound to a C:-prefixed LISP function name
 * and forwards straight to a static method of Commands, ignoring the ResultBuffer arguments it
 * receives. No state is kept between calls, so each call runs the command method's whole flow from
 * its first prompt. Because the static methods are called directly, the CommandFlags on their
 * CommandMethod attributes play no part on this path.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;

#pragma warning disable 67
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace Autodesk.AutoCAD.LayerTools
{
#pragma warning restore 67
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
  public class LispCommands
  {
    // Register code to be able to call them in Visual Lisp with CAD
    /////////////////////______LAYISO-LISP_COMMANDS____////////////////////////
    [LispFunctionAttribute("C:LAYISO", "LAYISO", "LAYISO")]
    public void LAYISO_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // Commands.LAYISO saves the layer state and isolates only when the user's selection was not
      // cancelled.
      Commands.LAYISO();
    }

    /////////////////////______LAYUNISO-LISP_COMMANDS____//////////////////////
    [LispFunctionAttribute("C:LAYUNISO", "LAYUNISO", "LAYUNISO")]
    public void LAYUNISO_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {

      // Commands.LAYUNISO restores and deletes the saved isolation state inside its own
      // transaction, then prints a success or failure message; it swallows any exception and
      // reports it as failure, so nothing propagates back to LISP.
      Commands.LAYUNISO();
    }

    ////////////////////______LAYON-LISP_COMMANDS____/////////////////////////
    [LispFunctionAttribute("C:LAYON", "LAYON", "LAYON")]
    public void LAYON_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // LAYON and LAYTHW both reach ON_THWEntity; the LayerCommand value given to the
      // CurOnThwLckUlkMch constructor picks the behaviour.
      Commands.LAYON();
    }

    ////////////////////______LAYOFF-LISP_COMMANDS____////////////////////////
    [LispFunctionAttribute("C:LAYOFF", "LAYOFF", "LAYOFF")]
    public void LAYOFF_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // LAYOFF and LAYFRZ both reach OFF_FRZSelecEntity(true); only the LayerCommand passed to
      // IsoVpiOffFrz differs.
      Commands.LAYOFF();
    }

    ////////////////////______LAYCUR-LISP_COMMANDS____///////////////////////
    [LispFunctionAttribute("C:LAYCUR", "LAYCUR", "LAYCUR")]
    public void LAYCUR_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYCUR();
    }

    ////////////////////______LAYFRZ-LISP_COMMANDS____////////////////////////
    [LispFunctionAttribute("C:LAYFRZ", "LAYFRZ", "LAYFRZ")]
    public void LAYFRZ_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYFRZ();
    }

    ////////////////////______LAYTHW-LISP_COMMANDS____////////////////////////
    [LispFunctionAttribute("C:LAYTHW", "LAYTHW", "LAYTHW")]
    public void LAYTHW_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYTHW();
    }

    ////////////////////______LAYLCK-LISP_COMMANDS____/////////////////////////
    [LispFunctionAttribute("C:LAYLCK", "LAYLCK", "LAYLCK")]
    public void LAYLCK_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // LAYLCK and LAYULK share LCK_ULKEntity in the same way, told apart by their LayerCommand
      // value.
      Commands.LAYLCK();
    }

    ////////////////////______LAYULK-LISP_COMMANDS____///////////////////////
    [LispFunctionAttribute("C:LAYULK", "LAYULK", "LAYULK")]
    public void LAYULK_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYULK();
    }

    ////////////////////______LAYVPI-LISP_COMMANDS____//////////////////////
    [LispFunctionAttribute("C:LAYVPI", "LAYVPI", "LAYVPI")]
    public void LAYVPI_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYVPI();
    }

    ////////////////////______LAYMCH-LISP_COMMANDS____/////////////////////////
    [LispFunctionAttribute("C:LAYMCH", "LAYMCH", "LAYMCH")]
    public void LAYMCH_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYMCH();
    }
    [LispFunctionAttribute("C:-LAYMCH", "-LAYMCH", "-LAYMCH")]
    public void DASHLAYMCH_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYMCH();
    }

    ////////////////////______LAYDEL-LISP_COMMANDS____/////////////////////////
    [LispFunctionAttribute("C:LAYDEL", "LAYDEL", "LAYDEL")]
    public void LAYDEL_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // Commands.LAYDEL prints a message and returns early when FULLOPEN is 0. Otherwise it calls
      // DoCommand(false) when Utils.GetCommandVersion() is 1 or less and DoCommand(true) for
      // higher values, so version 2 gives true.
      Commands.LAYDEL();
    }
    [LispFunctionAttribute("C:-LAYDEL", "-LAYDEL", "-LAYDEL")]
    public void DASHLAYDEL_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYDEL();
    }

    /////////////////////______LAYMRG-LISP_COMMANDS____/////////////////////////
    [LispFunctionAttribute("C:LAYMRG", "LAYMRG", "LAYMRG")]
    public void LAYMRG_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // Commands.LAYMRG applies the same FULLOPEN check and version split, using
      // LayerCommand.LAYMRG.
      Commands.LAYMRG();
    }
    [LispFunctionAttribute("C:-LAYMRG", "-LAYMRG", "-LAYMRG")]
    public void DASHLAYMRG_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.LAYMRG();
    }

    /////////////////////______COPYTOLAYER-LISP_COMMANDS____///////////////////
    [LispFunctionAttribute("C:COPYTOLAYER", "COPYTOLAYER", "COPYTOLAYER")]
    public void COPYTOLAYER_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // Commands.COPYTOLAYER constructs CopyToLayerCmd(true) when the command version is 1 or less
      // and CopyToLayerCmd(false) otherwise.
      Commands.COPYTOLAYER();
    }
    [LispFunctionAttribute("C:-COPYTOLAYER", "-COPYTOLAYER", "-COPYTOLAYER")]
    public void DASHCOPYTOLAYER_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      Commands.COPYTOLAYER();
    }

    /////////////////////______CHSPACE-LISP_COMMANDS____//////////////////////
    [LispFunctionAttribute("C:CHSPACE", "CHSPACE", "CHSPACE")]
    public void CHSPACE_LISP(Autodesk.AutoCAD.DatabaseServices.ResultBuffer args)
    {
      // Commands.CHSPACE prints a message and returns without constructing ChSpaceCmd when
      // REFEDITNAME holds a non-blank string.
      Commands.CHSPACE();
    }
  }
}
