/*
 * A rare random-drop pickup worth a flat 50000 points, added straight to the score and shown as a
 * large, flashing, fast-rising points effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    class BonusCrown : RandomBonus
    {
        public BonusCrown(Game1 game, Vector2 pos, Vector2 vel)
            : base(game, pos, vel, texture)
        {
            // Keeps 80% of its speed on each bounce, against the 0.4 BonusObject default.
            BounceFactor = 0.8f;
        }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            // Flat amount; the score multiplier is not applied here, unlike gems.
            al.Player.Score += 50000;

            BonusPoints b = new BonusPoints(al, Centre, 50000, Color.Yellow);
            b.SetFlashing(Color.Yellow, Color.Red);
            b.Scale = 3;
            b.VerticalSpeedRatio = 2;
            al.AddEffect(b);
        }

        static Texture2D texture;
        public new static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/Bonus_Crown");
        }
    }
}
