/*
 * Runs an interactive clip edit on one underlay reference inside a single transaction. Execute
 * opens the reference for write, highlights it and shows a keyword prompt whose answer turns
 * clipping on or off, deletes the boundary, or builds a new one. Building a new boundary first
 * clears clipping so the whole underlay shows. It then loops on ClipJig drags, reading the jig's
 * PromptState after each drag to add points, switch modes, toggle inversion or take the boundary
 * from a picked polyline. The reference and editor are kept in fields so every helper works on the
 * object Execute opened.
 */
namespace Autodesk.AutoCAD.Underlay
{
  using Autodesk.AutoCAD.ApplicationServices.Core;
  using Autodesk.AutoCAD.DatabaseServices;
  using Autodesk.AutoCAD.EditorInput;
  using Autodesk.AutoCAD.Geometry;
  using Autodesk.AutoCAD.Runtime;

  class ClipCmd
  {
    /// <summary>
    /// Set by Execute and used by every helper; only valid while Execute's transaction is open.
    /// </summary>
    private UnderlayReference m_Ref;
    /// <summary>
    /// Captured when the command object is constructed, so all prompts go to the document that was
    /// active at that moment.
    /// </summary>
    private Editor m_ed = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor;
    private string m_underlayExtension;

  public ClipCmd() { }

  public void Execute(ObjectId id, string underlayExtension)
  {
    m_underlayExtension= underlayExtension;
    // The transaction is committed in the finally block whatever happens, so property changes made
    // before an exception are kept.
    using (Transaction t=Application.DocumentManager.MdiActiveDocument.TransactionManager.StartTransaction())
    {
      try
      {
        m_Ref = (UnderlayReference) t.GetObject(id, OpenMode.ForWrite, false);
        if (m_Ref != null)
        {
          m_Ref.Highlight();
          // The reference stays highlighted during all prompting; the finally removes the
          // highlight even when a prompt throws.
          try
          {
            ShowMainPrompt();
          }
          finally
          {
            m_Ref.Unhighlight();
          }
        }
      }
      catch (Autodesk.AutoCAD.Runtime.Exception e)
      {
        // An empty selection ends quietly; any other AutoCAD runtime exception is also caught here
        // and ends the command without a message.
        if (e.ErrorStatus == ErrorStatus.EmptySelection)
          return;
      }
      finally 
      {
        t.Commit();
      }
    }
  }

  private void ShowMainPrompt()
  {
    // here we offer options: [ON | OFF | delete | new boundary]  m_ref.IsClipped
    //     then we call the functions for further operation.
    PromptKeywordOptions promptKeywordOptions=
      new PromptKeywordOptions("\n" + string.Format(LocalResources.GetString("IDS_CLIP_MAINPROMPT"), m_underlayExtension),
                               "ON OFF DELETE NEW");
    promptKeywordOptions.Keywords.Default = "NEW";
    PromptResult promptResult = m_ed.GetKeywords(promptKeywordOptions);
    // Only an OK answer acts; a cancel leaves the reference unchanged.
    if (promptResult.Status == PromptStatus.OK)
    {
      switch (promptResult.StringResult)
      {
        case "ON":
          SetClipBoundary(true);
          break;
        case "OFF":
          SetClipBoundary(false);
          break;
        case "DELETE":
          DeleteBoundary();
          break;
        case "NEW":
          CreateNewBoundary();
          break;
      }
    }
  }

  private void DeleteBoundary()
  {
    // Clearing the boundary and switching clipping off together leaves no clip state behind.
    m_Ref.SetClipBoundary(null);
    m_Ref.IsClipped = false;
  }

  private void SetClipBoundary(bool bBoundaryOn)
  {
    // Only turns display of the existing boundary on or off; the boundary points stay as they are.
    m_Ref.IsClipped = bBoundaryOn;
  }

