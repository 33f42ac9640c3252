/*
 * Draws and samples a clip boundary during an editor drag, keeping points in the underlay's own 2D
 * coordinate system. ClipJigState drives both the prompt Sampler issues and what WorldDraw shows.
 * Sampler switches state when a keyword is entered, and the caller switches it after each drag to
 * advance the boundary. Every sampled 3D point is projected onto the reference plane, mapped back
 * through the inverse reference transform and clamped to the underlay extents, while drawing maps
 * stored points forward through the same transform. Points are appended only by the caller through
 * AddPoint; the jig itself removes them only on UNDO.
 */
namespace Autodesk.AutoCAD.Underlay
{
  /// <summary>
  /// FirstPoint offers the mode keywords; Rectangle and Rectangle2nd collect two opposite corners;
  /// Polygon collects points until closed; Sampler asks for nothing in Polyline and Invert, which
  /// the caller handles; Done ends the caller's loop.
  /// </summary>
  enum ClipJigState
  {
    FirstPoint,
    Rectangle,
    Rectangle2nd,
    Polygon,
    Polyline,
    Invert,
    Done
  }

  class ClipJig : Autodesk.AutoCAD.EditorInput.DrawJig
  {
    /// <summary>
    /// Read and written by both Sampler and the caller through PromptState; starts as FirstPoint,
    /// the enum's default value.
    /// </summary>
    private ClipJigState m_state;
    private Autodesk.AutoCAD.Geometry.Plane m_plane;
    /// <summary>
    /// Corners of the underlay extents in underlay coordinates, used by GetPoint for clamping.
    /// </summary>
    private Autodesk.AutoCAD.Geometry.Point2d m_LL, m_LR, m_UR, m_UL;
    /// <summary>
    /// Maps underlay coordinates to world for drawing; m_invXform maps sampled world points back.
    /// </summary>
    private Autodesk.AutoCAD.Geometry.Matrix3d m_xform;
    private Autodesk.AutoCAD.Geometry.Matrix3d m_invXform;
    
    /// <summary>
    /// Committed boundary points in underlay coordinates, in the order they were added.
    /// </summary>
    private System.Collections.ArrayList m_points=new System.Collections.ArrayList();
    /// <summary>
    /// Current clamped cursor point in underlay coordinates; drawn as the rubber-band end and read
    /// by the caller as the point just picked.
    /// </summary>
    Autodesk.AutoCAD.Geometry.Point2d m_curPoint = new Autodesk.AutoCAD.Geometry.Point2d(0.0, 0.0);

    public ClipJig (Autodesk.AutoCAD.Geometry.Plane plane, 
                    Autodesk.AutoCAD.Geometry.Matrix3d xform, 
                    Autodesk.AutoCAD.Geometry.Point2d lowerLeftCorner, 
                    Autodesk.AutoCAD.Geometry.Point2d upperRightCorner)
    {
      m_plane = plane;
      m_xform = xform;
      // Computed once here because every sampled point needs the inverse.
      m_invXform = xform.Inverse();
      m_LL = lowerLeftCorner;
      m_UR = upperRightCorner;
      // For example LL (0,0) and UR (10,5) give UL (0,5) and LR (10,0).
      m_UL = new Autodesk.AutoCAD.Geometry.Point2d(m_LL.X, m_UR.Y);
      m_LR = new Autodesk.AutoCAD.Geometry.Point2d(m_UR.X, m_LL.Y);
    }

    private Autodesk.AutoCAD.Geometry.Point2d Get2dPoint(Autodesk.AutoCAD.Geometry.Point3d pt)
    {
      // The point is first brought onto the reference plane along its normal; after the inverse
      // transform only X and Y are kept.
      pt = pt.OrthoProject(m_plane).TransformBy(m_invXform);
      return new Autodesk.AutoCAD.Geometry.Point2d(pt.X, pt.Y);
    }

    public void AddPoint(Autodesk.AutoCAD.Geometry.Point2d pt)
    {
      m_points.Add (pt);
    }

    public Autodesk.AutoCAD.Geometry.Point2d LastPoint
    {
      get
      {
        return m_curPoint;
      }
      set
      {
        m_curPoint = value;
      }
    }

    public ClipJigState PromptState
    {
      get
      {
        return m_state;
      }
      set
      {
        m_state = value;
      }
    }

    /// <summary>
    /// Builds a new array copy on every read, so changing the returned array does not alter the
    /// stored points.
    /// </summary>
    public Autodesk.AutoCAD.Geometry.Point2d[] Points
    {
      get
      {
        Autodesk.AutoCAD.Geometry.Point2d[] pnts = new Autodesk.AutoCAD.Geometry.Point2d[m_points.Count];
        m_points.CopyTo(pnts, 0);
        return pnts;
      }
    }

