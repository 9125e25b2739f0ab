/*
 * Helpers used across the game: random numbers from one static generator that can be reseeded,
 * number formatting, vector and angle helpers, a Catmull-Rom spline, 2D segment intersection and
 * point-to-segment distance. QuadTree builds its segment queries on SegmentsIntersect and
 * DistancePointSegment.
 */
using System;
using Microsoft.Xna.Framework;

namespace Explosive
{
  public static class Utils
  {
    /// <summary>
    /// Seeded from the clock; every FRnd and Rnd call draws from this instance.
    /// </summary>
    private static Random _rnd = new Random((int)DateTime.Now.Ticks);
    
    /// <summary>
    /// Reseeds from the clock and returns the seed; passing it to SetSeed replays the same
    /// sequence.
    /// </summary>
    public static int NewSeed()
    {
      int seed = (int)DateTime.Now.Ticks;
      _rnd = new Random(seed);
      return seed;
    }
    
    public static void SetSeed(int seed)
    {
      _rnd = new Random(seed);
    }
    
    /// <summary>
    /// Uniform between x minus x times pct and x plus x times pct, so x = 2 pi with pct 0.5 gives
    /// pi to 3 pi; a negative x swaps the bounds but gives the same range.
    /// </summary>
    public static float GetRndVariant(float x, float pct)
    {
      return x + FRnd(-x * pct, x * pct);
    }
    
    /// <summary>
    /// Returns a float between 0.0 and 1.0
    /// </summary>
    public static float FRnd()
    {
      return (float)_rnd.NextDouble();
    }
    
    /// <summary>
    /// Returns a float between 0.0 and max
    /// </summary>
    public static float FRnd(float max)
    {
      return (float)(_rnd.NextDouble() * max);
    }
    
    /// <summary>
    /// Returns a float between min and max
    /// </summary>
    public static float FRnd(float min, float max)
    {
      // As with the other FRnd overloads, max itself is never returned, since NextDouble stays
      // below 1.
      return min + (float)(_rnd.NextDouble() * (max - min));
    }
    
    /// <summary>
    /// Returns an integer that is between 0 and max
    /// </summary>
    public static int Rnd(int max)
    {
      // Next excludes max, so this gives 0 to max - 1; the two-argument form below includes min
      // and likewise excludes max.
      return _rnd.Next(max);
    }

    /// <summary>
    /// Returns an integer that is between min and max
    /// </summary>
    public static int Rnd(int min, int max)
    {
      return _rnd.Next(min, max);
    }
    
    /// <summary>
    /// Takes a number (such as 50000) and returns it as a string (such as "50,000")
    /// Precondition: n > 0
    /// </summary>
    public static string FormatNumberString(int n)
    {
      // Groups digits from the right: for 1234567, i goes from 7 to 4 to 1, building ,567 then
      // ,234,567 then 1,234,567.
      string ns = n.ToString();
      string r = "";
      int i = ns.Length;
      
      while (i > 3)
      {
        r = "," + ns.Substring(i-3, 3) + r;
        i -= 3;
      }
      
      r = ns.Substring(0, i) + r;
      
      return r;
    }

    public static float RandomDir()
    {
      // Returns +1 or -1 with about even odds.
      return (FRnd() > 0.5f ? 1.0f : -1.0f);
    }

    // Xna's Vector2.Normalize doesn't handle this condition...
    public static Vector2 SafeNormalize(Vector2 v)
    {
      // We can't handle (0, 0) vector so give +Y
      if (v.X == 0.0f && v.Y == 0.0f)
        return Vector2.UnitY;
      
      return Vector2.Normalize(v);
    }
    
    /// <summary>
    /// Only an exact zero vector takes deflt.
    /// </summary>
    public static Vector2 SafeNormalize(Vector2 v, Vector2 deflt)
    {
      if (v.X == 0.0f && v.Y == 0.0f)
        return deflt;

      return Vector2.Normalize(v);
    }

