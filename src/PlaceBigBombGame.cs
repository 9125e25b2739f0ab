/*
 * Runs a bonus in which the player must move the level's big bomb onto a target at the exit before
 * the timer ends. The target can be placed at random near the top of the map, and the exit
 * position moves with it. The player sets the big bomb off with a small bomb, which is made
 * harmless, and after that no more shots are allowed. Reaching the target explodes the bomb and
 * wins. The game fails if the big bomb disappears elsewhere, or if the small bomb goes off without
 * triggering it. On failure the target drops off the screen.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    public class PlaceBigBombGame : BonusMinigame
    {
        bool smallBombExploded = false;
        bool fall = false;
        float fallDelay = 1.0f;
        Bomb smallBomb;
        BigBomb bomb;
        Vector2 explPos;
        LevelTarget target;
        float velY;

        public PlaceBigBombGame(Game1 g, bool rnd) : base(g)
        {
            var pos = game.Map.exitPosition;

            if (rnd)
            {
                // Random placement keeps X at least 2 units inside the side bounds and puts Y
                // between 4 and 2 units less than topBound. The exit position is moved there so
                // the timer and the checks follow it.
                float cMinX = game.Map.leftBound + 2;
                float cMaxX = game.Map.rightBound - 2;
                float cMinY = game.Map.topBound - 4;
                float cMaxY = game.Map.topBound - 2;
                pos = new Vector2(Utils.FRnd(cMinX, cMaxX), Utils.FRnd(cMinY, cMaxY));
                game.Map.exitPosition = pos;
            }

            target = new LevelTarget(game, pos, LevelTarget.Shape.Target);
            game.AddObject(target);

            Timer = 10;
            TimerOffset = new Vector2(-0.3f, 1.8f);
        }

        public override void SetPlayerInitialParameters(Player p)
        {
            base.SetPlayerInitialParameters(p);

            // find big bomb
            foreach (GameObject o in game.ActiveObjects)
            {
                if (o is BigBomb)
                {
                    bomb = o as BigBomb;
                    bomb.SpawnBonuses = false;
                    bomb.DamageLevel = 0;
                    bomb.FailOnExplosion = true;
                    bomb.DontShowMarker = true;
                    bomb.FuseTime = 1;

                    explPos = game.Map.exitPosition + new Vector2(0, 1);
                    break;
                }
            }

            if (bomb == null)
                throw new System.InvalidOperationException("No big bomb in bonus level.");
        }

        public override void CheckConditions(float dt)
        {
            base.CheckConditions(dt);

            // Within 1 unit of the exit counts as placed, and FailOnExplosion is cleared before
            // the bomb is set off.
            if (Vector2.Distance(bomb.Centre, game.Map.exitPosition) < 1)
            {
                bomb.FailOnExplosion = false;
                bomb.Explode();

                game.RemoveObject(target);
                game.Map.Shake(new Vector2(0.05f, 0.4f), 1.5f);

                Win();
            }
            else if (!game.ActiveObjects.Contains(bomb))
            {
                // The big bomb left the object list without reaching the target; the target will
                // start to drop after a one-second delay.
                Fail();

                // fall
                fall = true;
                fallDelay = 1;
            }

            // small bomb exploded without triggering the big bomb - fail
            if (smallBombExploded && !bomb.Triggered)
            {
                Fail();
            }

            // small bomb explodes
            if (smallBomb != null && !game.ActiveObjects.Contains(smallBomb))
            {
                // A small bomb that has left the active objects is treated as exploded; the fail
                // check above sees this on the next frame.
                smallBombExploded = true;

                smallBomb = null;
            }

            // check for small bomb
            if (smallBomb == null)
            {
                // Each Bomb found is made harmless and stops the player shooting more; with no
                // break, the last one in the list is kept.
                foreach (GameObject o in game.ActiveObjects)
                {
                    if (o is Bomb)
                    {
                        var b = o as Bomb;
                        b.DamageLevel = 0;
                        b.DamagePlayer = false;
                        b.AllowRocketJump = false;
                        game.Player.CanShoot = false;

                        smallBomb = b;
                    }
                }
            }
        }

        protected override void Fail()
        {
            base.Fail();
        }

        protected override void ShowLoosing(float dt)
        {
            base.ShowLoosing(dt);

            // The target waits one second, then falls under twice the normal gravity, with velY
            // starting at 0.
            if (fall)
            {
                if (fallDelay > 0)
                {
                    fallDelay -= dt;
                    return;
                }

                target.Centre = new Vector2(target.Centre.X, target.Centre.Y + velY * dt);
                velY += Physics.Gravity * dt * 2;

            }
        }
    }
}
