using System.Linq;
using System.Reflection;
using Explosive.Monsters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explosive.Tests
{
    public class BonusDropTests
    {
        static int Count<T>(Game1 game)
        {
            return game.ActiveObjects.OfType<T>().Count();
        }

        [Fact]
        public void Monsters_killed_in_play_drop_fruits_or_gems_and_a_broken_crate_drops_gems_and_a_power_up()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                Assert.Equal("1-1_tuff_start_new", game.mapManager.currentMapFile);
                run.Until(() => game.ActiveMonsters.Count == 2, 120, "the two Tuffs come out");
                var tuffs = game.ActiveMonsters.OfType<Tuff>().ToList();

                // A bomb as the cat throws it, dropped on the first Tuff: a basic blast kill gives
                // fruits, two from the monster and one from the blast.
                game.AddObject(new Bomb(game, tuffs[0].Centre + Vector2.UnitY, Vector2.Zero, Player.BombFuseTime));
                run.Until(() => tuffs[0].Dying, 30, "the bomb kills the Tuff");
                Assert.Equal(3, Count<BonusFruit>(game));
                Assert.Equal(0, Count<BonusGem>(game));

                // A big-bomb blast on the second gives gems instead: its two, and one from the blast.
                game.AddObject(new BigBombExplosion(game, null, tuffs[1].Centre, 5f, 3));
                run.Until(() => tuffs[1].Dying, 5, "the big blast kills the Tuff");
                Assert.Equal(3, Count<BonusGem>(game));
                Assert.Equal(3, Count<BonusFruit>(game));

                // The first crate is in level0001_block, four levels on (bonus rounds between).
                run.NextLevelUntil("level0001_block");
                // A bomb on a short fuse breaks the crate: twelve gems and a random power-up.
                var crate = game.ActiveObjects.OfType<Crate>().Single();
                game.AddObject(new Bomb(game, crate.Centre, Vector2.Zero, 0.1f));
                run.Until(() => Count<BonusGem>(game) > 0, 30, "the crate opens");
                Assert.Equal(12, Count<BonusGem>(game));
                Assert.Single(game.ActiveObjects.OfType<RandomBonus>());
            }
        }

        [Fact]
        public void One_big_blast_on_two_monsters_adds_the_multikill_gems_and_a_crate_pays_out_once()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                run.Until(() => game.ActiveMonsters.Count == 2, 120, "the two Tuffs come out");

                // Just out, the Tuffs stand 10 apart: a big bomb's blast (radius 5) between them
                // kills both, for their two gems each and 2 * 2 - 2 + 2 = 4 for the double kill.
                var tuffs = game.ActiveMonsters.ToList();
                game.AddObject(new BigBombExplosion(game, null, (tuffs[0].Centre + tuffs[1].Centre) / 2, 5f, 3));
                run.Until(() => tuffs[0].Dying && tuffs[1].Dying, 5, "both Tuffs die");
                Assert.Equal(2 + 2 + 4, Count<BonusGem>(game));

                run.NextLevelUntil("level0001_block");
                // Two basic blasts on the crate: only the first opens it.
                var crate = game.ActiveObjects.OfType<Crate>().Single();
                game.AddObject(new SmallExplosion(game, null, crate.Centre, 1.5f, 1));
                run.Frames(3);
                game.AddObject(new SmallExplosion(game, null, crate.Centre, 1.5f, 1));
                run.Frames(3);
                Assert.Equal(12, Count<BonusGem>(game));
            }
        }
    }

    public class BossTests
    {
        [Fact]
        public void In_a_paid_game_boss_1_is_a_GameBoss1_whose_kill_leads_after_the_delay_to_the_next_level_and_tier_2()
        {
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(1);
                run.NextLevelUntil("boss_1");
                Assert.IsType<GameBoss1>(run.Game.Map.gameMaster);
                Assert.False(run.Game.TrialLimitReached);

                Beat(run, "heres_da_flamah", 7 + 3, 10000);
                Assert.Equal(2, run.Game.UnlockedTier);
            }
        }

        [Fact]
        public void Bosses_2_3_and_4_die_into_YOU_WIN_a_reward_the_next_level_and_a_raised_unlocked_tier()
        {
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(2, 2);

                run.NextLevelUntil("boss_2");
                Beat(run, "sno_ramps2", 7 + 3, 10000);
                Assert.Equal(3, run.Game.UnlockedTier);

                run.NextLevelUntil("boss_3_d1");
                Beat(run, "the_cave", 7 + 3, 10000);
                Assert.Equal(4, run.Game.UnlockedTier);

                run.NextLevelUntil("boss_4_nobomb");
                Beat(run, "cross_fire", 10 + 4, 15000);
                Assert.Equal(5, run.Game.UnlockedTier);
                Assert.Equal("5-1", run.Game.mapManager.GetLevelString());
            }
        }

        [Fact]
        public void Boss_5_dies_into_a_WIN_score_then_the_outro_cartoon_and_the_title()
        {
            using (var run = new GameRun(paid: true))
            {
                var game = run.Game;
                run.StartStage(5, 5);
                run.NextLevelUntil("boss_5");
                run.Until(() => game.ActiveMonsters.OfType<Boss5>().Any(), 300, "boss 5 comes out of its bubble");

                // W is the game's own debug key that kills the last boss.
                run.Key(Keys.W);
                var entry = game.scoreTable.Entries.Single();
                Assert.Equal(game.Player.Score, entry.score);
                Assert.Equal("5-1", entry.startLevel);
                Assert.Equal("WIN!", entry.endLevel);

                run.Until(() => run.Phase is OuttroCartoon, 900, "the outro cartoon");
                for (int i = 0; i < 20 && !(run.Phase is TitlePhase); i++)
                    run.Press(Buttons.B);
                Assert.IsType<TitlePhase>(run.Phase);
            }
        }

        [Fact]
        public void Boss_1_shrugs_off_basic_blasts_takes_3_from_a_big_one_and_beating_it_never_lowers_the_tier()
        {
            using (var run = new GameRun(paid: true))
            {
                var game = run.Game;
                // A player who has already unlocked tier 3 plays stage 1 again.
                run.StartStage(1, 3);
                run.NextLevelUntil("boss_1");
                var boss = game.ActiveMonsters.OfType<Boss1>().Single();

                // Hits below 3 do nothing: a basic bomb's blast (1), a weak big blast (2).
                game.AddObject(new SmallExplosion(game, null, boss.Centre, 1.5f, 1));
                run.Frames(3);
                Assert.Equal(24, boss.Health);
                game.AddObject(new BigBombExplosion(game, null, boss.Centre, 1f, 2));
                run.Frames(3);
                Assert.Equal(24, boss.Health);
                // A big bomb's blast (3) does.
                game.AddObject(new BigBombExplosion(game, null, boss.Centre, 1f, 3));
                run.Frames(3);
                Assert.Equal(21, boss.Health);

                // What GameBoss1 calls once its results are over: the tier stays at 3.
                game.NextLevel();
                Assert.Equal(3, game.UnlockedTier);
            }
        }

        [Fact]
        public void A_run_from_1_1_that_beats_boss_5_is_scored_WINNEST()
        {
            using (var run = new GameRun(paid: true))
            {
                var game = run.Game;
                run.StartStage(1);
                // Through all the levels and bosses 1 to 4, which the tests above fight.
                run.NextLevelUntil("boss_5");
                run.Until(() => game.ActiveMonsters.OfType<Boss5>().Any(), 300, "boss 5 comes out of its bubble");
                run.Key(Keys.W);

                var entry = game.scoreTable.Entries.Single();
                Assert.Equal("1-1", entry.startLevel);
                Assert.Equal("WINNEST!!!", entry.endLevel);
            }
        }

        /// <summary>
        /// Kills the boss of the current boss level and follows its master to the next level. A
        /// real fight takes minutes: here one big-bomb blast carrying all the boss's health kills
        /// it through TakeDamage and OnKill, as its real blasts do. The results show at once, with
        /// the time and no-damage diamonds; 16 s later the bonus is paid and the next level loads.
        /// </summary>
        static void Beat(GameRun run, string nextMap, int diamonds, int bonus)
        {
            var game = run.Game;
            string bossMap = game.mapManager.currentMapFile;
            var boss = game.ActiveMonsters.Single(m => m.GetType().Name.StartsWith("Boss"));
            game.AddObject(new BigBombExplosion(game, null, boss.Centre, 1f, boss.Health));
            run.Until(() => ShowsResults(game.Map.gameMaster), 5, "YOU WIN on " + bossMap);
            Assert.True(boss.Dying);
            Assert.Equal(diamonds, game.ActiveObjects.OfType<SpecialGem>().Count());

            run.Frames(950);
            Assert.Equal(bossMap, game.mapManager.currentMapFile);
            int scoreBefore = 0;
            run.Until(() =>
            {
                if (game.mapManager.currentMapFile != bossMap)
                    return true;
                scoreBefore = game.Player.Score;
                return false;
            }, 100, "the level after " + bossMap);
            Assert.Equal(nextMap, game.mapManager.currentMapFile);
            Assert.Equal(scoreBefore + bonus, game.Player.Score);
        }

        // The results ("YOU WIN") are only drawn, so their flag is read.
        static bool ShowsResults(IGameMaster master)
        {
            var field = master.GetType().GetField("showResults", BindingFlags.NonPublic | BindingFlags.Instance);
            return (bool)field.GetValue(master);
        }
    }
}
