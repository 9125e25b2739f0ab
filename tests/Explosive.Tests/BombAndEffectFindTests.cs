/*
 * Checks how a sparkle star fades. It adds a Sparkles effect at the player and finds the one new
 * StarObject by comparing active objects before and after. It then reads the star's private
 * lifeTime by reflection, runs frames until less than 0.375 s is left, and compares the scale with
 * full × left / 0.75.
 */
using System.Linq;
using System.Reflection;
using Explosive.Effects;
using Xunit;

namespace Explosive.Tests
{
    public class BombAndEffectFindTests
    {
        [Fact]
        public void A_fading_sparkle_star_shrinks_linearly_to_half_its_size_with_a_quarter_of_its_life_left()
        {
            using (var run = new GameRun())
            {
                var game = run.Game;
                run.StartStage(1);
                var before = game.ActiveObjects.ToList();
                game.AddEffect(new Sparkles(game, game.Player.Centre, 1, 1f));
                run.Frames(1);
                GameObject star = game.ActiveObjects.Except(before).OfType<Stars.StarObject>().Single();
                float full = star.Scale;
                // lifeTime is private, so it is read by reflection; renaming the field breaks this
                // lookup.
                var life = typeof(Stars.StarObject).GetField("lifeTime", BindingFlags.NonPublic | BindingFlags.Instance);
                // Sparkle stars live 1.5 s; the scale is full * left / 0.75 over the last half.
                run.Until(() => (float)life.GetValue(star) < 0.375f, 90, "a quarter of the star's life left");
                // At exactly 0.375 s left the formula gives full × 0.5. The check runs on the
                // first frame below that, to three decimal places.
                Assert.Equal(full * (float)life.GetValue(star) / 0.75f, star.Scale, 3);
            }
        }
    }
}
