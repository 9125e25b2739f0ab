/*
 * Tests the polygon map editor, the shadow pass and the wrap after the last boss. The editor test
 * clicks in the window, so PixelOf turns a map point into the window pixel that unprojects onto
 * it. EditorField reads the editor's private state by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Explosive.Tests
{
    public class MapAndEditorTests
    {
        static object EditorField(GameRun run, string name)
        {
            return typeof(MapEditorPoly).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(run.Game.mapEditorPoly);
        }

        /// <summary>The window pixel that the editor's cursor takes for this point of the map.</summary>
        static Vector2 PixelOf(GameRun run, Vector2 point)
        {
            Map3D map = run.Game.Map;
            Viewport vp = run.Game.GraphicsDevice.Viewport;
            Func<float, float, Vector2> at = (x, y) =>
            {
                Vector3 u = vp.Unproject(new Vector3(x, y, 0.96f), map.projectionMatrix, map.viewMatrix, map.worldMatrix);
                return new Vector2(u.X, u.Y);
            };
            // Unprojection at a fixed depth of 0.96 is taken as linear in the pixel position. o is
            // where pixel (0, 0) lands, and dx and dy are the map steps per pixel in x and y.
            Vector2 o = at(0, 0), dx = at(1, 0) - o, dy = at(0, 1) - o, d = point - o;
            float det = dx.X * dy.Y - dx.Y * dy.X;
            // Solves o + px·dx + py·dy = point by Cramer's rule. For example, dx = (0.1, 0), dy =
            // (0, -0.1) and d = (1, -2) give det = -0.01 and pixel (10, 20).
            return new Vector2((d.X * dy.Y - d.Y * dy.X) / det, (dx.X * d.Y - dx.Y * d.X) / det);
        }

        [Fact]
        public void The_editor_puts_back_an_element_whose_dragged_outline_crosses_itself_and_Backspace_with_no_points_leaves_a_click_working()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                run.Frames(30);
                run.Key(Keys.E);
                Map3D map = run.Game.Map;
                // Any four-point element will do. Its first three corners decide where the vertex
                // is dragged.
                Element quad = map.elements.First(e => e.NPoints == 4);
                Vector2 a = quad.Points[0], b = quad.Points[1], c = quad.Points[2];
                int count = map.elements.Count;

                // LeftShift snaps the cursor onto the nearest vertex, V+click pulls it out.
                run.MouseTo(PixelOf(run, a));
                run.KeyDown(Keys.LeftShift);
                run.KeyDown(Keys.V);
                run.MouseButton(true, true);
                // While the vertex is held, the element is taken out of the map's list, and
                // pointToDrag holds its index 0.
                Assert.Equal(0, EditorField(run, "pointToDrag"));
                Assert.Equal(count - 1, map.elements.Count);
                run.KeyUp(Keys.V);
                run.KeyUp(Keys.LeftShift);
                // Past the far side, so the edge back to the dragged vertex crosses it.
                run.MouseTo(PixelOf(run, (b + c) / 2 + (b - a)));
                // Releasing here would leave an outline that crosses itself. The editor puts the
                // unchanged element back: the count returns and the same object is in the list.
                run.MouseButton(true, false);
                Assert.Equal(count, map.elements.Count);
                Assert.Contains(quad, map.elements);

                // Backspace with no points in progress keeps currentPoints at 0. A later press and
                // release still works and leaves 2 points.
                run.Key(Keys.Back);
                Assert.Equal(0, EditorField(run, "currentPoints"));
                run.MouseButton(true, true);
                run.MouseButton(true, false);
                Assert.Equal(2, EditorField(run, "currentPoints"));
            }
        }

        [Fact]
        public void The_map_draws_its_shadow_pass_after_a_drawn_frame()
        {
            using (var run = new GameRun())
            {
                run.StartStage(1);
                run.Frames(10);
                // Only checks that the shadow pass runs without throwing once ten frames have been
                // drawn.
                run.Game.Map.DrawElements_Shadow(run.Game.GraphicsDevice);
            }
        }

        [Fact]
        public void After_boss_5_the_next_level_wraps_to_1_1()
        {
            using (var run = new GameRun(paid: true))
            {
                // Starts at stage 5 with tier 5 open and walks to boss_5. The next level after it
                // goes back to the first level file, shown as 1-1.
                run.StartStage(5, 5);
                run.NextLevelUntil("boss_5");
                run.Game.NextLevel();
                run.Frames(1);
                Assert.Equal("1-1_tuff_start_new", run.Game.mapManager.currentMapFile);
                Assert.Equal("1-1", run.Game.mapManager.GetLevelString());
            }
        }
    }
}
