using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Explosive.Monsters;
using Microsoft.Xna.Framework;
using Xunit;

namespace Explosive.Tests
{
    public class MonsterFindTests
    {
        static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void A_rocket_that_reaches_the_floor_explodes_once()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                // Just over 1-1's floor (y = 1) and heading down: the probe ahead and the overlap
                // test trip in the same frame.
                game.AddObject(new Boss3.Rocket(game, new Vector2(6, 1.15f), -Vector2.UnitY));
                run.Until(() => game.ActiveObjects.OfType<SmallExplosion>().Any(), 5, "the rocket explodes");
                Assert.Single(game.ActiveObjects.OfType<SmallExplosion>());
            }
        }

        [Fact]
        public void Boss_4_losing_the_segment_in_front_of_a_lost_one_blows_up_only_that_segment()
        {
            using (var run = new GameRun(paid: true))
            {
                var game = run.Game;
                run.StartStage(4, 4);
                run.NextLevelUntil("boss_4_nobomb");
                var segments = Field<List<DragonElement>>(game.ActiveMonsters.OfType<Boss4>().Single(), "elements");
                var front = segments[4];

                // The sixth of eleven segments goes, and the five behind it with it.
                segments[5].Explode();
                run.Frames(1);
                Assert.Equal(6, game.ActiveObjects.OfType<BigBombExplosion>().Count());
                run.Until(() => !game.ActiveObjects.OfType<BigBombExplosion>().Any(), 30, "the blasts end");

                front.Explode();
                run.Frames(1);
                Assert.Single(game.ActiveObjects.OfType<BigBombExplosion>());
            }
        }

        [Fact]
        public void A_cloud_with_no_floor_below_strikes_straight_down_and_a_boxed_in_cloud_stays_put()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                // "up" is narrower than the view, so the sky beside its left wall is in view.
                game.mapManager.LoadMap("up");
                run.Frames(5);
                // Above the player at (3, 1.5) with nothing under it; and less than a contact
                // radius over the floor (y = 1), so every move is blocked.
                var striker = new Cloud(game, new Vector2(-0.5f, 8));
                var low = new Cloud(game, new Vector2(8, 1.8f));
                game.AddObject(striker);
                game.AddObject(low);

                run.Until(() => game.ActiveObjects.OfType<ThunderLine>().Any(), 60, "a bolt");
                Vector2 end = Field<Vector2>(game.ActiveObjects.OfType<ThunderLine>().Single(), "endPoint");
                Assert.Equal(new Vector2(-0.5f, 8 - 100), end);

                // Idle spells last at most 1.5 s before a move is tried.
                run.Frames(120);
                Assert.Equal(new Vector2(8, 1.8f), low.Centre);
            }
        }

        [Fact]
        public void A_missile_turret_on_the_move_fires_from_where_it_is()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                // Over the player at (3, 1.5), sliding right.
                var turret = new MissileTurretMec(game, new Vector2(6, 7)) { Velocity = new Vector2(2, 0) };
                game.AddObject(turret);
                run.Until(() => game.ActiveObjects.OfType<Boss3.Rocket>().Any(), 150, "a rocket");
                Vector2 muzzle = game.ActiveObjects.OfType<Boss3.Rocket>().Single().Centre;
                Assert.True(Vector2.Distance(turret.Centre, muzzle) < 0.5f, "rocket at " + muzzle + ", turret at " + turret.Centre);
            }
        }

        [Fact]
        public void An_idle_spider_rushes_out_of_the_way_of_a_bomb_flying_at_it()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                var spider = new Spider(game, new Vector2(6, 8));
                game.AddObject(spider);
                // Bombs count once the spider has idled 0.2 s, and this idle spell has more to go.
                run.Until(() => Field<object>(spider, "state").ToString() == "Idle"
                    && Field<float>(spider, "startingIdleTime") - Field<float>(spider, "idleTime") > 0.2f
                    && Field<float>(spider, "idleTime") > 0.1f, 600, "the spider idling");

                game.AddObject(new Bomb(game, spider.Centre + new Vector2(3, 0), new Vector2(-8, 0), Player.BombFuseTime));
                run.Frames(2);
                Assert.Equal("Rushing", Field<object>(spider, "state").ToString());
            }
        }

        [Fact]
        public void An_ice_patch_cut_short_by_a_step_puts_no_ice_at_the_origin()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                game.mapManager.LoadMap("crank_it_up");
                run.Until(() => game.ActiveMonsters.OfType<Snoman>().Any(), 60, "the Snoman");

                // A snowball lands on the floor (y = 1) just right of the ramp's wall at x = 24,
                // so the side of the patch toward the wall stops at once.
                game.AddObject(new Snoball(game, game.ActiveMonsters.OfType<Snoman>().Single(), new Vector2(24.2f, 1.6f), new Vector2(0, -5)));
                run.Until(() => game.ActiveObjects.OfType<IceElement>().Any(), 30, "ice");
                Assert.DoesNotContain(game.ActiveObjects.OfType<IceElement>(), e => e.Centre == Vector2.Zero);
            }
        }
    }
}
