namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     What the attach jig asks for on its next drag.
  internal enum PromptTypeOptions
  {
    InsertionPoint,
    ScaleFactor,
    RotationFactor
  }
}
