/*
 * Plays the ending as three cartoon frames with lengths 6, 5 and 4, then returns to the title
 * screen. Entering clears all objects and ends any demo replay.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    class OuttroCartoon : CartoonViewer
    {
        static string[] frameFile = 
        {
            "Images\\Cartoon\\end1",
            "Images\\Cartoon\\end2",
            "Images\\Cartoon\\end3"
        };

        static List<Texture2D> frameTex = new List<Texture2D>();

        public OuttroCartoon(Game1 g)
            : base(g)
        {
            frames.Add(new Frame(frameTex[0], 6.0f, new Vector2(-1000, -1000), new Vector2(300, 200)));
            frames.Add(new Frame(frameTex[1], 5.0f, new Vector2(0, -1000), new Vector2(350, 220)));
            frames.Add(new Frame(frameTex[2], 4.0f, new Vector2(1000, 100), new Vector2(280, 190)));
        }

        public override void OnEnter()
        {
            game.ClearAllObjects();
            game.ReplayingDemo = false;
        }

        /// <summary>
        /// The base handling runs before the switch to a new TitlePhase.
        /// </summary>
        public override void OnCartoonEnd()
        {
            base.OnCartoonEnd();
            game.SetGamePhase(new TitlePhase(this.game));
        }

        /// <summary>
        /// Loads the three frames in order, so frameTex indices match the constructor's use, and
        /// the shared background into bgTexture. It must run before an OuttroCartoon is built.
        /// </summary>
        public static void Load(ContentManager content)
        {
            foreach (string file in frameFile)
            {
                Texture2D tex = content.Load<Texture2D>(file);
                frameTex.Add(tex);
            }
            bgTexture = content.Load<Texture2D>("Images\\Cartoon\\BG");
        }
    }
}
