/*
 * Plays the game through pad and keyboard input, the way a player would. It covers the stage 1
 * intro, stage selection in trial and paid games, walking, jumping and bomb throwing up to the
 * level exit, and the win, miss and timeout of the bonus rounds. It also covers the pause, music,
 * slow-motion and debug keys. PlayOneFrame is a small scripted player that sets pad buttons from
 * what it sees, then steps one frame. EnterBonus skips to a chosen bonus layout so that throws
 * land predictably, and Round reads the bonus game's private phase.
 */
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace Explosive.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// One frame of a simple player in level 1-1: walk right and jump onto the block; stop
        /// and throw (on even frames, so B is pressed afresh) while a monster is less than 6
        /// units ahead and none of our bombs is out.
        /// </summary>
        static void PlayOneFrame(GameRun run, int frame)
        {
            var p = run.Game.Player;
            // A target is a monster that is not dying and lies to the right by less than 6 units.
            // With the cat at x 10, a monster at 14 counts; one at 16 or at 9 does not.
            bool target = run.Game.ActiveMonsters.Any(m => !m.Dying && m.Centre.X > p.Centre.X && m.Centre.X - p.Centre.X < 6);
            // Any Bomb in play holds back the next throw, so only one script bomb is out at a
            // time.
            bool bombOut = run.Game.ActiveObjects.OfType<Bomb>().Any();
            // Walks right only while there is no target, so the cat stands still to throw.
            run.Pad.Hold(Buttons.DPadRight, !target);
            // A is held only on the ground with x strictly between 8 and 9, the one strip where
            // the script jumps.
            run.Pad.Hold(Buttons.A, p.OnGround && p.Centre.X > 8 && p.Centre.X < 9);
            run.Pad.Hold(Buttons.B, target && !bombOut && frame % 2 == 0);
            run.Frames(1);
        }

        /// <summary>Go, Win or Fail: the private phase of the bonus round being played.</summary>
        static string Round(GameRun run)
        {
            object master = run.Game.Map.gameMaster;
            // The phase field is declared on BonusMinigame, so the lookup works for every bonus
            // game type. The value is compared through its ToString text.
            return typeof(BonusMinigame).GetField("phase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(master).ToString();
        }

        /// <summary>
        /// Leaves the level for its bonus round as the exit does (game.NextLevel), then loads the
        /// named layout in place of the random draw, so the throws below are known to land.
        /// </summary>
        static void EnterBonus(GameRun run, string layout)
        {
            run.Game.NextLevel();
            Assert.StartsWith("bonus_", run.Game.mapManager.currentMapFile);
            // Replaces the randomly drawn bonus map with the named one. Ten frames then run before
            // the caller acts.
            run.Game.mapManager.LoadMap(layout);
            run.Frames(10);
        }

        static string MapName(GameRun run)
        {
            return run.Game.mapManager.currentMapFile;
        }

        [Fact]
        public void Stage_1_runs_the_six_picture_intro_then_the_help_note_then_level_1_1_with_its_hud()
        {
            using (var run = new GameRun())
            {
                // Enter opens Main, Play opens Select Stage, and Stage 1 starts the intro cartoon
                // instead of a demo.
                run.Key(Keys.Enter);
                run.Choose("Play");
                Assert.Equal("Select Stage", GameRun.Title(run.Game.CurrentMenu));
                run.Choose("Stage 1");
                var intro = Assert.IsType<IntroCartoon>(run.Phase);
                Assert.False(run.Game.ReplayingDemo);

                // A shows the next of the six pictures; A on the sixth ends the cartoon.
                run.Frames(20);
                // Five presses move from picture 1 to picture 6, and Done must stay false after
                // each one.
                for (int picture = 1; picture < 6; picture++)
                {
                    run.Press(Buttons.A);
                    Assert.False(intro.Done, "ended at picture " + picture);
                }
                run.Press(Buttons.A);
                Assert.True(intro.Done);
                run.Until(() => run.Phase is HelpCartoon, 30, "the help note");

                // The note ignores B for its first second, then B skips it.
                var help = (HelpCartoon)run.Phase;
                run.Frames(20);
                // B at 20 frames falls inside the first second, so the note ignores it.
                run.Press(Buttons.B);
                Assert.False(help.Done);
                // UnskippableTime counts down; once it reaches 0, B is taken.
                run.Until(() => help.UnskippableTime <= 0, 90, "the help note taking input");
                run.Press(Buttons.B);
                Assert.True(help.Done);
                run.Until(() => run.Phase is PlayPhase, 30, "play");

                var player = run.Game.Player;
                Assert.Equal("1-1_tuff_start_new", MapName(run));
                Assert.IsType<GameSweep>(run.Game.Map.gameMaster);
                Assert.Contains(player, run.Game.ActiveObjects);
                // A started stage is real play, so no demo is attached.
                Assert.Null(run.Game.currentDemo);
                // What the HUD shows: level, score, lives and hearts.
                Assert.True(((GamePhase)run.Phase).ShowBasicHud);
                Assert.Equal("1-1", run.Game.mapManager.GetLevelString());
                Assert.Equal("1-1", player.startingLevel);
                // A new game starts at 0 points, 3 lives and 3 health.
                Assert.Equal(0, player.Score);
                Assert.Equal(3, player.Lives);
                Assert.Equal(3, player.health);
            }
        }

        [Fact]
        public void Trial_opens_only_stage_1_and_paid_tier_3_opens_stages_1_to_3_with_stage_2_at_heres_da_flamah()
        {
            using (var run = new GameRun())
            {
                run.Key(Keys.Enter);
                run.Choose("Play");
                // In trial only Stage 1 is open (locking starts at index 1), so Down stays on item
                // 0.
                run.Key(Keys.Down);
                Assert.Equal(0, run.Game.CurrentMenu.HilitedItem);
                Assert.Equal(1, run.Game.CurrentMenu.LockedItemsStartIndex);
            }

            using (var run = new GameRun(paid: true))
            {
                // As after beating the first two bosses.
                run.Game.UnlockedTier = 3;
                run.Key(Keys.Enter);
                run.Choose("Play");
                // With tier 3 open, four Downs from item 0 stop at item 2, the last open stage: 0,
                // 1, 2, 2, 2.
                for (int i = 0; i < 4; i++)
                    run.Key(Keys.Down);
                Assert.Equal(2, run.Game.CurrentMenu.HilitedItem);

                run.Choose("Stage 2");
                Assert.IsType<PlayPhase>(run.Phase);
                // Stage 2 starts at heres_da_flamah as level 2-1 in tier 2.
                Assert.Equal("heres_da_flamah", MapName(run));
                Assert.Equal("2-1", run.Game.Player.startingLevel);
                Assert.Equal(2, run.Game.mapManager.TierCount);
            }
        }

        [Fact]
        public void The_pad_walks_jumps_and_throws_a_bomb_that_kills_a_monster_and_the_exit_fades_to_a_bonus_round()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                var player = run.Game.Player;

                // Twenty frames of right move the cat past x 4. Ten frames of A then lift it off
                // the ground above y 3.
                run.Pad.Hold(Buttons.DPadRight, true);
                run.Frames(20);
                Assert.True(player.Centre.X > 4, "the pad moves the cat");
                run.Pad.Hold(Buttons.A, true);
                run.Frames(10);
                run.Pad.Hold(Buttons.A, false);
                Assert.False(player.OnGround);
                Assert.True(player.Centre.Y > 3, "A jumps");

                // frame carries on through both loops, so the even-frame throw rhythm continues.
                // The script gets up to 900 frames for the first kill and 1800 in all to reach the
                // exit.
                int frame = 0;
                for (; frame < 900 && player.Score == 0; frame++)
                    PlayOneFrame(run, frame);
                Assert.True(player.Score > 0, "no monster killed");
                // The score rises as soon as the kill starts, while the monster is still listed as
                // dying.
                Assert.Contains(run.Game.ActiveMonsters, m => m.Dying);

                for (; frame < 1800 && !run.Game.LockObjects; frame++)
                    PlayOneFrame(run, frame);
                // At the exit the world stands still while the screen fades.
                Assert.True(run.Game.LockObjects, "the exit never reached");
                Assert.Equal("1-1_tuff_start_new", MapName(run));
                // Within 30 frames the fade ends, a bonus map replaces the level, and objects move
                // again.
                run.Until(() => MapName(run) != "1-1_tuff_start_new", 30, "the next entry after the fade");
                Assert.StartsWith("bonus_", MapName(run));
                Assert.IsAssignableFrom<BonusMinigame>(run.Game.Map.gameMaster);
                Assert.False(run.Game.LockObjects);
            }
        }

        [Fact]
        public void A_bomb_on_the_target_pays_the_bonus_and_a_miss_or_the_timer_pays_none_each_going_on_to_the_next_level()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                var player = run.Game.Player;

                EnterBonus(run, "bonus_bomb_0");
                Assert.IsType<PlaceBombGame>(run.Game.Map.gameMaster);
                // A standing throw lands on the target.
                run.Press(Buttons.B);
                run.Until(() => Round(run) == "Win", 60, "the bomb on the target");
                // A win pays 2000 points.
                Assert.Equal(2000, player.Score);
                // Each bonus round leads to the next level in order: minimaze here, then level2
                // and little_bubble after the next two rounds.
                run.Until(() => MapName(run) == "minimaze", 300, "the level after the bonus");
                Assert.IsType<GameSweep>(run.Game.Map.gameMaster);

                // Thrown to the left, away from the target.
                EnterBonus(run, "bonus_bomb_0");
                run.Pad.Hold(Buttons.DPadLeft, true);
                run.Frames(8);
                run.Press(Buttons.B);
                run.Pad.Hold(Buttons.DPadLeft, false);
                // Any phase other than Go ends the wait, and that phase must be Fail.
                run.Until(() => Round(run) != "Go", 120, "the miss");
                Assert.Equal("Fail", Round(run));
                // With the one attempt used, the HUD shows NO BONUS.
                Assert.Equal(1, player.BonusAttempts);
                run.Until(() => MapName(run) == "level2", 200, "the level after the missed bonus");
                // The score stays at 2000, since a miss pays nothing.
                Assert.Equal(2000, player.Score);

                // No throw at all: the round fails when its 10 s run out (600 frames, 10 of them
                // in EnterBonus).
                EnterBonus(run, "bonus_bomb_0");
                // 580 frames plus the 10 in EnterBonus make 590, still inside the 600, so the
                // round is still Go. The timeout must follow within 60 more frames.
                run.Frames(580);
                Assert.Equal("Go", Round(run));
                run.Until(() => Round(run) == "Fail", 60, "the timeout");
                run.Until(() => MapName(run) == "little_bubble", 200, "the level after the timed-out bonus");
                Assert.Equal(2000, player.Score);
            }
        }

        [Fact]
        public void The_big_bomb_on_the_target_by_throw_or_carry_pays_the_bonus_and_a_single_miss_pays_none()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                var player = run.Game.Player;

                // A standing throw hits the big bomb on its pedestal and blows it onto the target.
                EnterBonus(run, "bonus_bb_0");
                Assert.IsType<PlaceBigBombGame>(run.Game.Map.gameMaster);
                run.Press(Buttons.B);
                run.Until(() => Round(run) == "Win", 90, "the big bomb on the target");
                // The same 2000 points as the small bomb's target.
                Assert.Equal(2000, player.Score);
                run.Until(() => MapName(run) == "minimaze", 300, "the level after the bonus");

                // Jump onto the pedestal, grab the big bomb and carry it through the target.
                EnterBonus(run, "bonus_bb_0");
                // Right is held until x passes 4 at the pedestal. A there grabs the big bomb, and
                // keeping right carries it onto the target.
                run.Pad.Hold(Buttons.DPadRight, true);
                run.Until(() => player.Centre.X > 4, 30, "at the pedestal");
                run.Press(Buttons.A);
                run.Until(() => player.carriedObject is BigBomb, 30, "the big bomb grabbed");
                run.Until(() => Round(run) == "Win", 60, "the big bomb carried onto the target");
                run.Pad.Hold(Buttons.DPadRight, false);
                // The second win takes the score from 2000 to 4000.
                Assert.Equal(4000, player.Score);
                run.Until(() => MapName(run) == "level2", 300, "the level after the bonus");

                // One small bomb only, and thrown away from the big one it fails.
                EnterBonus(run, "bonus_bb_0");
                run.Pad.Hold(Buttons.DPadLeft, true);
                run.Frames(8);
                run.Press(Buttons.B);
                run.Pad.Hold(Buttons.DPadLeft, false);
                // Pressed again once reloaded (0.4 s), before the first goes off (1.5 s).
                run.Frames(30);
                run.Press(Buttons.B);
                // The second press added no bomb, so only the first is in play.
                Assert.Single(run.Game.ActiveObjects.OfType<Bomb>());
                // The limit runs past the first bomb's 1.5 s fuse, after which the round must have
                // failed.
                run.Until(() => Round(run) != "Go", 150, "the miss");
                Assert.Equal("Fail", Round(run));
                run.Until(() => MapName(run) == "little_bubble", 200, "the level after the missed bonus");
                Assert.Equal(4000, player.Score);
            }
        }

        [Fact]
        public void Escape_or_start_pauses_with_resume_and_leave_game_and_leaving_returns_to_the_title()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                var player = run.Game.Player;

                // Escape pauses and opens the pause menu titled Main. Pad input during the pause
                // leaves the cat where it was.
                run.Key(Keys.Escape);
                Assert.True(run.Game.PauseMode);
                Assert.Equal("Main", GameRun.Title(run.Game.CurrentMenu));
                Assert.Equal(new[] { "Resume", "Leave Game" }, GameRun.Items(run.Game.CurrentMenu));
                float x = player.Centre.X;
                run.Pad.Hold(Buttons.DPadRight, true);
                run.Frames(10);
                run.Pad.Hold(Buttons.DPadRight, false);
                Assert.Equal(x, player.Centre.X);

                run.Choose("Resume");
                Assert.False(run.Game.PauseMode);
                Assert.Null(run.Game.CurrentMenu);

                // Start toggles the pause: a second Start resumes and closes the menu.
                run.Press(Buttons.Start);
                Assert.True(run.Game.PauseMode);
                Assert.Equal("Main", GameRun.Title(run.Game.CurrentMenu));
                run.Press(Buttons.Start);
                Assert.False(run.Game.PauseMode);
                Assert.Null(run.Game.CurrentMenu);

                // Leave Game asks for confirmation. Yes goes straight to the title and clears the
                // pause.
                run.Press(Buttons.Start);
                run.Choose("Leave Game");
                Assert.Equal("Leave current game?", GameRun.Title(run.Game.CurrentMenu));
                Assert.Equal(new[] { "Yes", "No" }, GameRun.Items(run.Game.CurrentMenu));
                run.Choose("Yes");
                Assert.IsType<TitlePhase>(run.Phase);
                Assert.False(run.Game.PauseMode);
            }
        }

        [Fact]
        public void P_pauses_and_resumes_M_stops_and_restarts_the_music_and_Q_updates_the_world_once_in_ten_frames()
        {
            using (var run = new GameRun(music: true))
            {
                run.StartStage(1);
                var player = run.Game.Player;
                run.Pad.Hold(Buttons.DPadRight, true);
                run.Frames(5);

                // P pauses without opening a menu, and the held right button moves nothing for 10
                // frames.
                run.Key(Keys.P);
                Assert.True(run.Game.PauseMode);
                Assert.Null(run.Game.CurrentMenu);
                float x = player.Centre.X;
                run.Frames(10);
                Assert.Equal(x, player.Centre.X);
                run.Key(Keys.P);
                Assert.False(run.Game.PauseMode);
                // After P again, two frames are enough for the cat to move on.
                run.Frames(2);
                Assert.True(player.Centre.X > x);

                // P does not lift the pause of the pause menu.
                run.Key(Keys.Escape);
                run.Key(Keys.P);
                Assert.True(run.Game.PauseMode);
                run.Choose("Resume");

                // M stops the playing track, and a second M starts it again.
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                run.Key(Keys.M);
                Assert.Equal(MediaState.Stopped, MediaPlayer.State);
                run.Key(Keys.M);
                Assert.Equal(MediaState.Playing, MediaPlayer.State);

                // After Q, the world updates once in ten frames. With right still held, 30 frames
                // give exactly 3 position changes.
                run.Key(Keys.Q);
                int moves = 0;
                for (int i = 0; i < 30; i++)
                {
                    x = player.Centre.X;
                    run.Frames(1);
                    if (player.Centre.X != x)
                        moves++;
                }
                Assert.Equal(3, moves);
                run.Pad.Hold(Buttons.DPadRight, false);
            }
        }

        [Fact]
        public void Debug_keys_Y_drops_a_big_bomb_2_gives_blue_bombs_H_refills_health_and_K_costs_a_life()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                var player = run.Game.Player;

                // Key 2 switches the bomb set to blue. A B throw then puts exactly one BlueBomb in
                // play, and the wait lets it clear before the big bombs are dropped.
                run.Key(Keys.D2);
                Assert.Equal(Player.BombType.BlueBomb, player.bombSet);
                run.Press(Buttons.B);
                Assert.Single(run.Game.ActiveObjects.OfType<BlueBomb>());
                run.Until(() => !run.Game.ActiveObjects.OfType<Bomb>().Any(), 120, "the blue bomb gone");

                // Y drops a BigBomb, and Y with LeftShift drops a BigBombMega.
                run.Key(Keys.Y);
                var big = Assert.Single(run.Game.ActiveObjects.OfType<BigBomb>());
                Assert.IsType<BigBomb>(big);
                run.KeyDown(Keys.LeftShift);
                run.Key(Keys.Y);
                run.KeyUp(Keys.LeftShift);
                Assert.Single(run.Game.ActiveObjects.OfType<BigBombMega>());

                // Hurt as by a monster's touch, through the game's own TakeDamage.
                player.TakeDamage(null, 1);
                // The hit takes health from 3 to 2, and H refills it to 3.
                Assert.Equal(2, player.health);
                run.Key(Keys.H);
                Assert.Equal(3, player.health);

                // Being hurt left the cat invulnerable for 3 s, which K respects.
                run.Until(() => !player.IsInvulnerable(), 200, "the end of invulnerability");
                // K kills the cat once invulnerability is over. When the death has played out, the
                // next life begins with 2 lives left and no game over.
                run.Key(Keys.K);
                Assert.True(player.Dying);
                run.Until(() => !player.Dying, 300, "the next life");
                Assert.Equal(2, player.Lives);
                Assert.False(run.Game.GameOver);
            }
        }
    }
}
