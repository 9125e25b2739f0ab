/*
 * Supplies a bonus-level backdrop that, when constructed, randomly becomes either a solid colour
 * or one of five preloaded full-screen images, and avoids repeating the previous instance's pick.
 * The static lastColor and lastBitmap fields carry that previous pick across instances. The static
 * bitmaps list must be filled by Load before any instance takes the image branch. Draw then clears
 * the device with the colour or stretches the image over the viewport.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Explosive.Backdrops {
    class BonusBackground : Backdrop {
        string _cmdString;

        static List<Texture2D> bitmaps = new List<Texture2D>();

        static Color[] colors = new Color[] { Color.CornflowerBlue, new Color(255, 200, 140), new Color
            (255, 160, 160), new Color(80, 140, 100), new Color(220, 200, 200) };
        /// <summary>
        /// Starts as Black, which is not in colors, so the very first colour pick is never retried.
        /// </summary>
        static Color lastColor = Color.Black;

        //enum for type of background
        enum Type {
            Color = 0,
            Bitmap = 1,
            Pattern = 2,
        }
        Type type;

        Color color = Color.CornflowerBlue;
        Texture2D bitmap;
        static Texture2D lastBitmap;



        public BonusBackground(Game1 g)
            : base(g) {
            NeedsClear = false;
            Name = "BonusBackground";

            int r = Utils.Rnd(2); //<-- the number is the number of different backdrop types to look through 
            switch (r) {
                case 0: //<-- color
                    type = Type.Color;
                    // Redraws while the pick equals the previous instance's colour; the length
                    // guard prevents an endless loop when the palette has one entry.
                    do {
                        color = colors[Utils.Rnd(colors.Length)];
                    } while (colors.Length > 1 && color == lastColor);
                    lastColor = color;
                    break;
                case 1: //<-- bitmap
                    type = Type.Bitmap;
                    do {
                        // Same no-repeat redraw for images; this indexes the static list, so it
                        // relies on Load having already run.
                        bitmap = bitmaps[Utils.Rnd(bitmaps.Count)];
                    } while (bitmaps.Count > 1 && bitmap == lastBitmap);
                    lastBitmap = bitmap;
                    break;
            }
            _cmdString = "BonusBackground";
        }

        //save file string
        public override string SaveFileString {
            get { return _cmdString; }

        }

        public override void Update(float dt) {
            base.Update(dt);
        }

        //draw the background
        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            base.Draw(graphics, batch);
            // Each branch replaces the whole frame: the image is stretched to the viewport size,
            // and the colour clears the device.
            if (type == Type.Bitmap) {
                GraphicsDevice gd = graphics.GraphicsDevice;
                Viewport vp = gd.Viewport;
                batch.Begin();
                batch.Draw(bitmap, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);
                batch.End();
            } else
                if (type == Type.Color)
                    graphics.GraphicsDevice.Clear(color);
            else
                    throw new InvalidOperationException("Unimplemented");
        }

        /// <summary>
        /// Appends rather than replaces, so a second call would put every image in the list twice.
        /// </summary>
        public static void Load(ContentManager content) {
            bitmaps.Add(content.Load<Texture2D>("Images/Backdrops/Bonus1"));
            bitmaps.Add(content.Load<Texture2D>("Images/Backdrops/Bonus2"));
            bitmaps.Add(content.Load<Texture2D>("Images/Backdrops/Bonus3"));
            bitmaps.Add(content.Load<Texture2D>("Images/Backdrops/Bonus4"));
            bitmaps.Add(content.Load<Texture2D>("Images/Backdrops/Bonus5"));
        }
    }
}