  private bool QueryDeleteOldBoundary()
  {
    PromptKeywordOptions promptKeywordOptions =
      new PromptKeywordOptions("\n" + LocalResources.GetString("IDS_CLIP_DELETEOLDBOUNDARY"), "YES NO");
    promptKeywordOptions.Keywords.Default = "YES";
    PromptResult promptResult = m_ed.GetKeywords(promptKeywordOptions);
    if (promptResult.Status == PromptStatus.OK)
    {
      switch (promptResult.StringResult)
      {
        case "YES": return true;
        case "NO": return false;
      }
    }
    // A cancel or any other non-OK answer counts as NO, so the old boundary is kept.
    return false;
  }

  private void CreateNewBoundary ()
  {
    // An empty boundary array means there is nothing to replace, so the question is only asked
    // when a boundary already exists.
    if (m_Ref.GetClipBoundary().Length > 0 && !QueryDeleteOldBoundary())
      return;

    // keep old settings
    bool bOldClipped = m_Ref.IsClipped;
    bool bOldInvert = m_Ref.IsClipInverted;
    // for the underlay's boundary setting
    m_Ref.IsClipped = false;
    m_Ref.IsClipInverted = false;
    // do not clip, show the whole
    m_Ref.DowngradeOpen();
    m_Ref.Draw();
    m_Ref.UpgradeOpen();

    // get underlay definition object
    UnderlayDefinition pUdlDef        = (UnderlayDefinition) m_Ref.Database.TransactionManager.TopTransaction.GetObject(m_Ref.DefinitionId, OpenMode.ForRead);
    // Without a loaded definition there are no extents to clamp points to, so the command stops
    // here with clipping and inversion left off.
    if (pUdlDef == null || !pUdlDef.Loaded)
      return;

    // get the underlay's valid extent in its own coordinates
    Extents2d extent    = pUdlDef.UnderlayItem.Extents;

    // the drawend jig to generate the clip boundary
    Plane clipPlane = new Plane(m_Ref.Position, m_Ref.Normal);
    // The jig works in the underlay's own 2D coordinates: picked points are projected onto the
    // reference plane, mapped back through the inverse of the reference transform and clamped to
    // extent.
    ClipJig clipJig = new ClipJig(clipPlane, m_Ref.Transform, extent.MinPoint, extent.MaxPoint);
    clipJig.PromptState = ClipJigState.FirstPoint;
    DispModeMessage();
    PromptResult pr = null;
    do
    {
        // Each Drag returns after one point or keyword; the jig's Sampler may already have changed
        // PromptState, and the branches below act on that state.
        pr = m_ed.Drag(clipJig);
      if (pr.Status == PromptStatus.Cancel || pr.Status == PromptStatus.Error)
        break;
      else if (clipJig.PromptState == ClipJigState.FirstPoint)
      {
        // A point picked at the first prompt starts a rectangle directly, with that point as the
        // first corner.
        clipJig.PromptState = ClipJigState.Rectangle2nd;
        clipJig.AddPoint(clipJig.LastPoint);
      }
      else if (clipJig.PromptState == ClipJigState.Rectangle2nd)
      {
        // first point is recorded, should add it to jig
        clipJig.AddPoint(clipJig.LastPoint);
        // jig is done now
        clipJig.PromptState = ClipJigState.Done;
      }
      else if (clipJig.PromptState == ClipJigState.Polyline)
      {
        // selecting a polyline in modelspace
        ObjectId plineId = SelectPolyline();
        // Retries until a polyline is accepted or selection is given up with a null id; a rejected
        // shape prints a message and asks again.
        while (plineId != ObjectId.Null)
        {
          try
          {
            m_Ref.GenerateClipBoundaryFromPline(plineId);
          }
          catch (Autodesk.AutoCAD.Runtime.Exception e)
          {
            if (e.ErrorStatus == ErrorStatus.InvalidInput)
              m_ed.WriteMessage("\n" + LocalResources.GetString("ERR_SELFINTERSECTING") + "\n");
            else if (e.ErrorStatus == ErrorStatus.InvalidExtents)
              m_ed.WriteMessage("\n" + LocalResources.GetString("ERR_INVALIDCLIPBOUNDARY") + "\n");

            // prompt for the polyline selection again
            plineId = SelectPolyline();
            continue;
          }
          break;
        }

        // jig is done now
        clipJig.PromptState = ClipJigState.Done;
      }
      else if (clipJig.PromptState == ClipJigState.Invert)
      {
        // toggle the invert mode
        m_Ref.IsClipInverted = !m_Ref.IsClipInverted;
        // jig returns to the first prompt
        clipJig.PromptState = ClipJigState.FirstPoint;
        // messages
        DispModeMessage();
      }
      else if (pr.Status != PromptStatus.Keyword &&
               pr.Status != PromptStatus.None &&
               clipJig.PromptState != ClipJigState.Done)
      {
        // all later points, including the last one should be added here,
        // for the first point is added just here between function calls.
        clipJig.AddPoint(clipJig.LastPoint);

        // Rectangle mode adds its first corner here and then asks for the second; polygon points
        // are also added here one per drag, while Keyword and None results (UNDO, CLOSE, Enter)
        // add nothing.
        if (clipJig.PromptState == ClipJigState.Rectangle)
          clipJig.PromptState = ClipJigState.Rectangle2nd;
      }
    } while (clipJig.PromptState != ClipJigState.Done);

    // A cancel or an error restores the old settings.
    if (pr.Status == PromptStatus.Cancel || pr.Status == PromptStatus.Error)
    {
      // function canceled, restore old settings
      m_Ref.IsClipped = bOldClipped;
      // Clipping and inversion go back to the values saved before the jig started.
      m_Ref.IsClipInverted = bOldInvert;
    }
    else
    {
      // clip it
      if (!m_Ref.IsClipped)
      {
        // Points are passed in underlay coordinates; a rejected boundary leaves clipping off and
        // prints a message.
        try
        {
          m_Ref.SetClipBoundary(clipJig.Points);
          m_Ref.IsClipped = true;
        }
        catch (Autodesk.AutoCAD.Runtime.Exception)
        {
          m_ed.WriteMessage("\n" + LocalResources.GetString("ERR_INVALIDCLIPBOUNDARY"));
        }
      }
    }
  }

