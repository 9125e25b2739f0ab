/*
 * A random-drop pickup worth a flat 20000 points, shown flashing with a higher vertical speed
 * ratio than the diamond's points effect.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    class BonusPearl : RandomBonus
    {
        Animation idleAnim;

        public BonusPearl(Game1 game, Vector2 pos, Vector2 vel)
            : base(game, pos, vel, texture)
        {
            // RandomBonus already built and chained an idle animation from this texture; the one
            // built here replaces it in the chain.
            Texture = texture;

            int h = Texture.Height;
            idleAnim = new Animation(Texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop);
            idleAnim.AddSimpleFrame(2); // Rest
            // Frames are picked by index, 0.1 each, stepping back and forth between cells.
            idleAnim.AddFrame(1, 0.1f);
            idleAnim.AddFrame(0, 0.1f);
            idleAnim.AddFrame(1, 0.1f);

            // Animation chaining
            spawnAnim.Next = idleAnim;
        }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            // Flat amount; the score multiplier is not applied.
            al.Player.Score += 20000;

            BonusPoints b = new BonusPoints(al, Centre, 20000, Color.Yellow);
            b.Scale = 1.5f;
            b.SetFlashing(Color.Yellow, Color.Red);
            b.VerticalSpeedRatio = 3;
            al.AddEffect(b);
        }

        static Texture2D texture;
        public new static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/Bonus_Pearl");
        }
    }
}