    /// <summary>
    /// Converts a sampled world point to underlay coordinates and keeps it inside the extents, so
    /// the boundary never leaves the underlay. A point inside or on an edge is returned as is; one
    /// beyond both an X and a Y limit snaps to that corner, e.g. with extents (0,0)-(10,5), (-2,7)
    /// gives UL (0,5).
    /// </summary>
    private Autodesk.AutoCAD.Geometry.Point2d GetPoint(Autodesk.AutoCAD.Geometry.Point3d Pt3d)
    {
      // convert to 2d point
      Autodesk.AutoCAD.Geometry.Point2d pt = Get2dPoint(Pt3d);
      // if inside the margin
      if (pt.X >= m_LL.X && pt.X <= m_UR.X && pt.Y >= m_LL.Y && pt.Y <= m_UR.Y)
        return pt;
      // outside, if outside along X direction, use corner
      if (pt.Y >= m_UL.Y && pt.X <= m_UL.X)
        return m_UL;
      if (pt.Y >= m_UR.Y && pt.X >= m_UR.X)
        return m_UR;
      if (pt.Y <= m_LL.Y && pt.X <= m_LL.X)
        return m_LL;
      if (pt.Y <= m_LR.Y && pt.X >= m_LR.X)
        return m_LR;
      // if along X direction outside, y direction normal, move the pt the inside
      if (pt.X <= m_LL.X) return new Autodesk.AutoCAD.Geometry.Point2d(m_LL.X, pt.Y);
      // Points left here are past exactly one limit, and only that coordinate is moved onto the
      // edge, e.g. (12,3) becomes (10,3).
      if (pt.Y >= m_UR.Y) return new Autodesk.AutoCAD.Geometry.Point2d(pt.X, m_UR.Y);
      if (pt.X >= m_UR.X) return new Autodesk.AutoCAD.Geometry.Point2d(m_UR.X, pt.Y);
      if (pt.Y <= m_LL.Y) return new Autodesk.AutoCAD.Geometry.Point2d(pt.X, m_LL.Y);
      // Reached only when none of the comparisons above holds.
      return Autodesk.AutoCAD.Geometry.Point2d.Origin;
    }

