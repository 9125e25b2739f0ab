/*
 * A random-drop pickup that, once touched, runs the shared RandomBonus pickup steps and then
 * switches the player's bomb to the plain Bomb type.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    class BonusBlackBomb : RandomBonus
    {
        public BonusBlackBomb(Game1 game, Vector2 pos, Vector2 vel)
            : base(game, pos, vel, texture)
        { }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();
            al.Player.SetBomb(Player.BombType.Bomb);
        }

        static Texture2D texture;
        /// <summary>
        /// Fills the static texture the constructor hands to RandomBonus; without it the pickup
        /// gets no idle animation.
        /// </summary>
        public new static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/Bonus_BlackBomb");
        }
    }
}
