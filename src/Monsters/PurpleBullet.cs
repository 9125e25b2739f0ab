/*
 * Drives the fire projectile that BotTuff shoots. It has a looping two-frame flight animation and
 * a faster explode animation, and it removes itself after staying out of the map view for more
 * than half a second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Explosive.Effects;

namespace Explosive.Monsters
{
    class PurpleBullet : FireProjectile
    {
        static Animation anim, initAnim, explodeAnim;

        static Texture2D texture;

        public PurpleBullet(Game1 g, Vector2 pos, Vector2 dir)
            : base(g, pos, dir, 0.4f, 0u) {

            int Height = texture.Height;
            anim = new Animation(texture, new Rectangle(0, 0, Height, Height), Animation.Flags.Loop);
            anim.AddSimpleSequence(2, 0.10f);

            // The animations are static yet rebuilt for each bullet. explodeAnim is built from
            // anim and gets its own two-frame 0.05 s sequence.
            explodeAnim = new Animation(anim);
            explodeAnim.AddSimpleSequence(2, 0.05f);

            SetAnimations(anim, null, explodeAnim);

            Radius = 0.25f;
        }

        float outOfSightTime = 0;

        public override void Update(float dt)
        {
            base.Update(dt);
            // The off-screen time resets whenever the bullet is back in view, so only 0.5 s of
            // continuous absence removes it.
            if (!al.Map.IsInView(Centre)) outOfSightTime += dt;
            else outOfSightTime = 0f;

            if (outOfSightTime > 0.5f)
                al.RemoveObject(this);
        }

        public static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Monsters/PurpleBullet");
        }
    }
}
