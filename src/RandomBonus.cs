/*
 * Base for the random-drop pickups and the factory that picks one. The constructor builds a
 * looping idle animation from the subclass texture and chains it after the spawn animation; pickup
 * adds a star burst and the pick sound before the subclass effect. Load fills every subclass
 * texture and must run before GetRandomSlot builds any of them.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Explosive.Effects;
namespace Explosive
{
    class RandomBonus : BonusObject
    {
        private const float DefaultLifeTime = 12;

        Animation idleAnim;

        protected RandomBonus(Game1 g, Vector2 pos, Vector2 vel, Texture2D tex)
            : base(g, null, pos, vel, DefaultLifeTime)
        {
            UntouchableTime = 0.6f;

            // Subclasses that pass null set their texture and idle animation themselves.
            if (tex != null)
            {
                Texture = tex;
                int h = Texture.Height;
                idleAnim = new Animation(Texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop);
                // Uses every cell of the square-celled strip, 0.1 each.
                idleAnim.AddSimpleSequence(Texture.Width / h, 0.1f);

                // Animation chaining
                spawnAnim.Next = idleAnim;
            }

            SpritePriority = SpritePriorityType.Bonus;
        }

        /// <summary>
        /// Roughly 10% a valuable (of those: 10% extra life, 10% crown, 30% pearl, 50% diamond),
        /// 20% a health refill if the player is hurt, otherwise a bomb (50% black, 20% blue, 20%
        /// red, 10% green). A healthy player gets a bomb 90% of the time, a hurt one 70%.
        /// </summary>
        public static RandomBonus GetRandomSlot(Game1 game, Vector2 pos, Vector2 vel)
        {
            float f = Utils.FRnd();

            if (f < 0.1f)
            {
                float r = Utils.FRnd();
                if (r < 0.1f)
                    return new BonusOneLife(game, pos, vel);

                if (r < 0.2f)
                    return new BonusCrown(game, pos, vel);

                if (r < 0.5f)
                    return new BonusPearl(game, pos, vel);

                return new BonusDiamond(game, pos, vel);
            }
            else if (game.Player.health < game.Player.maxHealth && f < 0.3f)
                return new BonusHealthFull(game, pos, vel);

            else
            {
                float r = Utils.FRnd();

                if (r < 0.50f)
                    return new BonusBlackBomb(game, pos, vel);

                else if ( r < 0.70f)
                    return new BonusBlueBomb(game, pos, vel);

                else if ( r < 0.90f)
                    return new BonusRedBomb(game, pos, vel);

                else 
                    return new BonusGreenBomb(game, pos, vel);
            }
        }

        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            // Some stars
            al.AddEffect(new BonusStars(al, Centre, 16));
            PlayPickSound();
        }

        protected virtual void PlayPickSound()
        {
            Cue c = al.soundBank.GetCue("BonusPick");
            // A missing cue is skipped rather than played.
            if (c != null) c.Play();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
        }

        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);
        }

        /// <summary>
        /// Does not load the shared spawn texture; BonusObject.Load must also run before any bonus
        /// is built.
        /// </summary>
        public static void Load(ContentManager content)
        {
            BonusOneLife.Load(content);
            BonusHealthFull.Load(content);
            BonusDiamond.Load(content);
            BonusPearl.Load(content);
            BonusCrown.Load(content);
            BonusBlackBomb.Load(content);
            BonusBlueBomb.Load(content);
            BonusRedBomb.Load(content);
            BonusGreenBomb.Load(content);
        }
    }
}
