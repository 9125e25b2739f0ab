/*
 * Tests menus and progression rules. These are scores saved in one game and read back by the next,
 * the trial unlock and exit offers, tier and level counting through stage 3, health between
 * levels, and the bonus-round draw. Showing reads a private bool of the current TitlePhase by
 * reflection, so it needs the title to be the running phase.
 */
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explosive.Tests
{
    public class MenuAndRuleTests
    {
        static bool Showing(GameRun run, string what)
        {
            // Reads the field from run.Phase. If the phase is not a TitlePhase, GetValue throws.
            return (bool)typeof(TitlePhase).GetField(what, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Phase);
        }

        [Fact]
        public void A_lost_game_saves_its_score_and_a_new_game_reads_it_back_with_the_tier_and_shows_it_in_Hi_Scores()
        {
            // The first GameRun only loses a game. Its score reaches the second GameRun through
            // the saved scores.
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(3, 3);
                // Points take play to earn, so they are set; the game over is the player's own:
                // LeftShift+K loses the last life.
                run.Game.Player.Score = 1234;
                run.LoseAllLives();
            }

            using (var run = new GameRun(paid: true, keepScores: true))
            {
                // Until Enter opens the menu, no table is loaded and only tier 1 is open.
                Assert.Null(run.Game.scoreTable);
                Assert.Equal(1, run.Game.UnlockedTier);

                run.Key(Keys.Enter);
                // Opening the menu reads the save, which brings back tier 3, the tier of the lost
                // game.
                Assert.Equal(3, run.Game.UnlockedTier);
                var entry = Assert.Single(run.Game.scoreTable.Entries);
                // Name, score and levels as saved. Start and end are both 3-1, since that run
                // never left its first level.
                Assert.Equal(("Player", 1234L, "3-1", "3-1"), (entry.name, entry.score, entry.startLevel, entry.endLevel));

                run.Choose("Play");
                // With tier 3 open, the first three stage items are unlocked and locking starts at
                // index 3.
                Assert.Equal(3, run.Game.CurrentMenu.LockedItemsStartIndex);
                run.Key(Keys.Escape);

                Assert.Equal(new[] { "Play", "Hi Scores", "Credits", "Exit" }, GameRun.Items(run.Game.CurrentMenu));
                run.Choose("Hi Scores");
                // Hi Scores closes the menu and shows the table on the title screen. Escape later
                // restores Main and hides it.
                Assert.Null(run.Game.CurrentMenu);
                Assert.True(Showing(run, "showingScores"));
                run.Frames(30);
                run.Key(Keys.Escape);
                Assert.Equal("Main", GameRun.Title(run.Game.CurrentMenu));
                Assert.False(Showing(run, "showingScores"));
            }
        }

        [Fact]
        public void Unlock_Full_Game_tries_the_marketplace_again_after_sign_in_then_shows_the_error_menu_and_stays_in_trial()
        {
            using (var run = new GameRun())
            {
                run.Key(Keys.Enter);
                run.Choose("Unlock Full Game");
                // The unlock attempt ends on this error menu, and Retry ends there again.
                Assert.Equal("Cannot Complete operation", GameRun.Title(run.Game.CurrentMenu));
                Assert.Equal(new[] { "Retry", "Back To Main Menu" }, GameRun.Items(run.Game.CurrentMenu));

                run.Choose("Retry");
                Assert.Equal("Cannot Complete operation", GameRun.Title(run.Game.CurrentMenu));

                run.Choose("Back To Main Menu");
                Assert.Equal("Main", GameRun.Title(run.Game.CurrentMenu));
                // Item 1 of Main is still Unlock Full Game and the guide still reports trial mode,
                // so the failed attempt unlocked nothing.
                Assert.Equal("Unlock Full Game", GameRun.Items(run.Game.CurrentMenu)[1]);
                Assert.True(Guide.IsTrialMode);
            }
        }

        [Fact]
        public void Credits_go_back_with_Escape_and_Exit_Yes_in_trial_shows_the_last_offer_whose_A_quits()
        {
            using (var run = new GameRun())
            {
                run.Key(Keys.Enter);
                run.Choose("Credits");
                Assert.Null(run.Game.CurrentMenu);
                Assert.True(Showing(run, "showingCredits"));
                run.Frames(10);
                run.Key(Keys.Escape);
                Assert.Equal("Main", GameRun.Title(run.Game.CurrentMenu));
                Assert.False(Showing(run, "showingCredits"));

                run.Choose("Exit");
                Assert.Equal("Exit Game?", GameRun.Title(run.Game.CurrentMenu));
                run.Choose("Yes");
                // In trial, Yes to Exit shows LastOffer instead of exiting at once.
                Assert.IsType<LastOffer>(run.Phase);
                Assert.False(run.ExitRequested);

                // LastOffer reads the pad while it draws, and the harness draws one frame in ten.
                run.Pad.Hold(Buttons.A, true);
                // A is held rather than pressed, so it is still down when one of the drawn frames
                // within the 30 reads it.
                run.Until(() => run.ExitRequested, 30, "exit after A");
                run.Pad.Hold(Buttons.A, false);
            }
        }

        [Fact]
        public void Stage_3_starts_after_the_second_boss_levels_count_up_to_the_boss_and_a_boss_refills_health_where_a_level_gives_one_point()
        {
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(3, 3);
                var maps = run.Game.mapManager;
                // Stage 3 starts at sno_ramps2 with tier 3 and level 1, shown as 3-1, which also
                // becomes the starting level.
                Assert.Equal("sno_ramps2", maps.currentMapFile);
                Assert.Equal(3, maps.TierCount);
                Assert.Equal(1, maps.LevelCount);
                Assert.Equal("3-1", maps.GetLevelString());
                Assert.Equal("3-1", run.Game.Player.startingLevel);

                // Skipping levels by the game's own call; each one takes a player minutes.
                run.Game.NextLevel();
                run.Frames(1);
                // A bonus round keeps the level string of the level before it.
                Assert.StartsWith("bonus_", maps.currentMapFile);
                Assert.Equal("3-1", maps.GetLevelString());

                // The cat is hurt down to one point before each level.
                run.Game.Player.health = 1;
                run.Game.NextLevel();
                Assert.Equal("row", maps.currentMapFile);
                Assert.Equal("3-2", maps.GetLevelString());
                // Health goes in at 1 and comes out at 2: finishing a level adds one point.
                Assert.Equal(2, run.Game.Player.health);

                // Up to 20 more levels, each entered at health 1, until boss_3_d1. The bound stops
                // the loop if the boss never comes, and the assert that follows then fails.
                for (int i = 0; i < 20 && maps.currentMapFile != "boss_3_d1"; i++)
                {
                    run.Frames(1);
                    run.Game.Player.health = 1;
                    run.Game.NextLevel();
                }
                Assert.Equal("boss_3_d1", maps.currentMapFile);
                Assert.Equal("3-Boss", maps.GetLevelString());
                // Arriving at the boss refills health to maxHealth, unlike the single point a
                // normal level gives.
                Assert.Equal(run.Game.Player.maxHealth, run.Game.Player.health);

                run.Frames(1);
                run.Game.NextLevel();
                // After the third boss comes tier 4, starting at the_cave as 4-1.
                Assert.Equal("the_cave", maps.currentMapFile);
                Assert.Equal("4-1", maps.GetLevelString());
            }
        }

        [Fact]
        public void A_bonus_round_never_repeats_either_of_the_last_two()
        {
            using (var run = new GameRun(paid: true))
            {
                run.StartStage(3, 3);
                var maps = run.Game.mapManager;
                // The empty strings never match a bonus map name, so the first two draws pass
                // trivially.
                string last = "", secondLast = "";
                // Draws from the tier-1 deck of five (half the time the ten of tier 0).
                for (int i = 0; i < 60; i++)
                {
                    // Each draw must differ from both of the two maps before it. Sixty draws give
                    // the rule many chances to fail.
                    maps.PlayBonusMinigame(1);
                    run.Frames(1);
                    Assert.StartsWith("bonus_", maps.currentMapFile);
                    Assert.NotEqual(last, maps.currentMapFile);
                    Assert.NotEqual(secondLast, maps.currentMapFile);
                    secondLast = last;
                    last = maps.currentMapFile;
                }
            }
        }
    }
}
