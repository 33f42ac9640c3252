using System;

namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     The settings of the Attach DWF, PDF File Dialog, contains Style bits and PathType.
  internal class UnderlayAttachDlgSettings
  {
    // Summary:
    //     The Dialog style.
    //
    // Members:
    //   None: All context used defaults.
    //
    //   ScaleCheck: Only the scale factor context shows on Dialog.
    //
    //   InsertCheck: Only the insert point context shows on Dialog.
    //
    //   RotatCheck: Only the rotation angle context shows on Dialog.
    //
    //   DisableFileCtrl: The file path edit box and "Browser" button are disable.
    //
    //   ScaleAndInsertCheck: Show the Scale and Insert context on Dialog.
    [Flags]
    public enum AttachDlgStyle
    {
      /// <summary>
      /// Bit flags; ScaleAndInsertCheck is ScaleCheck plus InsertCheck (1|2 = 3).
      /// </summary>
      None = 0x00000,
      ScaleCheck = 0x00001,
      InsertCheck = 0x00002,
      RotatCheck = 0x00004,
      DisableFileCtrl = 0x0008,
      ScaleAndInsertCheck = 0x00003
    }

    // Summary:
    //     The dialog style bits.
    private AttachDlgStyle m_DlgStyleFlag;

    // Summary:
    //     The index of the EcPathType(matches the resx file).
    private int m_pathTypeIndex;

    // Summary:
    //     Gets a value indicating whether the ScaleCheck style value is in the style bits.
    public bool ScaleCheck
    {
      get
      {
        return ((m_DlgStyleFlag & AttachDlgStyle.ScaleCheck) != 0);
      }
    }

    // Summary:
    //     Gets a value indicating whether the InsertCheck style value is in the style bits.
    public bool InsertionCheck
    {
      get
      {
        return ((m_DlgStyleFlag & AttachDlgStyle.InsertCheck) != 0);
      }
    }

    // Summary:
    //     Gets a value indicating whether the specified RotatCheck style value is in the style
    //     bits.
    public bool RotationCheck
    {
      get
      {
        return ((m_DlgStyleFlag & AttachDlgStyle.RotatCheck) != 0);
      }
    }

    // Summary:
    //     Gets a value indicating whether the DisableFileCtrl style value is  in the style bits.
    public bool DisableFileControls
    {
      get
      {
        return ((m_DlgStyleFlag & AttachDlgStyle.DisableFileCtrl) != 0);
      }
      set
      {
        if (value)
        {
          m_DlgStyleFlag |= AttachDlgStyle.DisableFileCtrl;
        }
        else
        {
          // Clears only the DisableFileCtrl bit and keeps the other style bits.
          m_DlgStyleFlag &= (~AttachDlgStyle.DisableFileCtrl);
        }
      }
    }

    // Summary:
    //     Gets the index of the EcPathType.
    public int PathTypeIndex
    {
      get
      {
        return m_pathTypeIndex;
      }
    }

    // Summary:
    //     Constructs a UnderlayAttachDlgSettings.
    //
    // Parameters:
    //   flag:
    //     The style bits of the dialog.
    //
    //   pathTypeIndex:
    //     The default EcPathType index of the dialog.
    public UnderlayAttachDlgSettings(AttachDlgStyle flag, int pathTypeIndex)
    {
      m_DlgStyleFlag = flag;
      m_pathTypeIndex = pathTypeIndex;
    }
  }
}
