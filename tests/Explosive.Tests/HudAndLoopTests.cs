/*
 * Checks HUD drawing and the frame loop's recovery. It covers a combo banner that pays out gems,
 * text and digits drawn at half resolution and measured from rendered pixels, and drawing that
 * resumes after an effect throws. Covered renders one draw call off-screen and reduces it to the
 * first and last column holding any pixel with alpha.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Effect = Explosive.Effects.Effect;
using Xunit;

namespace Explosive.Tests
{
    public class HudAndLoopTests
    {
        [Fact]
        public void A_SupaLoud_combo_banner_shows_then_pays_out_its_gems()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                // Counts the gems already present, so only the ones the banner adds are measured.
                // At least 4 more must appear within 60 frames.
                int gems = run.Game.ActiveObjects.OfType<BonusGem>().Count();
                run.Game.AddEffect(new ComboNotifier(run.Game, run.Game.Player.Centre, ComboNotifier.Type.SupaLoud, 4));
                run.Frames(60);
                Assert.True(run.Game.ActiveObjects.OfType<BonusGem>().Count() >= gems + 4);
            }
        }

        /// <summary>The first and last column that the drawing covers, on a 960x540 target.</summary>
        static Tuple<int, int> Covered(GraphicsDevice device, Action<SpriteBatch> draw)
        {
            using (var target = new RenderTarget2D(device, 960, 540))
            using (var batch = new SpriteBatch(device))
            {
                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                batch.Begin();
                draw(batch);
                batch.End();
                device.SetRenderTarget(null);
                // Pixel i lies in column i % 960, and any alpha above zero counts. If nothing is
                // drawn, columns is empty and Min throws.
                var pixels = new Color[960 * 540];
                target.GetData(pixels);
                var columns = Enumerable.Range(0, pixels.Length).Where(i => pixels[i].A > 0).Select(i => i % 960).ToArray();
                return Tuple.Create(columns.Min(), columns.Max());
            }
        }

        [Fact]
        public void On_a_half_size_screen_centred_text_stays_centred_and_number_digits_meet_edge_to_edge()
        {
            using (var run = new GameRun())
            {
                GraphicsDevice device = run.Game.GraphicsDevice;
                // ResScale is static, so the finally block sets it back to 1 for the other tests.
                Video.ResScale = 0.5f;
                try
                {
                    // Left column plus right column, less the shadow's 2-pixel offset, must be
                    // about 960. That puts the text's centre within 2 pixels of column 480, the
                    // middle of the target.
                    var text = Covered(device, batch => Hud.DrawTextCentered(batch, "Moving To Next Stage", 600f, Color.Yellow, 1.5f));
                    // The shadow lies 2 pixels right of the text.
                    Assert.InRange(text.Item1 + text.Item2 - 2, 960 - 4, 960 + 4);
                    // Each digit is 24 units, 12 pixels here; the ones digit starts at 400.
                    Assert.Equal(Tuple.Create(388, 411), Covered(device, batch => Hud.DrawNumbers(batch, 88, new Vector2(800, 400), Color.Yellow)));
                }
                finally
                {
                    Video.ResScale = 1;
                }
            }
        }

        /// <summary>
        /// Throws on its first Draw only and draws nothing afterwards. Draws is incremented before
        /// the comparison, so even the throwing call is counted.
        /// </summary>
        class FailingEffect : Effect
        {
            public int Draws;

            public FailingEffect(Game1 g) : base(g) { }

            public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
            {
                if (Draws++ == 0)
                    throw new InvalidOperationException("a drawing fault");
            }
        }

        [Fact]
        public void After_a_fault_while_drawing_the_scene_the_next_frames_draw_again()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                var effect = new FailingEffect(run.Game);
                run.Game.AddEffect(effect);
                run.Frames(30);
                // More than one draw means that frames after the fault drew the scene again.
                Assert.True(effect.Draws > 1);
            }
        }
    }
}
