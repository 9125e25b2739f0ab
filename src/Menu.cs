/*
 * Shows a vertical list of text items, each with an optional callback, inside a rounded box under
 * a title. Update reads fresh presses from the gamepad and keyboard to move the highlight, run the
 * highlighted item's callback, or leave. Leaving goes through Esc, which hands control back by
 * setting game.CurrentMenu to the parent menu. A shared time value drives a pop-up animation: a
 * quadratic growth, then a fading sine bounce. Draw applies that scale to the box and the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    public class Menu
    {
        public delegate void ItemSelectDelegate();

        private enum Flags
        {
            Centered,
            LeftAligned,
            RightAligned
        }

        /// <summary>
        /// Pop-up timing in seconds: the menu grows for 0.15 s, then bounces for 0.5 s with a sine
        /// whose amplitude shrinks from 0.10 to 0.
        /// </summary>
        const float ExpansionTime = 0.15f;
        const float BounceTime = 0.5f;
        const float ContractionTime = 0.2f;
        const float MaxBounceRadius = 0.10f;
        Color bgColor = new Color(40, 40, 90, 150);
        Color baseColor = new Color(100, 255, 80);
        /// <summary>
        /// Parallel lists in which an item's text and its callback share an index; Add and SetItem
        /// keep them in step.
        /// </summary>
        List<string> items = new List<string>();
        List<ItemSelectDelegate> delegates = new List<ItemSelectDelegate>();

        /// <summary>
        /// Items at or after this index are drawn grey and cannot be highlighted; int.MaxValue
        /// leaves every item unlocked.
        /// </summary>
        public int LockedItemsStartIndex = int.MaxValue;
        public bool PopupEffect = true;

        public ItemSelectDelegate OnLeave;

        Game1 game;
        Menu parent;
        /// <summary>
        /// Stays at -1 except after a Select in the current frame, because Update clears it first.
        /// </summary>
        int selectedItem = -1;
        int hilitedItem = 0;
        string title;
        Rectangle rect;
        float flashTime = 0;
        float time = 0;
        float bounceAngle = 0;
        float bounceRadius = MaxBounceRadius;

        public Menu Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        
        public Menu(Game1 g, Menu parent, Rectangle screenRect, string title)
            : base()
        {
            this.parent = parent;
            this.title = title;
            this.rect = screenRect;
            this.game = g;
        }

        public void Add(string it, ItemSelectDelegate del) 
        {
            items.Add(it);
            delegates.Add(del);
        }

        public void Add(string it)
        {
            Add(it, null);
        }

        public void Update(float dt)
        {            
            flashTime += dt;
            selectedItem = -1;

            var gamePadState = GamePad.GetState(game.ControllerIndex);
            var lastGamePadState = game.lastGamePadState;

            // Each input acts only on a fresh press. The thumbstick must cross ±0.5, and buttons
            // must go from released to pressed compared with the game's last gamepad state. Keys
            // use KeyPressedOnce.
            if ((gamePadState.ThumbSticks.Left.Y > 0.5f && lastGamePadState.ThumbSticks.Left.Y < 0.5f) ||
                (gamePadState.DPad.Up == ButtonState.Pressed && lastGamePadState.DPad.Up == ButtonState.Released) ||
                (game.KeyPressedOnce(Keys.Up)))
                MoveUp();
            if ((gamePadState.ThumbSticks.Left.Y < -0.5f && lastGamePadState.ThumbSticks.Left.Y > -0.5f) ||
                (gamePadState.DPad.Down == ButtonState.Pressed && lastGamePadState.DPad.Down == ButtonState.Released) ||
                        (game.KeyPressedOnce(Keys.Down)))
                MoveDown();

            if ((gamePadState.Buttons.A == ButtonState.Pressed && lastGamePadState.Buttons.A == ButtonState.Released) ||
                game.KeyPressedOnce(Keys.Enter))
                Select();

            if ((gamePadState.Buttons.B == ButtonState.Pressed && lastGamePadState.Buttons.B == ButtonState.Released) ||
                game.KeyPressedOnce(Keys.Escape) || game.KeyPressedOnce(Keys.Back))
                Esc();
           
            time += dt;
            // Past 0.65 s the animation is finished. The bounce angle grows 35 radians a second
            // while its radius falls linearly, reaching 0 at the end.
            if (time >= BounceTime + ExpansionTime)
                return;

            if (time >= ExpansionTime)
            {
                bounceAngle += 35 * dt;
                bounceRadius -= MaxBounceRadius * dt / BounceTime;
            }
        }

        public Color BackGroundColor
        {
            set { bgColor = value; }
        }

        public void Draw(SpriteBatch batch)
        {
            float scale = GetEffectScale();

            if (scale != 1)
            {
                // Scales the background rectangle about its centre, e.g. scale 0.5 on a 400-wide
                // rectangle moves it 100 pixels right and makes it 200 wide.
                Rectangle r1 = new Rectangle((int)(rect.X + (1 - scale) * rect.Width * 0.5f), (int)(rect.Y + (1 - scale) * rect.Height * 0.5f), (int)(rect.Width * scale), (int)(rect.Height * scale));

                // The corner radius is 20% of the height for wide rectangles, otherwise 10% of the
                // width.
                int radius1 = r1.Height < r1.Width ? (int)(r1.Height * 0.2f) : (int)(r1.Width * 0.1f);
                Hud.DrawRoundedQuad(game.GraphicsDevice, r1, radius1, bgColor);
            }
            else
            {
                int radius = rect.Height < rect.Width ? (int)(rect.Height * 0.2f) : (int)(rect.Width * 0.1f);
                Hud.DrawRoundedQuad(game.GraphicsDevice, rect, radius, bgColor);
            }

            // The rounded quad is drawn through the graphics device before Begin. The batch is
            // begun and ended here, so callers must not have it open.
            batch.Begin();

            Vector2 size = Hud.GetTextSizePixels(title) * scale;
            Hud.DrawText(batch, title, new Vector2(rect.Left + (rect.Width - size.X) * 0.5f, rect.Top + 20), Color.LightYellow, scale);

            // Items start two title heights below the top, and each following line is placed 1.2
            // line heights lower, every item centred horizontally.
            Vector2 p = new Vector2(rect.Left, rect.Top + size.Y * 2);

            // Switches between yellow and orange every half second.
            Color hilitColor = (((int)(flashTime * 2) & 1) == 0 ? Color.Yellow : Color.Orange);

            for (int i=0; i<items.Count; ++i)
            {
                size = Hud.GetTextSizePixels(items[i]) * scale;
                p.X = rect.Left + (rect.Width - size.X) * 0.5f;
                Hud.DrawText(batch, items[i], p, (i >= LockedItemsStartIndex ? new Color(150, 150, 150) : (i == hilitedItem ? hilitColor : baseColor)), scale);
                p.Y += size.Y * 1.2f;
            }

            batch.End();
        }

        private float GetEffectScale()
        {
            if (!PopupEffect)
                return 1.0f;

            float scale = 1;

            if (time < ExpansionTime)
            {
                // Quadratic ease-in: at 0.075 s the scale is 0.25.
                scale = time / ExpansionTime;
                scale *= scale;
            }
            else if (time >= ExpansionTime + BounceTime)
                scale = 1;
            else
                scale = 1 + bounceRadius * (float)Math.Sin(bounceAngle);

            return scale;
        }

        private void MoveUp()
        {
            if (hilitedItem > 0)
                hilitedItem--;
        }

        private void MoveDown()
        {
            // Stops at the last item and also before the first locked one, e.g. with locked items
            // from index 3 the highlight goes no further than 2.
            if (hilitedItem < items.Count - 1 && hilitedItem < (LockedItemsStartIndex - 1))
                hilitedItem++;
        }

        private void Select()
        {
            // Runs the highlighted item's callback, if it has one.
            selectedItem = hilitedItem;
            ItemSelectDelegate d = delegates[selectedItem];
            if (d != null)
                d();
        }

        public void Esc()
        {
            // OnLeave runs before the switch. The animation is reset so the menu pops up again
            // when it is next shown.
            if (OnLeave != null)
                OnLeave();

            time = 0;
            bounceAngle = 0;
            bounceRadius = MaxBounceRadius;

            game.CurrentMenu = parent;
        }

        public int SelectedItem
        {
            get { return selectedItem; }
        }

        public int HilitedItem
        {
            get { return hilitedItem; }
        }

        public void ResetHilitedItem()
        {
            hilitedItem = 0;
        }

        public void SetItem(int index, string id, ItemSelectDelegate dlg)
        {
            // Replaces text and callback together so the two lists stay aligned; only existing
            // indices are accepted.
            if (index < 0 || index >= items.Count)
                throw new System.InvalidOperationException("Invalid menu item Index.");

            items[index] = id;
            delegates[index] = dlg;
        }
    }
}
