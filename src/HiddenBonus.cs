/*
 * A buried bonus with three phases. A hit while hidden reveals it with a five-cell non-looping
 * animation that then settles into a two-cell loop. Touching it while hidden or revealed spills
 * ten gems and leaves it exhausted on a single last cell. Until it is hit or touched, it has no
 * main animation.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    class HiddenBonus : GameObject
    {
        enum Phase
        {
            Hidden,
            Revealed,
            Exausted
        }

        Phase phase;
        static Texture2D texture;

        Animation showingUp;
        Animation revealedAnim;
        Animation exhaustedAnim;

        public override string ClassName
        {
            get { return "HiddenBonus"; }
        }

        public HiddenBonus(Game1 g, Vector2 pos) : base(g, texture)
        {
            Centre = pos;

            int h = texture.Height;

            // The cells follow each other on one strip of square h-sized cells: showingUp takes x
            // 0 to 4h, revealedAnim takes 5h and 6h, and exhaustedAnim takes 7h.
            showingUp = new Animation(texture, new Rectangle(0, 0, h, h), Animation.Flags.None);
            showingUp.AddSimpleSequence(5, 0.1f);

            revealedAnim = new Animation(showingUp, Animation.Flags.Loop);
            revealedAnim.AddSimpleSequence(2, 0.3f);

            exhaustedAnim = new Animation(revealedAnim, Animation.Flags.Loop);
            exhaustedAnim.AddSimpleSequence(1, 1.0f);

            SetMainAnimation(null);
        }

        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);

            if (phase == Phase.Hidden)
            {
                phase = Phase.Revealed;
                SetMainAnimation(showingUp);
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            // Touching it while hidden still plays showingUp first; once that ends, the check
            // below moves to exhaustedAnim instead of revealedAnim. The phase test keeps gems from
            // spilling more than once.
            if (CollidingWith(al.Player) && phase != Phase.Exausted)
            {
                if (phase == Phase.Revealed)
                    SetMainAnimation(exhaustedAnim);
                else
                    SetMainAnimation(showingUp);

                PopBonuses();

                phase = Phase.Exausted;
            }

            Animation anim = GetMainAnimation();
            
            if (anim == showingUp && anim.Ended)
            {
                if (phase == Phase.Exausted)
                {
                    SetMainAnimation(exhaustedAnim);
                }
                else
                {
                    SetMainAnimation(revealedAnim);
                }
            }
        }

        void PopBonuses()
        {
            // PopBonuses marks the phase as exhausted itself as well.
            phase = Phase.Exausted;

            int gems = 10;
            double arc = Math.PI / 2;

            if (arc > Math.PI / 2)
                arc = Math.PI / 2;

            al.bonusManager.SpawnGems(Centre, gems, arc);
        }

        public static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Objects/HiddenBonus");
        }
    }
}