  private void DispModeMessage()
  {
    // The message follows the current inversion flag and is printed again after each INVERT
    // toggle.
    if (m_Ref.IsClipInverted)
      m_ed.WriteMessage(LocalResources.GetString("IDS_CLIP_INSIDEMODE") + "\n");
    else
      m_ed.WriteMessage(LocalResources.GetString("IDS_CLIP_OUTSIDEMODE") + "\n");

    m_ed.WriteMessage(LocalResources.GetString("IDS_CLIP_BOUNDARYOPTIONS") + "\n");
  }

  private ObjectId SelectPolyline()
  {
    string promptString = LocalResources.GetString("IDS_CLIP_SELECTPOLY");
    PromptEntityOptions promptEntityOptions = new PromptEntityOptions(promptString);
    PromptEntityResult promptEntityResult;

    while (true)
    {
      promptEntityResult = m_ed.GetEntity(promptEntityOptions);
      if (promptEntityResult.Status == PromptStatus.OK)
      {
        RXClass rxClass = promptEntityResult.ObjectId.ObjectClass;

        // Classes are compared exactly, so only these two polyline classes are accepted; any other
        // entity prints a message and the prompt repeats, while a cancel or other non-OK status
        // returns ObjectId.Null.
        if (rxClass == RXObject.GetClass(typeof(Polyline)) ||
            rxClass == RXObject.GetClass(typeof(Polyline2d)))
        {
          return promptEntityResult.ObjectId;
        }
        else
        {
          m_ed.WriteMessage("\n" + LocalResources.GetString("IDS_CLIP_NOT_POLYLINE") + "\n");
        }
      }
      else
        return ObjectId.Null;
    }
  }

  }
}
