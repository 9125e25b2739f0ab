/*
 * Builds a renderable extruded polygon from a 2D outline. The outline is ear-clipped into a
 * front-face triangle list, then copied into two depth layers at Z = 0.25 and -0.25, which are
 * stitched into side walls. Each vertex also gets a normal, texture coordinates taken from its
 * world position, and oriented edge Segments. The constructors call Generate(true), which
 * allocates the index buffers and triangulates once; Translate and Rotate move the vertices and
 * call Generate(false), which refreshes geometry but keeps the index buffers. The winding sign in
 * dir, found during triangulation, controls triangle order, normal direction and segment
 * orientation.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
	public class Element
	{
		/// <summary>
		/// Edge or diagonal between two vertex indices, used only while triangulating; Contains is
		/// true when either end matches either given index.
		/// </summary>
		struct LSegment
		{
			public int a, b;
			public LSegment(int _a, int _b) { a = _a; b = _b; }
			public bool Contains(int ia, int ib) { if (a == ia || a == ib || b == ia || b == ib) return true; else return false; }

		}

		const float Thickness = 0.5f;
		/// <summary>
		/// vertices is the front face; zvertices holds the same outline twice, at Z = 0.25 in the
		/// first nPoints slots and at Z = -0.25 in the next nPoints.
		/// </summary>
		VertexPositionNormalTexture[] vertices, zvertices;
		short[] linesBuffer, triBuffer, trilineBuffer, ztriBuffer;
		int nPoints;
		public int NPoints { get { return nPoints; } }
		Vector2[] points;
		public Vector2[] Points { get { return points; } }
		Map3D map;
		Segment[] segments;
		public Segment[] Segments { get { return segments; } }
		int nTris;
		public Texture2D texture;
		public string PatternName = "";
		/// <summary>
		/// Winding sign set by GenerateTriangles: the sign of the summed edge cross products, so +1
		/// or -1 for a normal outline.
		/// </summary>
		float dir;
		int nzTris;

		/// <summary>
		/// Input Z is set to 0 here but Generate overwrites it with 0.25.
		/// </summary>
		public Element(Map3D m, int id, Vector2[] pt, Texture2D tex)
		{
			map = m;
			nPoints = pt.Length;
			vertices = new VertexPositionNormalTexture[nPoints];
			zvertices = new VertexPositionNormalTexture[nPoints * 2];
			points = new Vector2[nPoints];
			texture = tex;
			for (int i = 0; i < nPoints; i++)
			{
				vertices[i].Position = new Vector3(pt[i].X, pt[i].Y, 0);
			}
			Generate(true);
		}

		/// <summary>
		/// Copies the first npts entries of pt, so pt must hold at least that many.
		/// </summary>
		public Element(Map3D m, int id, VertexPositionNormalTexture[] pt, int npts, Texture2D tex)
		{
			map = m;
			nPoints = npts;
			vertices = new VertexPositionNormalTexture[nPoints];
			zvertices = new VertexPositionNormalTexture[nPoints * 2];
			points = new Vector2[nPoints];
			texture = tex;
			for (int i = 0; i < nPoints; i++)
			{
				vertices[i] = pt[i];
			}
			Generate(true);
		}

		/// <summary>
		/// Texture coordinates depend on the texture width, so they are recomputed whenever the
		/// texture changes.
		/// </summary>
		public void SetPattern(PatternDef pat)
		{
			this.texture = pat.texture;
			this.PatternName = pat.name;
			GenerateTextureCoords();
		}

		// Generate normal from cross product (a-b x b-c)

		Vector3 GenerateNormal(Vector3 a, Vector3 b, Vector3 c, float zo)
		{
			Vector3 b1 = Vector3.Normalize(b - a);
			Vector3 b2 = Vector3.Normalize(c - b);
			Vector3 ztbase = this.dir > 0 ? Vector3.UnitZ : -Vector3.UnitZ;
			// Crossing each edge direction with the Z axis gives an in-plane perpendicular; their
			// sum is the corner bisector. Example: for a corner from +X into +Y with dir > 0, the
			// crosses are (0,-1,0) and (1,0,0), giving a normal of about (0.707,-0.707,0).
			Vector3 ztunit = Vector3.Normalize(Vector3.Cross(b1, ztbase) + Vector3.Cross(b2, ztbase)); // z-thickness unit
			Vector3 normal = Vector3.Normalize(Vector3.Normalize(ztunit));

			return normal;
		}

		void GenerateTextureCoords()
		{
			for (int i = 0; i < nPoints; i++)
			{
				// Example: a 256-wide texture with a tile size of 64 gives scale 4, so a vertex at
				// X = 8 gets U = 2. Coordinates come from world positions, so the texture stays
				// fixed in the world when the element moves.
				float scale = texture.Width / Physics.TileSize;
				vertices[i].TextureCoordinate.X = vertices[i].Position.X / scale;
				vertices[i].TextureCoordinate.Y = vertices[i].Position.Y / scale;
				zvertices[i].TextureCoordinate.X = vertices[i].TextureCoordinate.X;
				zvertices[i].TextureCoordinate.Y = vertices[i].TextureCoordinate.Y;
				zvertices[i + nPoints].TextureCoordinate.X = vertices[i].TextureCoordinate.X;
				zvertices[i + nPoints].TextureCoordinate.Y = vertices[i].TextureCoordinate.Y;
			}
		}

		void Generate(bool full)
		{
			// Generate full vertex poses
			for (int i = 0; i < nPoints; i++)
			{
				// The front face and the front depth layer share Z = 0.25, so DrawFace and
				// DrawSolid meet at the same edge.
				vertices[i].Position.Z = 0.25f;
				points[i] = new Vector2(vertices[i].Position.X, vertices[i].Position.Y);
				zvertices[i] = vertices[i];
				zvertices[i + nPoints] = vertices[i];
				zvertices[i + nPoints].Position.Z = -0.25f;
			}
			GenerateTextureCoords();

			if (full)
			{
				// Lines buffer indices
				linesBuffer = new short[nPoints];
				// The LineStrip in DrawBorder runs through every vertex in order; the closing edge
				// comes from trilineBuffer.
				for (int i = 0; i < nPoints; i++) linesBuffer[i] = (short)i;

				// Segments indices
				segments = new Segment[nPoints];

				// Triangles indices
				triBuffer = new short[(nPoints - 2) * 3];

				// Zthickness triangles
				ztriBuffer = new short[nPoints * 6];

				trilineBuffer = new short[nPoints * 9];

				GenerateTriangles();
			}

			// Normals
			for (int i = 0; i < nPoints; i++) vertices[i].Normal = GenerateNormal(vertices[i > 0 ? i - 1 : nPoints - 1].Position, vertices[i].Position, vertices[i < nPoints - 1 ? i + 1 : 0].Position, 0);
			// The front and back copies of a vertex share one normal, so the side walls shade as a
			// smooth band around the outline.
			for (int i = 0; i < nPoints; i++)
			{
				Vector3 n = GenerateNormal(zvertices[i > 0 ? i - 1 : nPoints - 1].Position, zvertices[i].Position, zvertices[i < nPoints - 1 ? i + 1 : 0].Position, -1);
				zvertices[i].Normal = n;
				zvertices[i + nPoints].Normal = n;
			}

			// Segments
			for (int i = 0; i < nPoints; i++)
			{
				Vector2 sa = Vector2.Zero, sb = Vector2.Zero;
				// Edges are oriented so that Segments wind the same way whichever order the
				// outline was given in.
				if (dir > 0)
				{
					sa = points[i];
					sb = i < nPoints - 1 ? points[i + 1] : points[0];
				}
				else
				{
					sa = (i < nPoints - 1 ? points[i + 1] : points[0]);
					sb = points[i];
				}

				// Partial regeneration updates the existing Segment objects' ends instead of
				// replacing them.
				if (full)
					segments[i] = new Segment(sa, sb);
				else
				{
					segments[i].a = sa;
					segments[i].b = sb;
				}
			}
		}

		public void Translate(Vector2 v)
		{
			for (int i = 0; i < nPoints; i++)
			{
				vertices[i].Position.X += v.X;
				vertices[i].Position.Y += v.Y;
			}
			Generate(false);
		}

		/// <summary>
		/// Rotates every vertex about origin in the XY plane, then refreshes derived data without
		/// retriangulating, since the topology is unchanged.
		/// </summary>
		public void Rotate(Vector2 origin, float angRad)
		{
			Matrix m = Matrix.CreateRotationZ(angRad);
			Vector3 o3 = new Vector3(origin.X, origin.Y, 0);
			for (int i = 0; i < nPoints; i++)
			{
				Vector3 v = vertices[i].Position - o3; // Origin-centered vector
				vertices[i].Position = Vector3.Transform(v, m) + o3;
			}
			Generate(false);
		}

		// Desc: Generate triangulation from polygonal element
		void GenerateTriangles()
		{
			// index counts accepted triangles; list holds the vertices still on the remaining
			// polygon; lines holds its current boundary edges and diagonals. Because list starts
			// as 0..nPoints-1, the first edges built from list positions are also vertex indices.
			int index = 0, ltri = 0, lline = 0;
			List<short> list = new List<short>();
			List<LSegment> lines = new List<LSegment>();
			for (int i = 0; i < nPoints; i++) list.Add((short)i);
			for (int i = 0; i < list.Count; i++) lines.Add(new LSegment(i, i < list.Count - 1 ? i + 1 : 0));

			// Check CCW or CW
			for (int i = 0; i < lines.Count; i++)
			{
				// Example: the CCW square (0,0),(1,0),(1,1),(0,1) has four corner crosses of +1,
				// so dir becomes 1.
				Vector3 v1 = vertices[lines[i].b].Position - vertices[lines[i].a].Position;
				int idx2 = i < lines.Count - 1 ? i + 1 : 0;
				Vector3 v2 = vertices[lines[idx2].b].Position - vertices[lines[idx2].a].Position;
				dir += Vector3.Cross(v1, v2).Z;
			}
			dir = Math.Sign(dir);

			// Clip until 1 triangle, we will handle the last one
			while (index < nPoints - 2)
			{
				// Each pass of the while loop must clip exactly one ear; if a pass finds none, the
				// throw below ends the loop.
				int stopindex = index;

				// Clip & make tris
				int count = list.Count;
				// Scans consecutive triples (i0, i1, i2) of the remaining polygon, wrapping at the
				// end, and clips the first one that passes the tests.
				for (int i = 0; i < count; i++)
				{
					int i0 = i;
					int i1 = i + 1;
					int i2 = i + 2;
					if (i1 >= count) i1 -= count;
					if (i2 >= count) i2 -= count;
					short i0h = list[i0];
					short i1h = list[i1];
					short i2h = list[i2];

					// South/Right is ccw to zero, so the first segment is i0 - i2
					Vector2 v0 = new Vector2(vertices[i0h].Position.X, vertices[i0h].Position.Y);
					Vector2 v1 = new Vector2(vertices[i1h].Position.X, vertices[i1h].Position.Y);
					Vector2 v2 = new Vector2(vertices[i2h].Position.X, vertices[i2h].Position.Y);

					Vector3 p0 = vertices[i0h].Position;
					Vector3 p1 = vertices[i1h].Position;
					Vector3 p2 = vertices[i2h].Position;

					// Check for internal polygonal cuts
					int prelenlines = lines.Count;

					bool valid = true;

					// When only three vertices remain, the last triangle is accepted without
					// tests.
					if (index < nPoints - 3)
					{
						// The turn at i1 must have the same sign as the polygon's winding, so
						// reflex corners are never clipped.
						float cross = Vector3.Cross(p1 - p0, p2 - p1).Z;
						if (Math.Sign(cross) == dir)
						{
							// Check for line intersection with another line that is not ours
							for (int j = 0; j < prelenlines; j++)
							{
								// Edges sharing an end with the diagonal i0h-i2h are skipped,
								// because they touch it at that end.
								if (!lines[j].Contains(i0h, i2h)) // if it's not our line and it intersects, bad bad bad
								{
									if (Utils.SegmentsIntersect(v2, v0, new Vector2(vertices[lines[j].a].Position.X, vertices[lines[j].a].Position.Y), new Vector2(vertices[lines[j].b].Position.X, vertices[lines[j].b].Position.Y)))
									{
										valid = false;
										break;
									}
								}
							}
						}
						else valid = false;

						if (valid)
						{
							// Internal angle checking
							Vector3 norm0 = Vector3.Normalize(p1 - p0);
							Vector3 norm1 = Vector3.Normalize(p1 - p2);
							Vector3 norm2 = Vector3.Normalize(p0 - p2);
							Vector3 norm3 = Vector3.Normalize(p2 - p0);
							// Neighbours are taken by original vertex index, not by position in
							// list. The diagonal is rejected if, at p0 or at p2, it lies farther
							// from the ear edge than that neighbour edge on the same side.
							Vector3 pn = vertices[i0h - 1 >= 0 ? i0h - 1 : nPoints - 1].Position;
							Vector3 norm4 = Vector3.Normalize(pn - p0);
							Vector3 pp = vertices[i2h + 1 < nPoints ? i2h + 1 : 0].Position;
							Vector3 norm5 = Vector3.Normalize(pp - p2);

							float ang1 = Vector3.Dot(norm0, norm3);
							float ang2 = Vector3.Dot(norm0, norm4);
							float ang3 = Vector3.Dot(norm1, norm2);
							float ang4 = Vector3.Dot(norm1, norm5);
							float side1 = Math.Sign(Vector3.Cross(norm0, norm3).Z);
							float side2 = Math.Sign(Vector3.Cross(norm0, norm4).Z);
							float side3 = Math.Sign(Vector3.Cross(norm1, norm2).Z);
							float side4 = Math.Sign(Vector3.Cross(norm1, norm5).Z);

							if ((ang1 < ang2 && side1 == side2) || (ang3 < ang4 && side3 == side4)) valid = false;
						}
					}

					if (valid)
					{
						// Valid triangle!
						index++;

						// Triangles are stored opposite to the outline's winding. For the square,
						// the first ear is stored as 0,2,1.
						if (dir < 0)
						{
							triBuffer[ltri++] = i0h;
							triBuffer[ltri++] = i1h;
							triBuffer[ltri++] = i2h;
						}
						else
						{
							triBuffer[ltri++] = i0h;
							triBuffer[ltri++] = i2h;
							triBuffer[ltri++] = i1h;
						}
						// Each triangle adds its three edges as line pairs (six indices), which
						// DrawBorder renders as a wireframe.
						trilineBuffer[lline++] = i0h;
						trilineBuffer[lline++] = i1h;
						trilineBuffer[lline++] = i1h;
						trilineBuffer[lline++] = i2h;
						trilineBuffer[lline++] = i2h;
						trilineBuffer[lline++] = i0h;

						// Recheck lines
						for (int j = lines.Count - 1; j >= 0; j--) { if (lines[j].a == i1h || lines[j].b == i1h) lines.RemoveAt(j); }

						// Add new line segment
						LSegment l = new LSegment(i0h, i2h);
						// Edges touching the clipped vertex were removed just above; the diagonal
						// now bounds the smaller polygon. For the square, this leaves list [0,2,3]
						// and the final triangle 0,3,2.
						lines.Add(l);

						// Reform the list
						list.RemoveAt(i1);
						// Restarts the scan from the start of the shortened list.
						break;
					}
				}

				if (index == stopindex) throw new InvalidOperationException("Cannot close polygon");
			}

			nTris = index;

			Extrude();
		}

		void SwapIndices(ref short a, ref short b)
		{
			short t = a;
			a = b;
			b = t;
		}

		/// <summary>
		/// Builds two triangles for each outline edge i to i+1, joining front vertex i with its
		/// back copy i+nPoints, which gives 2 * nPoints side triangles.
		/// </summary>
		void Extrude()
		{
			int zi = 0;
			for (int i = 0; i < nPoints - 1; i++)
			{
				ztriBuffer[zi++] = (short)(i);
				ztriBuffer[zi++] = (short)(i + nPoints);
				ztriBuffer[zi++] = (short)(i + 1);
				// Swapping the last two indices flips the winding so the walls face the same way
				// as the front face.
				if (dir > 0)
				{
					SwapIndices(ref ztriBuffer[zi - 2], ref ztriBuffer[zi - 1]);
				}

				ztriBuffer[zi++] = (short)(i + nPoints);
				ztriBuffer[zi++] = (short)(i + nPoints + 1);
				ztriBuffer[zi++] = (short)(i + 1);
				if (dir > 0)
				{
					SwapIndices(ref ztriBuffer[zi - 2], ref ztriBuffer[zi - 1]);
				}
			}

			// The closing quad joins the last vertex to vertex 0 and their back copies.
			int final = nPoints - 1;

			ztriBuffer[zi++] = (short)(final);
			ztriBuffer[zi++] = (short)(final + nPoints);
			ztriBuffer[zi++] = (short)0;
			if (dir > 0)
			{
				SwapIndices(ref ztriBuffer[zi - 2], ref ztriBuffer[zi - 1]);
			}

			ztriBuffer[zi++] = (short)(final + nPoints);
			ztriBuffer[zi++] = (short)(nPoints);
			ztriBuffer[zi++] = (short)0;
			if (dir > 0)
			{
				SwapIndices(ref ztriBuffer[zi - 2], ref ztriBuffer[zi - 1]);
			}
			nzTris = zi / 3;
		}

		public void DrawBorder(GraphicsDeviceManager graphics, BasicEffect fx)
		{
			// The strip uses nPoints - 1 segments; the LineList draws three lines for each of the
			// nPoints - 2 triangles.
			graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.LineStrip, vertices, 0, nPoints, linesBuffer, 0, nPoints - 1);
			graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.LineList, vertices, 0, nPoints, trilineBuffer, 0, (nPoints - 2) * 3);
		}

		public void DrawSolid(GraphicsDeviceManager graphics, Effect fx)
		{
			// Draws only the side walls, from the two depth layers.
			graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, zvertices, 0, nPoints * 2, ztriBuffer, 0, nzTris);
		}

		public void DrawFace(GraphicsDeviceManager graphics, Effect fx, EffectPass pass)
		{
			// The effect parameter must be set before pass.Apply so the draw uses this element's
			// texture.
			fx.Parameters["tex0"].SetValue(texture);
			pass.Apply();
			graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, vertices, 0, nPoints, triBuffer, 0, nTris);
		}

		public static Element FromFile(Map3D map, FileReader f)
		{
			Vector2[] pts = null;
			Texture2D tex = map.defaultPattern;
			string pName = "";
			string w;
			for (w = f.GetToken(); w != "@end-element"; w = f.GetToken())
			{
				if (w == "@points:")
				{
					int npts = int.Parse(f.GetToken());
					pts = new Vector2[npts];
					for (int i = 0; i < npts; i++)
					{
						float a = f.GetFloat();
						float b = f.GetFloat();
						pts[i] = new Vector2(a, b);
					}
					f.Require("@end-points");
				}
				else if (w == "@tex")
				{
					w = f.GetToken();
					if (w != ".")
					{
						tex = map.GetPatternTexture(w);
						pName = w;
					}
				}
			}
			Element e = new Element(map, 0, pts, tex);
			// PatternName is left at its default empty value unless a named texture was read.
			if (pName.Length > 0)
				e.PatternName = pName;
			return e;
		}
	}
}
