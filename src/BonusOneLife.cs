/*
 * A random-drop pickup that, after the shared RandomBonus pickup steps, gives the player one extra
 * life and plays an extra bonus sound.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Explosive.Effects;

namespace Explosive
{
    class BonusOneLife : RandomBonus
    {
        public BonusOneLife(Game1 game, Vector2 pos, Vector2 vel)
            : base(game, pos, vel, texture)
        { }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();
            al.Player.Lives++;
            // Plays on top of the BonusPick cue from RandomBonus.
            al.PlaySound("yep_bonus");
        }

        static Texture2D texture;
        public new static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/Bonus_OneLife");
        }
    }
}
