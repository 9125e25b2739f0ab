/*
 * Drives the whole game through the GameRun harness to check flows that span many frames. These
 * are demo rotation behind the title, caching and loading of every level file, the trial stop at
 * boss 1, continuing after game over, the E-key editor freeze and the Volcano monster. Each test
 * starts a stage, steps frames or presses keys and buttons, then reads public state, using
 * reflection where a field is private. Until takes a condition, a frame limit and a label naming
 * what is awaited.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Explosive.Monsters;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explosive.Tests
{
    public class DemoTests
    {
        [Fact]
        public void The_title_plays_a_demo_on_its_level_and_moves_on_to_the_next_when_it_ends()
        {
            using (var run = new GameRun())
            {
                // Two frames are enough for the title to be up and already replaying its first
                // demo.
                run.Frames(2);
                Assert.IsType<TitlePhase>(run.Phase);
                // Kept so the test can check later that the following demo is a different object
                // and that this one reports Ended.
                Demo first = run.Game.currentDemo;
                Assert.NotNull(first);
                Assert.True(run.Game.ReplayingDemo);
                // The first demo plays 1-1_tuff_start_new.
                Assert.Equal("pattern_1-1", run.Game.Map.patternName);

                // The first demo's runs add up to 493 ticks, so the 700-frame limit leaves room
                // past its end.
                run.Until(() => run.Game.currentDemo != first, 700, "the next demo");
                // The finished demo is marked Ended, yet replaying goes on and the phase is still
                // the title. The switch to the next demo happens inside TitlePhase.
                Assert.True(first.Ended);
                Assert.True(run.Game.ReplayingDemo);
                Assert.IsType<TitlePhase>(run.Phase);
                // The second demo plays minimaze.
                Assert.Equal("pattern_1-2", run.Game.Map.patternName);
            }
        }
    }

    public class LevelTests
    {
        /// <summary>
        /// Maps a level file name to the game master it should build. The checks run in order, so
        /// boss_ names go to their boss class and the two bonus prefixes to their own games. Every
        /// other file, for example 1-1_tuff_start_new, falls through to GameSweep.
        /// </summary>
        static Type MasterFor(string level)
        {
            if (level.StartsWith("boss_1")) return typeof(GameBoss1);
            if (level.StartsWith("boss_2")) return typeof(GameBoss2);
            if (level.StartsWith("boss_3")) return typeof(GameBoss3);
            if (level.StartsWith("boss_4")) return typeof(GameBoss4);
            if (level.StartsWith("boss_5")) return typeof(GameBoss5);
            if (level.StartsWith("bonus_bomb")) return typeof(PlaceBombGame);
            if (level.StartsWith("bonus_bb")) return typeof(PlaceBigBombGame);
            return typeof(GameSweep);
        }

        [Fact]
        public void All_76_level_files_are_cached_at_start_up_and_each_builds_its_map_and_game_master()
        {
            using (var run = new GameRun())
            {
                // Lists the .lvl files copied beside the test binaries and sorts them by name, so
                // the comparison with the cache keys does not depend on order.
                var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Content", "Levels"), "*.lvl")
                    .Select(Path.GetFileNameWithoutExtension).OrderBy(n => n).ToArray();
                Assert.Equal(76, files.Length);
                // The cache must hold exactly these names, with none missing and none extra.
                Assert.Equal(files, run.Game.mapManager.CachedLevels.Keys.OrderBy(n => n).ToArray());

                // All levels are started one after another in the same game. One frame after each
                // start runs the newly built map once before the next level replaces it.
                foreach (string level in files)
                {
                    run.Game.StartGame(level, null, true);
                    // On failure the message names the level and the master type it actually got.
                    Assert.True(MasterFor(level) == run.Game.Map.gameMaster.GetType(), level + " has " + run.Game.Map.gameMaster.GetType().Name);
                    run.Frames(1);
                }
            }
        }

        /// <summary>
        /// Feeds a raw token list to a new Map3D as if it were a cached level named rules. It
        /// returns the InvalidOperationException that must be thrown; if nothing is thrown,
        /// Assert.Throws fails the test.
        /// </summary>
        static Exception Load(GameRun run, params string[] tokens)
        {
            return Assert.Throws<InvalidOperationException>(() => new Map3D(run.Game).LoadFromCache("rules", tokens));
        }

        [Fact]
        public void A_level_with_an_unknown_backdrop_a_bad_monster_tag_or_an_unknown_monster_type_fails_to_load()
        {
            using (var run = new GameRun())
            {
                // A map block holding only a backdrop whose name is not known.
                Assert.Equal("Unknown backdrop.", Load(run, "@map:", "@backdrop", "Moon", "@end-map").Message);
                // The monster block is otherwise well formed, so the tag check is what rejects it.
                Assert.Equal("Invalid monster tag", Load(run, "@map:", "@monster:", "@type", "Tuff", "@speed", "2", "@end-monster", "@end-map").Message);
                // This level has a pattern and one element, so loading gets as far as the monster
                // block. The element's @points: starts with the count 4, followed by four x, y
                // pairs. Only the unknown type Dragon fails.
                Assert.Equal("Unknown object object 'Dragon'", Load(run, "@map:", "@pattern", "pattern_1-1",
                    "@element:", "@points:", "4", "0", "0", "10", "0", "10", "1", "0", "1", "@end-points", "@end-element",
                    "@monster:", "@type", "Dragon", "@position", "2", "2", "@end-monster", "@end-map").Message);
            }
        }
    }

    public class TrialTests
    {
        /// <summary>
        /// Skips through tier 1 with the game's own NextLevel (a player takes many minutes) to
        /// the bonus round after "up", then finishes it: the next map is boss_1.
        /// </summary>
        static void FinishLastLevelBeforeBoss1(GameRun run)
        {
            // Stops with "up" as the current map. The following NextLevel leaves it for its bonus
            // round.
            run.NextLevelUntil("up");
            run.Game.NextLevel();
            Assert.StartsWith("bonus_", run.Game.mapManager.currentMapFile);
            // Frames run between the two NextLevel calls, so the bonus map has been updated before
            // it is left.
            run.Frames(2);
            run.Game.NextLevel();
            Assert.Equal("boss_1", run.Game.mapManager.currentMapFile);
            Assert.IsType<GameBoss1>(run.Game.Map.gameMaster);
        }

        [Fact]
        public void In_trial_boss_1_waits_paused_under_the_trial_limit_and_pad_B_returns_to_the_title_but_a_paid_game_fights_on()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                FinishLastLevelBeforeBoss1(run);
                // Within two frames of reaching boss 1, a trial game flags the limit and pauses
                // itself.
                run.Frames(2);
                Assert.True(run.Game.TrialLimitReached);
                Assert.True(run.Game.PauseMode);

                // Pad B leaves for the title, and both flags are cleared on the way.
                run.Press(Buttons.B);
                run.Until(() => run.Phase is TitlePhase, 120, "the title");
                Assert.False(run.Game.TrialLimitReached);
                Assert.False(run.Game.PauseMode);
            }

            // The same route in a paid game: no limit and no pause, and 30 frames later play is
            // still on boss_1.
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(1);
                FinishLastLevelBeforeBoss1(run);
                Assert.False(run.Game.TrialLimitReached);
                run.Frames(30);
                Assert.False(run.Game.PauseMode);
                Assert.IsType<PlayPhase>(run.Phase);
                Assert.Equal("boss_1", run.Game.mapManager.currentMapFile);
            }
        }
    }

    public class ContinueTests
    {
        [Fact]
        public void Continuing_after_the_last_life_reloads_the_same_map_and_the_score_is_in_the_table()
        {
            using (var run = new GameRun(paid: true))
            {
                // Stage 2 starts at heres_da_flamah, the level shown as 2-1.
                run.StartStage(2, 2);
                Assert.Equal("heres_da_flamah", run.Game.mapManager.currentMapFile);
                // The score is set directly rather than earned. The asserts below read it back
                // from the score table.
                run.Game.Player.Score = 9876543;
                Map3D lost = run.Game.Map;

                // Losing the last life writes the entry at lastIndex. Its start and end are both
                // 2-1, since the run never left its first level.
                run.LoseAllLives();
                var entry = run.Game.scoreTable.Entries[run.Game.scoreTable.lastIndex];
                Assert.Equal(9876543, entry.score);
                Assert.Equal("2-1", entry.startLevel);
                Assert.Equal("2-1", entry.endLevel);

                // A at game over continues: a new Map3D is built for the same level, and the
                // player is back among the active objects.
                run.Press(Buttons.A);
                Assert.False(run.Game.GameOver);
                Assert.IsType<PlayPhase>(run.Phase);
                Assert.NotSame(lost, run.Game.Map);
                // heres_da_flamah's own pattern.
                Assert.Equal("pattern_2-1", run.Game.Map.patternName);
                Assert.Contains(run.Game.Player, run.Game.ActiveObjects);
            }
        }

        [Fact]
        public void In_trial_pad_B_at_game_over_returns_to_the_title()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                run.LoseAllLives();

                // In trial, B at game over leads back to the title and clears GameOver.
                run.Press(Buttons.B);
                run.Until(() => run.Phase is TitlePhase, 120, "the title");
                Assert.False(run.Game.GameOver);
            }
        }

        [Fact]
        public void A_second_run_in_the_same_session_records_its_own_starting_level()
        {
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(1);
                // Two levels and their bonus rounds, skipped with the game's own NextLevel.
                for (int i = 0; i < 4; i++)
                    run.Game.NextLevel();
                Assert.Equal("1-3", run.Game.mapManager.GetLevelString());

                // Leaves through the pause menu's Leave Game and its Yes confirmation.
                run.Key(Keys.Escape);
                run.Choose("Leave Game");
                run.Choose("Yes");
                run.Until(() => run.Phase is TitlePhase, 10, "the title");

                // startingLevel must come from this new run (2-1) rather than stay at the first
                // run's 1-1.
                run.StartStage(2, 2);
                Assert.Equal("2-1", run.Game.Player.startingLevel);
            }
        }
    }

    public class EditorTests
    {
        /// <summary>
        /// Reads Map3D's private quadTree by reflection. The value is compared by reference to tell
        /// whether it was rebuilt.
        /// </summary>
        static object QuadTreeOf(Map3D map)
        {
            return typeof(Map3D).GetField("quadTree", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
        }

        [Fact]
        public void The_E_key_stops_the_world_for_the_editor_and_again_goes_back_to_play_on_the_same_map()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                run.Frames(60);
                Map3D map = run.Game.Map;

                run.Key(Keys.E);
                Assert.True(run.Game.editorActive);
                object tree = QuadTreeOf(map);
                // Monster centres at the moment the editor opened. NotEmpty makes sure the freeze
                // check has something to compare.
                var frozen = run.Game.ActiveMonsters.Select(m => m.Centre).ToArray();
                Assert.NotEmpty(frozen);
                run.Frames(30);
                // Thirty frames later, with the editor open, no monster has moved.
                Assert.Equal(frozen, run.Game.ActiveMonsters.Select(m => m.Centre).ToArray());

                run.Key(Keys.E);
                Assert.False(run.Game.editorActive);
                // EndEdit rebuilt the map's space partitioning.
                Assert.NotSame(tree, QuadTreeOf(map));
                // Back in play on the same map, the monsters move again within 30 frames.
                run.Frames(30);
                Assert.Same(map, run.Game.Map);
                Assert.IsType<PlayPhase>(run.Phase);
                Assert.NotEqual(frozen, run.Game.ActiveMonsters.Select(m => m.Centre).ToArray());
            }
        }
    }

    public class VolcanoTests
    {
        [Fact]
        public void A_Volcano_lobs_big_fireballs_and_dies_from_a_hit_like_other_monsters()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                // volcano_stairs is deep in tier 3; the game's own loader goes there at once.
                run.Game.mapManager.LoadMap("volcano_stairs");
                // Both volcanos must spawn within 60 frames, and then either one must fire a
                // FireBallBig within 300.
                run.Until(() => run.Game.ActiveMonsters.OfType<Volcano>().Count() == 2, 60, "both volcanos spawned");
                run.Until(() => run.Game.ActiveObjects.OfType<FireBallBig>().Any(), 300, "a big fireball");

                // The hit a bomb's explosion deals.
                Volcano volcano = run.Game.ActiveMonsters.OfType<Volcano>().First();
                int score = run.Game.Player.Score;
                // One point of damage, credited to the player.
                volcano.TakeDamage(run.Game.Player, 1, true);
                Assert.True(volcano.Dying);
                // The kill pays 300 points at once, while the volcano is still listed as dying.
                // The next Until waits for it to leave the list.
                Assert.Equal(score + 300, run.Game.Player.Score);
                run.Until(() => !run.Game.ActiveMonsters.Contains(volcano), 300, "the volcano falls away");
            }
        }
    }
}