    /// <summary>
    /// Angle in radians measured from +Y toward +X: (1, 1) gives pi/4 and (1, 0) gives pi/2. Any
    /// negative Y subtracts pi, so (0, -1) gives -pi, and a zero vector gives 0.
    /// </summary>
    public static float GetRotationFromVector2(Vector2 v)
    {
      if (v.Y == 0.0f)
      {
        return (float)((Math.PI / 2) * Math.Sign(v.X));
      }
      else if (v.Y >= 0.0f)
      {
        return (float)Math.Atan(v.X / v.Y);
      }
      else
      {
        return (float)(Math.Atan(v.X / v.Y) - Math.PI);
      }
    }
    
    /// <summary>
    /// Acts only on a positive value and stops at 0, so 0.3 minus 0.5 gives 0; a zero or negative
    /// value is left unchanged.
    /// </summary>
    public static void SubClamp(ref float value, float sub)
    {
      if (value > 0.0f)
      {
        value -= sub;
        if (value < 0.0f)
        {
          value = 0.0f;
        }
      }
    }
    
    /// <summary>
    /// Zeroes the result whenever the subtraction changes the sign of a, so 0.3 - 0.5 gives 0 and
    /// -0.3 - (-0.5) gives 0; an a of 0 always returns 0.
    /// </summary>
    public static float SubToZero(float a, float q)
    {
      float oldSign = Math.Sign(a);
      a -= q;
      if (oldSign != Math.Sign(a))
        a = 0.0f;
      
      return a;
    }

    /// <summary>
    /// Normalizes the given vector, and returns it.
    /// </summary>
    public static Vector2 GetNormalized(Vector2 v)
    {
      // v is a copy of the caller's struct, so only the returned value is normalised.
      v.Normalize();
      return v;
    }

    /// <summary>
    /// Turns v a quarter turn clockwise with Y up, so (1, 0) becomes (0, -1).
    /// </summary>
    public static Vector2 GetVector2Normal(Vector2 v)
    {
      return new Vector2(v.Y, -v.X);
    }

    public static Vector2 GetSubVector2(Vector3 v)
    {
      return new Vector2(v.X, v.Y);
    }

    /// <summary>
    /// Catmull-Rom spline through b and c, with a and d as the neighbouring points: i = 0 returns b
    /// and i = 1 returns c.
    /// </summary>
    public static Vector2 CatmullRom(Vector2 a, Vector2 b, Vector2 c, Vector2 d,
      float i)
    {
      return
        a * ((-i + 2) * i - 1) * i * 0.5f +
        b * (((3 * i - 5) * i * i) + 2) * 0.5f +
        c * ((-3 * i + 4) * i + 1) * i * 0.5f +
        d * ((i - 1) * i * i) * 0.5f;
    }
    
