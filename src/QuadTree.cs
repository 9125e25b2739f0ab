/*
 * Indexes wall segments by area. Each node is a square that keeps only the segments touching it.
 * It splits into four half-size children while it holds more than 10 segments and its edge is over
 * 8, so segment lists live only in leaves. A segment crossing several squares is stored in each of
 * them. CheckSegment and GetNearestSegment skip whole squares by their bounds and recurse into
 * children, keeping the best result across them, and Draw outlines the leaf squares.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace Explosive
{
  /// <summary>
  /// Represents a quad-tree instance. Useful for storing Segments in a Map3D.
  /// </summary>
  ///
  /// NOTE: the centre is the centre of the rectangle forming the recursively subdivided quad
  /// NOTE: the edge is the FULL EDGE LENGTH
  internal class QuadTree
  {
    private const float MaxSegmentsPerQuad = 10.0f;
    private const float MinQuadSize = 8.0f;
    
    private QuadTree[] children; // only if not a leaf
    
    private Vector2 centre;
    private float edge;
    
    private List<Segment> segments; // only if leaf
    
    // Corners, clockwise order, assuming X to the right, Y up.
    private Vector2 A, B, C, D;
    
    /// <summary>
    /// parentSegs is filtered by this square, so the tree is built top-down from the full segment
    /// list; 50 segments on an edge of 64 can split down to 32, 16 and 8, and a square with edge 8
    /// never splits.
    /// </summary>
    public QuadTree(List<Segment> parentSegs, Vector2 centre, float edge)
    {
      this.edge = edge;
      this.centre = centre;
      
      // The points
      float hedge = edge * 0.5f;
      A = centre + new Vector2(-hedge, hedge);
      B = centre + new Vector2(hedge, hedge);
      C = centre + new Vector2(hedge, -hedge);
      D = centre + new Vector2(-hedge, -hedge);
      
      // Calculate the segments this quad handles
      List<Segment> segs = new List<Segment>();
      foreach (Segment s in parentSegs)
      {
        if (SegmentInQuad(s.a, s.b))
        {
          segs.Add(s);
        }
      }
      
      // See if we should split up or not
      if (segs.Count > MaxSegmentsPerQuad && edge > MinQuadSize)
      {
        // Split!!!
        
        children = new QuadTree[4];
        
        // Child centres sit a quarter edge off this centre, so edge 16 at the origin gives
        // children at (-4, 4), (4, 4), (4, -4) and (-4, -4) with edge 8, ordered like corners A,
        // B, C, D.
        float e = edge / 4; // (both halves edge/2, divided by 2)
        
        children[0] = new QuadTree(segs, centre + new Vector2(-e, e), hedge);
        children[1] = new QuadTree(segs, centre + new Vector2(e, e), hedge);
        children[2] = new QuadTree(segs, centre + new Vector2(e, -e), hedge);
        children[3] = new QuadTree(segs, centre + new Vector2(-e, -e), hedge);
      }
      else
      {
        // Don't split!
        this.segments = segs;
      }
    }
    
    public void Draw(Map3D map)
    {
      if (children == null) // We're a leaf, draw our square!
      {
        map.DrawLine(A, B, Color.Yellow);
        map.DrawLine(B, C, Color.Yellow);
        map.DrawLine(C, D, Color.Yellow);
        map.DrawLine(D, A, Color.Yellow);
      }
      else // Tell children to draw
      {
        foreach (QuadTree child in children)
        {
          child.Draw(map);
        }
      }
    }

    private bool PointInQuad(Vector2 p)
    {
      // Inclusive bounds taken from the top-left corner A and the bottom-right corner C.
      return (p.X >= A.X && p.X <= C.X && p.Y <= A.Y && p.Y >= C.Y);
    }
    
    private bool SegmentInQuad(Vector2 sa, Vector2 sb)
    {
      // Quick reject when both endpoints lie beyond the same side.
      if ((sa.X < A.X && sb.X < A.X) ||
        (sa.X > C.X && sb.X > C.X) ||
        (sa.Y > A.Y && sb.Y > A.Y) ||
        (sa.Y < C.Y && sb.Y < C.Y))
        return false;
      
      if (PointInQuad(sa) || PointInQuad(sb))
        return true;
      
      // A segment with both ends outside can still pass through, and then it must cross one of the
      // four edges.
      if (Utils.SegmentsIntersect(sa, sb, A, B) ||
        Utils.SegmentsIntersect(sa, sb, B, C) ||
        Utils.SegmentsIntersect(sa, sb, C, D) ||
        Utils.SegmentsIntersect(sa, sb, D, A))
        return true;
      
      return false;
    }

    /// <summary>
    /// Finds the hit nearest to start by squared distance; point and normal are written only on a
    /// hit and keep the caller's values on a miss. A segment stored in neighbouring leaves does no
    /// harm, as only the nearest hit is kept.
    /// </summary>
    public bool CheckSegment(Vector2 start, Vector2 end,
      ref Vector2 point, ref Vector2 normal)
    {
      if (SegmentInQuad(start, end) == false)
        return false;
      
      Vector2 v;
      float d;
      bool hit;
      
      if (children == null)
      {
        v = Vector2.Zero;
        d = float.MaxValue;
        hit = false;
        
        foreach (Segment s in segments)
        {
          if (Utils.SegmentsIntersect(start, end, s.a, s.b, ref v))
          {
            float dist = Vector2.DistanceSquared(start, v);
            if (dist < d)
            {
              hit = true;
              point = v;
              normal = s.n;
              d = dist;
            }
          }
        }
        
        return hit;
      }
      else
      {
        Vector2 point1;
        Vector2 normal1;
        
        float dist;
        bool hit2;
        
        point1 = Vector2.Zero;
        normal1 = Vector2.Zero;
        
        dist = float.MaxValue;
        hit2 = false;
        
        // Children share point1 and normal1, and each hit is compared with the best so far before
        // it is copied out.
        foreach (QuadTree qt in children)
        {
          if (qt.CheckSegment(start, end, ref point1, ref normal1))
          {
            float dist2 = Vector2.DistanceSquared(start, point1);
            if (dist2 < dist)
            {
              hit2 = true;
              point = point1;
              normal = normal1;
              dist = dist2;
            }
          }
        }
        
        return hit2;
      }
    }

    /// <summary>
    /// Returns the segment closest to pos if one lies strictly within maxDist, else null. Squares
    /// whose bounds, grown by maxDist, miss pos are skipped without touching dist.
    /// </summary>
    public Segment GetNearestSegment(Vector2 pos, float maxDist,
      ref Vector2 pointOnSeg, ref float dist)
    {
      if (pos.X < A.X - maxDist ||
        pos.X > C.X + maxDist ||
        pos.Y > A.Y + maxDist ||
        pos.Y < C.Y - maxDist)
        return null;
      
      // A searched leaf sets dist to maxDist first, so a null result from it leaves dist at
      // maxDist.
      dist = maxDist;
      Vector2 pointOnSeg1 = Vector2.Zero;
      Segment seg = null;
      
      if (children == null)
      {
        foreach (Segment s in segments)
        {
          float distN = Utils.DistancePointSegment(pos, s, ref pointOnSeg1);
          if (distN < dist)
          {
            pointOnSeg = pointOnSeg1;
            dist = distN;
            seg = s;
          }
        }
      }
      else
      {
        float distNew = float.MaxValue;
        
        // Each child starts again from maxDist, so the comparison with dist keeps the best result
        // across children.
        foreach (QuadTree qt in children)
        {
          Segment segNew = qt.GetNearestSegment(pos, maxDist, ref pointOnSeg1, ref distNew);
          if (distNew < dist)
          {
            pointOnSeg = pointOnSeg1;
            dist = distNew;
            seg = segNew;
          }
        }
      }
      
      return seg;
    }
  }
}
