/*
 * Drives a whole game run through frames and simulated keys. It checks that the title phase starts
 * a demo replay with no menu open, that Enter opens the trial main menu, and that Escape closes
 * it.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explosive.Tests
{
    public class StartTests
    {
        [Fact]
        public void The_title_comes_up_with_a_demo_and_Enter_opens_the_trial_main_menu()
        {
            using (var run = new GameRun())
            {
                // Thirty frames are enough for the title phase to have started a demo replay.
                run.Frames(30);
                Assert.IsType<TitlePhase>(run.Phase);
                Assert.NotNull(run.Game.currentDemo);
                Assert.True(run.Game.ReplayingDemo);
                Assert.Null(run.Game.CurrentMenu);

                run.Key(Keys.Enter);
                Assert.Equal("Main", GameRun.Title(run.Game.CurrentMenu));
                Assert.Equal(new[] { "Play", "Unlock Full Game", "Credits", "Exit" }, GameRun.Items(run.Game.CurrentMenu));

                run.Key(Keys.Escape);
                Assert.Null(run.Game.CurrentMenu);
            }
        }
    }
}
