/*
 * Moves a short-lived whirlwind that hurts the player, grabs bombs, shakes them and throws them
 * back. OnCollision records each bomb once in linkedBombs, and Update shakes it for ShakeTime,
 * then replaces it with a purple bomb thrown toward the player's side. Update also moves the
 * whirlwind, pushes it out of solid map areas and scales it in and out over its lifetime.
 */
namespace Explosive.Monsters
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Audio;

    ///<summary>
    /// Class Whirlwind, GameObject inheritance
    ///  The whirlwind hurts the player, catches bombs, shakes them
    ///  for a moment and throws them back as purple bombs.
    ///</summary> 
    internal class Whirlwind : GameObject
    {
        /// <summary>
        /// Total lifetime; time counts down from it, and a BigBombExplosion can cut what remains to
        /// TimeLimit.
        /// </summary>
        private const float LifeTime = 6;
        private const float ShakeTime = 0.2f;
        /// <summary>
        /// Length of the shrink-out phase at the end of the lifetime.
        /// </summary>
        private const float TimeLimit = 0.5f;
        private Animation baseAnim;
        private float time=0;
        private static Texture2D _texture=null;

        ///<summary>
        /// LinkedBomb, a bomb caught by a whirlwind
        ///</summary> 
        private class LinkedBomb
        {
            /// <summary>
            /// Seconds this bomb has been shaken; it counts up to ShakeTime.
            /// </summary>
            public float time=0;
            public Bomb bomb;
            public LinkedBomb(Bomb b)
            {
                bomb = b;
                time = 0;
            }
        }
        private List<Bomb> bombs = new List<Bomb>();
        private List<LinkedBomb> linkedBombs = new List<LinkedBomb>();

        ///<summary>
        /// Whirlwind constructor 
        ///</summary>
        public Whirlwind(Game1 g, Vector2 pos, Vector2 dir) : base(g, _texture)
        {
            Centre = pos;
            Velocity = dir;
            baseAnim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height), Animation.Flags.Loop);            
            baseAnim.AddSimpleSequence(4, 0.1f);
            SetMainAnimation(baseAnim);
            time = LifeTime;
            ScaleSprite(0f);

            RequestOnCollision = true;
        }

        ///<summary>
        /// Is there anything in the whirlwind?
        ///</summary> 
        public override void OnCollision(GameObject g)
        {
            base.OnCollision(g);
            // Purple bombs are ignored, so thrown bombs are not caught again.
            if ((g) is PurpleBomb)
            {
                return;
            }
            if ((g) is Bomb)
            {
                Bomb b = (g as Bomb);
                //If this bomb is new, add it to the linked bombs list
                bool repeated = false;
                // A bomb stays in contact for several frames, so it is recorded only once.
                foreach (LinkedBomb bb in linkedBombs)
                {
                    if ((bb.bomb) == b)
                    {
                        repeated = true;
                        break;
                    }
                }
                if (!repeated)
                {
                    linkedBombs.Add(new LinkedBomb(b));
                    b.Centre = Centre;
                }
            }
            else if ((g) is Player)
            {
                g.TakeDamage(this, 1);
            }
            else if ((g) is BigBombExplosion)
            {
                // A big explosion cuts the remaining life to 0.5 s, which starts the shrink-out.
                if (time > TimeLimit)
                {
                    time = TimeLimit;
                }
            }
        }
        ///<summary>
        /// Load the necessary resources
        ///</summary> 
        public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/Whirlwind");
        }

        ///<summary>
        /// Update routine
        ///</summary> 
        public override void Update(float dt)
        {
            base.Update(dt);
            Centre += Velocity * dt;
            time -= dt;
            if (time <= 0)
            {
                // Removal is requested, but the rest of this update still runs.
                al.RemoveObject(this);
            }
            // If the map pushes the whirlwind out of a solid area, it moves on in the push
            // direction at a random speed of 2–6.
            Vector2 newPos = al.Map.GetFreePosition(Centre, Radius);
            if (newPos != Centre)
            {
                Velocity = Vector2.Normalize(newPos - Centre) * Utils.FRnd(2, 6);
                Centre = newPos;
            }

            // Grows over the first 0.25 s (scale = elapsed × 4) and shrinks over the last 0.5 s.
            // For example, with 0.25 s left the scale is 0.5.
            float up = LifeTime - time;
            if (up <= 0.25f)
            {
                ScaleSprite(up * 4f);
            }
            else if (time <TimeLimit)
            {
                ScaleSprite(time*(1.0f/ TimeLimit));
            }
            else
            {
                ScaleSprite(1f);
            }

            //Update linked bombs
            foreach (LinkedBomb b in linkedBombs)
            {
                // Entries stay in the list; once their time passes ShakeTime this branch skips
                // them, so each bomb is thrown at most once.
                if (b.time < ShakeTime)
                {
                    b.bomb.Centre = new Vector2(Centre.X + Radius * Utils.FRnd(-1, 1)*0.6f, Centre.Y + Radius*Utils.FRnd(-1,1)*0.6f+0.2f);
                    b.time += dt;                    
                    if (b.time > ShakeTime)
                    {
                        //Spawn a new purple bomb!
                        float s0 = (Centre.X > al.Player.Centre.X) ? -1 : 1;
                        float s1 = (Centre.Y > al.Player.Centre.Y) ? -1 : 1;
                        // The signs point the throw toward the player on each axis, with speeds of
                        // 4–18 along X and 4–10 along Y.
                        PurpleBomb pb = new PurpleBomb(al, b.bomb.Centre, new Vector2(Utils.FRnd(4,18)*s0, Utils.FRnd(4, 10)*s1), 1.0f);						
                        al.RemoveObject(b.bomb);
                        al.AddObject(pb);
                    }
                }
            }
        }
    }
}
