/*
 * Runs a bonus in which the player must get a bomb onto a target at the exit within 10 seconds.
 * The first bomb that appears is made harmless and given a very long fuse. It is then watched each
 * frame for reaching the target, going the wrong way or stalling. A win removes the arrow and the
 * target. It also runs a chain of small explosions stepping along Y from just off the exit, which
 * ends in one big explosion and a screen shake. On failure the bomb explodes, frozen half the
 * time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    public class PlaceBombGame : BonusMinigame
    {
        bool moreExpl = true;
        float stallTime = 0;
        float delay = 0.1f;
        Bomb bomb;
        Vector2 explPos;
        int nExpl = 0;
        LevelTarget arrow;
        LevelTarget target;

        public PlaceBombGame(Game1 g) : base(g)
        {
            // The arrow sits one unit from the exit along Y, and the target at the exit is drawn
            // at 0.75 scale.
            var pos = game.Map.exitPosition + new Vector2(0, 1);

            arrow = new LevelTarget(game, pos, LevelTarget.Shape.DownArrow);
            game.AddObject(arrow);
            target = new LevelTarget(game, game.Map.exitPosition, LevelTarget.Shape.Target);
            target.Scale = 0.75f;
            game.AddObject(target);

            Timer = 10;
            TimerOffset = new Vector2(-0.3f, 3.5f);
        }

        private void CheckStall(float dt)
        {
            if (bomb != null)
            {
                // Fails when the bomb moves slower than 2 units per second for over one second;
                // any faster frame resets the count.
                if (bomb.Velocity.Length() < 2)
                    stallTime += dt;
                else
                    stallTime = 0;

                if (stallTime > 1)
                    Fail();
            }
        }

        public override void CheckConditions(float dt)
        {
            base.CheckConditions(dt);

            if (bomb == null)
            {
                foreach (GameObject o in game.ActiveObjects)
                {
                    if (o is Bomb)
                    {
                        bomb = o as Bomb;
                        bomb.DamageLevel = 0;
                        // A fuse of 1000 s keeps the bomb from going off on its own during the 10
                        // s timer.
                        bomb.FuseTime = 1000;

                        // start explosions slightly above target so it looks like
                        // the bomb appeared on target shortly before level ended
                        explPos = game.Map.exitPosition + new Vector2(0, 1);
                        break;
                    }
                }
            }
            else
            {
                // Wins within 0.5 units of the exit. Fails once the bomb is more than 3 units past
                // the exit in X, or is moving toward smaller Y while already at a smaller Y than
                // the exit.
                if (Vector2.Distance(bomb.Centre, game.Map.exitPosition) < 0.5f)
                {
                    bomb.Explode();
                    Win();
                }
                else if (bomb.Centre.X - game.Map.exitPosition.X > 3 || (bomb.Velocity.Y < 0 && bomb.Centre.Y < game.Map.exitPosition.Y))
                {
                    Fail();
                }
            }

            CheckStall(dt);
        }

        protected override void Win()
        {
            base.Win();

            game.RemoveObject(arrow);
            game.RemoveObject(target);
        }

        protected override void Fail()
        {
            base.Fail();

            if (bomb != null)
            {
                // Half the time the bomb is frozen before it explodes.
                if (Utils.FRnd() < 0.5)
                    bomb.Frozen = true;

                bomb.Explode();
            }
        }

        protected override void ShowWinning(float dt)
        {
            base.ShowWinning(dt);

            // Adds a small explosion every 0.1 s, each one unit further along Y (exit+1, exit+2,
            // ...). The chain runs until Map.CheckSegment returns false for the two-unit
            // horizontal segment at explPos, and a big explosion and a shake end it.
            if (moreExpl)
            {
                delay -= dt;

                if (delay <= 0)
                {
                    delay = 0.1f;

                    game.AddObject(new SmallExplosion(game, null, explPos, 1, 0));
                    explPos.Y += 1;
                    nExpl++;
                }
            }

            if (moreExpl && !game.Map.CheckSegment(explPos - new Vector2(1, 0), explPos + new Vector2(1, 0)))
            {
                game.AddObject(new BigBombExplosion(game, null, explPos, 5, 0));
                game.Map.Shake(new Vector2(0.05f, 0.4f), 1.5f);
                nExpl++;

                moreExpl = false;
            }
        }
    }
}
