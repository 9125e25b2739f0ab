/*
 * A breakable crate. On its first hit it switches from a one-cell closed look to the next cell of
 * its texture and spills twelve gems plus a random powerup through al.bonusManager. Load must run
 * before any Crate is built, since the constructor reads the shared static texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    class Crate : GameObject
    {
        static Texture2D texture;
        bool open;

        Animation closedAnim;
        Animation openingAnim;

        public override string ClassName
        {
            get { return "Crate"; }
        }

        public Crate(Game1 g, Vector2 pos) : base(g, texture)
        {
            Centre = pos;

            int h = texture.Height;

            // Cells are squares of the texture's height. The opening animation is a copy that
            // continues at x = h, and Flags.None keeps it on that cell once it has played.
            closedAnim = new Animation(texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop);
            closedAnim.AddSimpleSequence(1, 0.1f);

            openingAnim = new Animation(closedAnim, Animation.Flags.None);
            openingAnim.AddSimpleSequence(1, 0.1f);

            SetMainAnimation(closedAnim);
        }

        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);

            // Only the first damage opens the crate; later hits just go to the base class.
            if (!open)
            {
                open = true;
                SetMainAnimation(openingAnim);
                PopBonuses();
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
        }

        void PopBonuses()
        {
            int gems = 12;
            double arc = Math.PI / 2;

            if (arc > Math.PI/2)
                arc = Math.PI/2;

            al.bonusManager.SpawnGems(Centre, gems, arc);
            al.bonusManager.SpawnRandomPowerup(Centre);
        }

        public static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Objects/Crate");
        }
    }
}
