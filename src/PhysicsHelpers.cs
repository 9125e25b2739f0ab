/*
 * Two static helpers for shot vectors and trajectory checks whose bodies ignore their arguments.
 * CalcShotVector always returns Vector2.Zero, and CheckTrajectoryPath always returns false.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    //*************************************************************************
    class PhysicsHelpers
    {
        //*************************************************************************
        public static Vector2 CalcShotVector(Vector2 start, Vector2 end, float velocity)
        {
            return Vector2.Zero;
        }

        public static bool CheckTrajectoryPath(Vector2 start, Vector2 end, Vector2 initialVelocity)
        {
            return false;
        }
    }
}
