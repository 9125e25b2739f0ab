/*
 * Holds a segment from a to b, plus a normal n computed once from the normalized a-to-b direction.
 */
using System;
using Microsoft.Xna.Framework;

namespace Explosive
{
	//*************************************************************************
	public class Segment
	{
		public Vector2 a;
		public Vector2 b;
		public Vector2 n;

		//*************************************************************************
		public Segment(Vector2 pa, Vector2 pb)
		{
			a = pa;
			b = pb;

			Vector2 dir = b - a;
			// If the endpoints coincide, the direction is zero and Normalize yields NaN
			// components.
			dir.Normalize();
			n = Utils.GetVector2Normal(dir);
		}
	}
}