    // here we draw the clip boundary graphically
    override protected bool WorldDraw (Autodesk.AutoCAD.GraphicsInterface.WorldDraw draw)
    {
      switch (m_state)
      {
        case ClipJigState.Polygon:
          // Polygon preview: the placed points, then the cursor, then back to the first point once
          // two points exist, e.g. A, B and cursor C draw A-B-C-A; with one point it is a line
          // from A to the cursor.
          if (Points.Length>0)
          {
            Autodesk.AutoCAD.Geometry.Point3dCollection pnts=new Autodesk.AutoCAD.Geometry.Point3dCollection ();
            foreach (Autodesk.AutoCAD.Geometry.Point2d pt in Points)
              pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (pt.X, pt.Y, 0.0).TransformBy(m_xform));
            pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (LastPoint.X, LastPoint.Y, 0.0).TransformBy(m_xform));
            if (Points.Length >= 2)
              pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (Points[0].X, Points[0].Y, 0.0).TransformBy(m_xform));
            draw.Geometry.Polyline(pnts, m_plane.Normal, System.IntPtr.Zero);
          }
        break;
        case ClipJigState.Rectangle2nd:
          // Rectangle preview built from the stored corner and the cursor, e.g. (1,1) and (4,3)
          // give (1,1), (4,1), (4,3), (1,3).
          if (m_points.Count==1)
          {
            Autodesk.AutoCAD.Geometry.Point3dCollection pnts = new Autodesk.AutoCAD.Geometry.Point3dCollection();
            Autodesk.AutoCAD.Geometry.Point2d pt1=(Autodesk.AutoCAD.Geometry.Point2d)m_points[0];
            Autodesk.AutoCAD.Geometry.Point2d pt2=LastPoint;
            pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (pt1.X, pt1.Y, 0.0).TransformBy(m_xform));
            pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (pt2.X, pt1.Y, 0.0).TransformBy(m_xform));
            pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (pt2.X, pt2.Y, 0.0).TransformBy(m_xform));
            pnts.Add (new Autodesk.AutoCAD.Geometry.Point3d (pt1.X, pt2.Y, 0.0).TransformBy(m_xform));
            draw.Geometry.Polygon(pnts);
          }
        break;
      }
      // Returning true means no per-viewport drawing is requested.
      return (true);
    }

    // the sampler to get the point from user
    override protected Autodesk.AutoCAD.EditorInput.SamplerStatus Sampler(Autodesk.AutoCAD.EditorInput.JigPrompts prompts)
    {
      Autodesk.AutoCAD.EditorInput.JigPromptPointOptions opts;
      Autodesk.AutoCAD.EditorInput.PromptPointResult res=null;
      // Stays NoChange unless a new point is sampled, so keyword results and repeated positions do
      // not trigger a redraw.
      Autodesk.AutoCAD.EditorInput.SamplerStatus ss=Autodesk.AutoCAD.EditorInput.SamplerStatus.NoChange;

      switch (m_state)
      {
        case ClipJigState.FirstPoint:
          opts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONORRECTANGLE"),
                                                                        "SELECTPLINE POLYGONAL RECTANGULAR INVERT");
          opts.Keywords.Default = "RECTANGULAR";
          // Enter is accepted so the prompt can end without a point; Keyword and None results go
          // through the switch below and only change state, while a picked point keeps FirstPoint,
          // which the caller reads as the first rectangle corner.
          opts.UserInputControls |= Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                                    Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput;
          res = prompts.AcquirePoint(opts);
          if ((res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword) ||
              (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.None))
          {
            switch (res.StringResult)
            {
              case "POLYGONAL":
                this.PromptState = ClipJigState.Polygon;
                break;
              case "SELECTPLINE":
                this.PromptState = ClipJigState.Polyline;
                break;
              case "INVERT":
                this.PromptState = ClipJigState.Invert;
                break;
              case "RECTANGULAR":
                this.PromptState = ClipJigState.Rectangle;
                break;
            }
          }
        break;
        case ClipJigState.Polygon:
          // The first polygon point is only stored as LastPoint here; the caller appends it after
          // the drag returns.
          if (m_points.Count == 0)
          {
            opts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONFIRSTPROMPT"));
            opts.UserInputControls |= Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput;
            res = prompts.AcquirePoint(opts);
            if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
              this.LastPoint = GetPoint (res.Value);
          }             
          else if (m_points.Count < 3)
          {
            // With one or two points, UNDO removes the last one and Enter is refused with a
            // message, so a polygon cannot end before it has three points.
            opts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONNEXTPROMPT"), "UNDO");
            opts.UserInputControls |= Autodesk.AutoCAD.EditorInput.UserInputControls.GovernedByOrthoMode |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput;
            res = prompts.AcquirePoint(opts);
            if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
            {
              switch (res.StringResult)
              {
                case "UNDO":
                  m_points.RemoveAt(m_points.Count - 1);
                break;
              }
            }
            else if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.None)
            {
              Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n" + LocalResources.GetString("ERR_CLIP_NONE"));
            }
          }
          else
          {
            // From three points on, CLOSE or Enter finishes the polygon by setting Done; UNDO
            // still removes the last point.
            opts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_POLYGONLASTPROMPT"),
                                 "CLOSE UNDO");
            opts.UserInputControls |= Autodesk.AutoCAD.EditorInput.UserInputControls.GovernedByOrthoMode |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput;
            res = prompts.AcquirePoint(opts);
            if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.Keyword)
            {
              switch (res.StringResult)
              {
                case "UNDO":
                  m_points.RemoveAt(m_points.Count - 1);
                  break;
                case "CLOSE":
                  this.PromptState = ClipJigState.Done;
                  break;
              }
            }
            else if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.None)
            {
              this.PromptState = ClipJigState.Done;
            }
          }
        break;
        case ClipJigState.Rectangle:
          // Asks for the first corner only while none is stored; the caller adds it and moves to
          // Rectangle2nd.
          if (m_points.Count==0)
          {
            opts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_RECTANGLEFIRSTPROMPT"));
            opts.UserInputControls |= Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput;
            res = prompts.AcquirePoint(opts);
          }
        break;
        case ClipJigState.Rectangle2nd:
          // Second corner; WorldDraw previews the rectangle from the stored corner and LastPoint
          // while this prompt is active.
          if (m_points.Count == 1)
          {
            opts = new Autodesk.AutoCAD.EditorInput.JigPromptPointOptions("\n" + LocalResources.GetString("IDS_CLIP_RECTANGLE2NDPROMPT"));
            opts.UserInputControls |= Autodesk.AutoCAD.EditorInput.UserInputControls.NullResponseAccepted |
                                      Autodesk.AutoCAD.EditorInput.UserInputControls.AnyBlankTerminatesInput;
            res = prompts.AcquirePoint(opts);
          }
        break;
        // No input is sampled in these states; the caller acts on them after the drag returns.
        case ClipJigState.Polyline:
          break;
        case ClipJigState.Invert:
          break;
      }
      // test to see if it's a new point
      if (res.Status == Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
      {
        Autodesk.AutoCAD.Geometry.Point2d pt = GetPoint(res.Value);
        // Only a point that differs from the last one reports OK, so the drag redraws only when
        // the clamped position actually moves.
        if (this.LastPoint != pt)
        {
          LastPoint = pt;
          ss = Autodesk.AutoCAD.EditorInput.SamplerStatus.OK;
        }
        else
        {
          ss = Autodesk.AutoCAD.EditorInput.SamplerStatus.NoChange;
        }
      }
      return ss;
    }
  }
}