    /// <summary>
    /// Writes to retV the crossing point of the two infinite lines, each taken as y = slope times x
    /// plus offset, with a vertical line's slope set to 1e10, by inverting the 2x2 system. It
    /// returns true only if that point lies inside both segments. For (0,0)-(2,2) and (0,2)-(2,0)
    /// the slopes are 1 and -1, the offsets 0 and 2, the determinant -2 and the point (1, 1).
    /// </summary>
    public static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d, ref Vector2 retV)
    {
      float m, k, coef1, coef2;
      float x1 = a.X;
      float y1 = a.Y;
      float x2 = b.X;
      float y2 = b.Y;
      float x3 = c.X;
      float y3 = c.Y;
      float x4 = d.X;
      float y4 = d.Y;

      if (x2 - x1 != 0)
      {
        coef1 = (y2 - y1) / (x2 - x1);
      }
      else
      {
        coef1 = 1e10f;
      }

      if (x4 - x3 != 0)
      {
        coef2 = (y4 - y3) / (x4 - x3);
      }
      else
      {
        coef2 = 1e10f;
      }

      m = coef1;
      k = coef2;

      float m1 = -1;
      float m2 = -1;
      float d1 = y1 - coef1 * x1;
      float d2 = y3 - coef2 * x3;

      // This is the inverted coef matrix
      float iClr = 1 / (m * m2 - k * m1);

      retV.X = (m1 * d2 - m2 * d1) * iClr;
      retV.Y = (k * d1 - m * d2) * iClr;

      // Find if inside the segments' bounding rectangles

      Vector2 xx = retV - a;
      Vector2 yy = b - a;
      float dotA = Vector2.Dot(xx, yy);
      float distA = xx.Length();
      float distB = yy.Length();
      
      Vector2 raa = retV - c;
      Vector2 rab = d - c;
      float dotB = Vector2.Dot(raa, rab);
      float distC = raa.Length();
      float distD = rab.Length();

      // A point counts as inside a segment when it lies ahead of the start (positive dot product)
      // and no farther from the start than the segment's length; the dot test is strict, so a
      // crossing exactly at a or c is rejected.
      if (dotA > 0 && distA <= distB)
      {
        if (dotB > 0 && distC <= distD)
        {
          return true;
        }
      }

      return false;
    }
    
    public static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
    {
      Vector2 v = Vector2.Zero;
      return SegmentsIntersect(a, b, c, d, ref v);
    }
    
    public static float DistancePointSegment(Vector2 point, Vector2 segA, Vector2 segB)
    {
      Vector2 pointOnSegment = Vector2.Zero;
      return DistancePointSegment(point, segA, segB, ref pointOnSegment);
    }
    
    public static float DistancePointSegment(Vector2 point,
      Segment seg, ref Vector2 pointOnSegment)
    {
      return DistancePointSegment(point, seg.a, seg.b, ref pointOnSegment);
    }

    /// <summary>
    /// Projects point onto the segment's line with parameter r. Inside 0 to 1 it returns the
    /// perpendicular distance and the projected point; otherwise it returns the nearer endpoint and
    /// the distance to it. The point (1, 1) against (0, 0)-(2, 0) gives r = 0.5, point (1, 0) and
    /// distance 1.
    /// </summary>
    public static float DistancePointSegment(Vector2 point,
      Vector2 segA, Vector2 segB, ref Vector2 pointOnSegment)
    {
      double dist, pointX, pointY;

      double px = point.X;
      double py = point.Y;
      double x1 = segA.X;
      double y1 = segA.Y;
      double x2 = segB.X;
      double y2 = segB.Y;

      double r_numerator = (px - x1) * (x2 - x1) + (py - y1) * (y2 - y1);
      double r_denomenator = (x2 - x1) * (x2 - x1) + (y2 - y1) * (y2 - y1);
      double r = r_numerator / r_denomenator;
      double px2 = x1 + r * (x2 - x1);
      double py2 = y1 + r * (y2 - y1);

      // s is the cross product divided by the squared length, so its absolute value times the
      // length is the perpendicular distance.
      double s = ((y1 - py) * (x2 - x1) - (x1 - px) * (y2 - y1)) / r_denomenator;
      dist = Math.Abs(s) * Math.Sqrt(r_denomenator);

      pointX = px2;
      pointY = py2;

      if ((r >= 0) && (r <= 1))
      {
        dist = dist;
      }
      else
      {
        double distSqr1, distSqr2;

        distSqr1 = (px - x1) * (px - x1) + (py - y1) * (py - y1);
        distSqr2 = (px - x2)*(px - x2) + (py - y2) * (py - y2);
        if (distSqr1 < distSqr2)
        {
          pointX = x1;
          pointY = y1;
          dist = Math.Sqrt(distSqr1);
        }
        else
        {
          pointX = x2;
          pointY = y2;
          dist = Math.Sqrt(distSqr2);
        }
      }

      pointOnSegment = new Vector2((float)pointX, (float)pointY);
      return (float)dist;
    }
  }
}
