/*
 * A random-drop pickup worth a flat 10000 points that builds its own looping idle animation to
 * follow the spawn effect.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    class BonusDiamond : RandomBonus
    {
        Animation idleAnim;

        public BonusDiamond(Game1 game, Vector2 pos, Vector2 vel)
            : base(game, pos, vel, null)
        {
            // RandomBonus is given null, so it builds no idle animation; the texture is set here
            // instead and this class builds its own.
            Texture = texture;

            int h = Texture.Height;
            // Each cell is a square as tall as the texture.
            idleAnim = new Animation(Texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop);
            idleAnim.AddSimpleFrame(2); // Rest
            idleAnim.AddSimpleFrame(0.07f);
            idleAnim.AddSimpleFrame(0.07f);
            idleAnim.AddSimpleFrame(0.07f);

            // Animation chaining
            spawnAnim.Next = idleAnim;
        }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            // Flat amount; the player's score multiplier is not applied.
            al.Player.Score += 10000;

            BonusPoints b = new BonusPoints(al, Centre, 10000, Color.Yellow);
            b.Scale = 1.3f;
            b.SetFlashing(Color.Yellow, Color.Red);
            b.VerticalSpeedRatio = 2;
            al.AddEffect(b);
        }

        static Texture2D texture;
        public new static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/Bonus_Diamond");
        }
    }
}
