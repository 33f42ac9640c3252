using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.Underlay
{
  // Summary:
  //     Jig for interactive underlay insertion point and scale.
  internal class UnderlayAttachJig : EntityJig
  {
    // Summary:
    //     Constructs a UnderlayAttachJig object.
    //
    // Parameters:
    //   underlay:
    //     The underlay reference to jig.
    //
    //   defaultScale:
    //     The default scale when use in creating MultUnderlayReference.
    //
    //   defaultRotation:
    //     The default rotation angle when use in creating MultUnderlayReference.
    //
    //   pageNumber:
    //     The page number to jig.
    public UnderlayAttachJig(UnderlayReference underlay, Scale3d defaultScale, double defaultRotation, int pageNumber)
      : base(underlay)
    {
      PageNumber = pageNumber;
      DefaultScale = defaultScale;
      DefaultRotation = defaultRotation;
      // Starts at the origin, unit scale and no rotation until the sampler supplies values.
      InsertionPoint = Point3d.Origin;
      RotationFactor = 0;
      ScaleFactor = new Scale3d(1.0);
    }

    // Summary:
    //     Gets or sets the insert point value.
    public Point3d InsertionPoint { get; set; }

    // Summary:
    //     Gets or sets the scale factor value.
    public Scale3d ScaleFactor { get; set; }

    // Summary:
    //     Gets or sets the Rotation factor value.
    public double RotationFactor { get; set;}

    // Summary:
    //     Gets or sets the default scale when in a Multiplce underlay attaching.
    public Scale3d DefaultScale { get; set; }

    // Summary:
    //     Gets or sets the default rotation when in a Multiplce underlay attaching.
    public double DefaultRotation { get; set; }

    // Summary:
    //     Gets or sets the converstion factor between mm and uints.
    public double UnitsConversionFactor { get; set; }

    // Summary:
    //     Gets or sets the TypePromptOptions of the underlay.
    public PromptTypeOptions PromptType { get; set; }

    // Summary:
    //     Gets or sets whether show the page number in prompt strings.
    public bool PageNumberEnable { get; set; }

    // Summary:
    //     Gets or sets the page number to attach.
    private int PageNumber { get; set; }

    // Summary:
    //     The jigging page string added to jig prompts.
    private string _pageString;

    // Summary:
    //     Gets ( ) the jigging page string added to jig prompts.
    private string PageString
    {
      get
      {
        if (PageNumberEnable)
        {
          // Formatted once; a later change of PageNumber would not show.
          if (_pageString == null)
          {
            _pageString = string.Format(LocalResources.GetString("IDS_PAGENUMBER"), PageNumber);
          }
          return _pageString;
        }
        // Null when disabled; concatenation treats it as empty so prompts lose only the page text.
        return null;
      }
    }

    // Summary:
    //     Prompt the user to set the units if it is not yet set in the drawing.
    private void PromptUnits()
    {
      Editor ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
      PromptKeywordOptions opt = new PromptKeywordOptions("\n" + LocalResources.GetString("IDS_UNITSPROMPT"),
              "MM Centimeter Meter Kilometer Inch Foot Yard MILe Unitless");
      Database db = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database;
      switch (db.Insunits)
      {
        case UnitsValue.Millimeters:
          opt.Keywords.Default = "MM";
          break;
        case UnitsValue.Centimeters:
          opt.Keywords.Default = "Centimeter";
          break;
        case UnitsValue.Meters:
          opt.Keywords.Default = "Meter";
          break;
        case UnitsValue.Kilometers:
          opt.Keywords.Default = "Kilometer";
          break;
        case UnitsValue.Inches:
          opt.Keywords.Default = "Inch";
          break;
        case UnitsValue.Feet:
          opt.Keywords.Default = "Foot";
          break;
        case UnitsValue.Yards:
          opt.Keywords.Default = "Yard";
          break;
        case UnitsValue.Miles:
          opt.Keywords.Default = "MILe";
          break;
        case UnitsValue.Undefined:
          opt.Keywords.Default = "Unitless";
          break;
        // Any drawing unit not listed defaults the prompt to Inch.
        default:
          opt.Keywords.Default = "Inch";
          break;
      }
      PromptResult res = ed.GetKeywords(opt);
      // A cancelled or empty reply leaves the drawing units unchanged.
      if (res.Status == PromptStatus.OK)
      {
        switch (res.StringResult)
        {
          case "MM":
            db.Insunits = UnitsValue.Millimeters;
            break;
          case "Centimeter":
            db.Insunits = UnitsValue.Centimeters;
            break;
          case "Meter":
            db.Insunits = UnitsValue.Meters;
            break;
          case "Kilometer":
            db.Insunits = UnitsValue.Kilometers;
            break;
          case "Inch":
            db.Insunits = UnitsValue.Inches;
            break;
          case "Foot":
            db.Insunits = UnitsValue.Feet;
            break;
          case "Yard":
            db.Insunits = UnitsValue.Yards;
            break;
          case "MILe":
            db.Insunits = UnitsValue.Miles;
            break;
          case "Unitless":
            db.Insunits = UnitsValue.Undefined;
            break;
        }
      }
    }

    // Summary:
    //     Called during the jig process.
    protected override bool Update()
    {
      // Returning false skips the redraw while the scale is zero or negative.
      if (ScaleFactor.X < 1e-10) return false;  // cannot be 0
      Vector3d normal = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Ucsxdir;
      Vector3d uvVector = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.Ucsydir;
      UnderlayReference underlay = (UnderlayReference)Entity;
      // The normal is the current UCS X axis crossed with its Y axis, so the underlay lies in the
      // UCS plane.
      underlay.Normal = normal.CrossProduct(uvVector);
      underlay.Rotation = RotationFactor;
      underlay.ScaleFactors = ScaleFactor;
      underlay.Position = InsertionPoint;

      return true;
    }

    // Summary:
    //     Called by AutoCAD during jig.
    protected override SamplerStatus Sampler(JigPrompts prompts)
    {
      switch (PromptType)
      {
        case PromptTypeOptions.InsertionPoint:
          JigPromptPointOptions ptopt = new JigPromptPointOptions("\n" + PageString + LocalResources.GetString("IDS_SPECIFYINSERTION"));
          // An empty reply ends the point prompt and keeps the last InsertionPoint.
          ptopt.UserInputControls |= (UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted | UserInputControls.AnyBlankTerminatesInput);
          PromptPointResult pr1 = prompts.AcquirePoint(ptopt);
          if (pr1.Status == PromptStatus.OK)  //InsertionPoint prompt
          {
            InsertionPoint = pr1.Value;
          }
          break;

        case PromptTypeOptions.ScaleFactor:
          // The UNITS keyword lets the user set the drawing units in the middle of the scale
          // prompt.
          JigPromptDistanceOptions prdopt = new JigPromptDistanceOptions("\n" + PageString + LocalResources.GetString("IDS_SPECIFYSCALE"), "UNITS");
          prdopt.Cursor = CursorType.RubberBand;
          prdopt.BasePoint = InsertionPoint;
          prdopt.UseBasePoint = true;
          prdopt.DefaultValue = DefaultScale.X;
          // Zero and negative scales are refused by the prompt, backing the check in Update.
          prdopt.UserInputControls |= (UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted | UserInputControls.NoZeroResponseAccepted | UserInputControls.NoNegativeResponseAccepted | UserInputControls.AnyBlankTerminatesInput);
          PromptDoubleResult prr2 = prompts.AcquireDistance(prdopt);
          if (prr2.Status == PromptStatus.OK)
          {
            ScaleFactor = new Scale3d(prr2.Value);
          }
          else if (prr2.Status == PromptStatus.None)
          {
            // An empty reply takes the default scale.
            ScaleFactor = DefaultScale;
          }
          else if (prr2.Status == PromptStatus.Keyword)
          {
            PromptUnits();
          }
          break;

        case PromptTypeOptions.RotationFactor:
          JigPromptAngleOptions prRotOpt = new JigPromptAngleOptions("\n" + PageString + LocalResources.GetString("IDS_SPECIFYROT"));
          prRotOpt.BasePoint = InsertionPoint;
          prRotOpt.Cursor = CursorType.RubberBand;
          prRotOpt.UseBasePoint = true;
          prRotOpt.DefaultValue = DefaultRotation;
          prRotOpt.UserInputControls |= (UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted);
          PromptDoubleResult res = prompts.AcquireAngle(prRotOpt);
          if (res.Status == PromptStatus.OK)
          {
            RotationFactor = res.Value;
          }
          else if (res.Status == PromptStatus.None)
          {
            // An empty reply takes the default rotation.
            RotationFactor = DefaultRotation;
          }
          break;
      }
      // Always OK, so the jig redraws even when the input did not change.
      return SamplerStatus.OK;
    }
  }
}
