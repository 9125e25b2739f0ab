/*
 * A plain data holder for a class-name string, a start position and a direction value. The
 * constructor copies its three arguments into the public fields.
 */
using Microsoft.Xna.Framework;

namespace Explosive
{
	//*************************************************************************
	public class MonsterInfo
	{
		public Vector2 startPosition;
		public float direction;
		public string className;

		//*************************************************************************
		public MonsterInfo(string clName, Vector2 pos, float dir)
		{
			className = clName;
			startPosition = pos;
			direction = dir;
		}
	}
}
