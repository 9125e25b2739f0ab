/*
 * Shows a single help-note picture as a cartoon with command hints hidden, then starts play.
 * Entering clears all objects and ends any demo replay. When the cartoon ends, the game switches
 * to a new PlayPhase.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    class HelpCartoon : CartoonViewer
    {
        static string[] frameFile = 
        {
            "Images\\Cartoon\\HelpNote",
        };

        static List<Texture2D> frameTex = new List<Texture2D>();

        static Texture2D bgTexture;

        public HelpCartoon(Game1 g)
            : base(g)
        {
            frames.Add(new Frame(frameTex[0], 3.0f, new Vector2(0, -1500), new Vector2(450, 40)));

            ShowCommands = false;
            UnskippableTime = 1;
        }

        public override void OnEnter()
        {
            game.ClearAllObjects();
            game.ReplayingDemo = false;
        }

        public override void OnCartoonEnd()
        {
            base.OnCartoonEnd();
            game.SetGamePhase(new PlayPhase(game));
        }

        /// <summary>
        /// Must run before construction, which reads frameTex[0]. Each call appends again, leaving
        /// the first texture at index 0.
        /// </summary>
        public static void Load(ContentManager content)
        {
            foreach (string file in frameFile)
            {
                Texture2D tex = content.Load<Texture2D>(file);
                frameTex.Add(tex);
            }
        }
    }
}
