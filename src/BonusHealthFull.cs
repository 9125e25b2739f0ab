/*
 * A random-drop pickup that, after the shared RandomBonus pickup steps, refills the player's
 * health to its maximum.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Explosive.Effects;

namespace Explosive
{
    class BonusHealthFull : RandomBonus
    {
        public BonusHealthFull(Game1 game, Vector2 pos, Vector2 vel)
            : base(game, pos, vel, texture)
        { }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();
            // Sets rather than adds, so any missing amount is restored at once.
            al.Player.health = al.Player.maxHealth;
        }

        static Texture2D texture;
        public static new void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/Bonus_HealthFull");
        }
    }
}
