/*
 * Ground-walking monster base that switches between ballistic flight and standing on a surface.
 * CheckFlying applies gravity, drag and wall bounces until a ground probe finds a surface whose
 * normal points up steeply enough (normal Y above WalkableLimit), and then snaps the monster onto
 * it. A hit knocks the monster up and away from the attacker and puts it back in flight.
 * CheckStruggle plays a sped-up animation with a sweat effect after the vertical speed stays in a
 * narrow band for a while. WalkingMonster.Load must run before construction, because the sweat
 * texture size is read there.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Explosive;
using Explosive.Effects;

namespace Explosive.Monsters
{

    internal abstract class WalkingMonster : Monster
    {
        /// <summary>
        /// Starts true so a new monster falls until it lands.
        /// </summary>
        public bool flying = true;

        // * Walk on only X intervals (slops, stairs, bumps)
        protected float WalkableLimit = 0.75f;

        /// <summary>
        /// Scales the knockback velocity per axis in OnHit.
        /// </summary>
        protected Vector2 SplashEffectMultiplier = new Vector2(1f, 1f);

        // WALKINGS.
        // ---
        const float StruggleTimeThreshold = 0.2f;
        /// <summary>
        /// Time spent in the struggle speed band; it stops growing once it passes the threshold.
        /// </summary>
        float struggleTime;
        bool struggling;

        // * var to control collideWorld strength
        protected float WorldCollisionBounce = 0.3f;
        protected float SlopeEffectRatio = 0.2f;

        // effect controls
        AnimatedSpriteEffect sweatEffect;
        Animation sweatAnim;
        static Texture2D _sweatEffectTexture;

        public WalkingMonster(Game1 g, Texture2D tex)
            : base(g, tex)
        {
            sweatAnim = new Animation(_sweatEffectTexture, new Rectangle(0, 0, _sweatEffectTexture.Height, _sweatEffectTexture.Height), Animation.Flags.Loop);
            sweatAnim.AddSimpleSequence(2, 0.06f);

            // A single effect instance is created here and added to or removed from the level each
            // time struggling starts or ends.
            sweatEffect = new AnimatedSpriteEffect(g, sweatAnim, Centre);
        }

        /// <summary>
        /// Required trigger when hit by anything.
        /// </summary>
        public override void OnHit(GameObject attacker)
        {
            base.OnHit(attacker);

            // The horizontal push comes from the side away from the attacker, and Y is forced to 1
            // so every hit lifts the monster; an attacker directly to the left gives (1, 1),
            // normalized and times 10, about (7.07, 7.07).
            Vector2 attackVector = Utils.SafeNormalize(Centre - attacker.Centre);
            attackVector.Y = 1;
            Velocity = Utils.SafeNormalize(attackVector) * SplashEffectMultiplier * 10f;
            this.SetEyesAnimation(animSufferEyes);

            // bounce
            flying = true;
        }

        /// <summary>
        /// Walks a ground probe toward dest in steps of one unit along X, snapping each step onto
        /// the surface below. It returns true once a snapped point is closer to dest than the two
        /// radii combined. It returns false when there is no ground to stand on, when dest is
        /// straight above or below, after more than 10 steps, or once the probe passes dest.
        /// </summary>
        protected bool CanWalkTo(Vector2 dest)
        {
            if (Vector2.Distance(Centre, dest) < (Radius + al.Player.Radius)) return true;

            float dir = Math.Sign((dest.X - Centre.X));
            if (dir == 0) return false;
            Vector2 walkTry = new Vector2(dir, 0);
            Vector2 checkTry = Centre;
            Vector2 checkNear = Vector2.Zero;
            Vector2 checkNormal = Vector2.Zero;
            int steps = 0;
            while (Math.Sign((dest.X - checkTry.X)) == Math.Sign(dir))
            {
                if (CheckPivot(checkTry, ref checkNear, ref checkNormal))
                {
                    if (Vector2.Distance(checkNear, dest) < (Radius + al.Player.Radius))
                    {
                        return true;
                    }
                    checkTry = checkNear + walkTry;
                    steps++;
                    if (steps > 10) return false;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        // * walking check
        protected bool IsWalkable(Vector2 lastCentre, Vector2 center, ref Vector2 newPos, ref Vector2 surfaceNormal)
        {
            // The ground probe sets newPos, but a steep surface within Radius overrides it below.
            bool walkable = CheckPivot(center, ref newPos, ref surfaceNormal);

            float checkFar = 0.0f;
            Vector2 checkNear1 = Vector2.Zero;

            // checkFar must be positive before normalizing; the nearest segment's normal is then
            // tested, and a wall or too-steep slope restores lastCentre and reports not walkable.
            if (al.Map.GetNearestSegment(center, Radius, ref checkNear1, ref checkFar) != null && checkFar > 0.0f)
            {
                Vector2 normal = Vector2.Normalize(center - checkNear1);
                if (normal.Y < WalkableLimit)
                {
                    newPos = lastCentre;
                    return false;
                }
            }

            return walkable;
        }

        /// <summary>
        /// Check if there is something to stand on
        /// </summary>
        /// <param name="c"></param>
        /// <param name="newPos"></param>
        /// <param name="surfaceNormal"></param>
        /// <returns></returns>
        private bool CheckPivot(Vector2 c, ref Vector2 newPos, ref Vector2 surfaceNormal)
        {
            bool walkable = false;
            Vector2 checkSegment = Vector2.Zero;
            Vector2 checkSegmentNormal = Vector2.Zero;

            if (al.Map.CheckSegment(c, c - new Vector2(0, Radius + 0.2f), ref checkSegment, ref checkSegmentNormal) 
                && checkSegmentNormal.Y > WalkableLimit)
            {
                surfaceNormal = checkSegmentNormal;
                newPos = new Vector2(c.X, checkSegment.Y + Radius - 0.0001f);
                walkable = true;
            }
            return walkable;
        }

        protected void CheckBoundsFalling(float dt)
        {
            float checkFar = 0.0f;
            Vector2 checkNear1 = Vector2.Zero;

            if (al.Map.GetNearestSegment(Centre, Radius, ref checkNear1, ref checkFar) != null && checkFar > 0.0f)
            {
                Vector2 normal = Vector2.Normalize(Centre - checkNear1);
                // Pushes the monster out of the nearest segment along its normal, to a distance
                // just over Radius.
                Centre = checkNear1 + normal * (Radius + 0.00001f);
                Vector2 dir;

                if (Velocity.Length() > 0)
                {
                    dir = Vector2.Normalize(velocity);
                    // Reflects the direction about the surface normal and keeps 40% of the speed;
                    // falling at speed 10 onto a flat floor with normal (0, 1) comes out as (0,
                    // 4).
                    Velocity = ((dir - 2f * normal * (Vector2.Dot(dir, normal))) * Velocity.Length()) * 0.4f;
                }
            }
        }

        // * walking
        protected Vector2 CalculateWalkVelocity(Vector2 directionVector, float speed, Vector2 surfNormal, float slopeFactor)
        {
            Vector2 v = Utils.GetVector2Normal(surfNormal);
            // Moves along the surface tangent, with speed scaled by (1 + normal.X); flat ground
            // gives speed × slopeFactor, and a normal X of 0.3 gives 1.3 times that.
            return v * (speed + speed * surfNormal.X) * slopeFactor;
        }

        public void CheckFlying(float dt)
        {
            // Rising, or falling faster than 5, puts a standing monster back in flight.
            if (velocity.Y > 0 || velocity.Y < -5) flying = true;

            // * Flying & Collisions Part
            if (flying)
            {
                // Gravity
                velocity.Y += Physics.Gravity * dt;
                // Horizontal speed decays toward zero by 3 units per second while airborne.
                velocity.X = Utils.SubToZero(velocity.X, 3.0f * dt);

                Velocity = CheckVelocity(Velocity);
                Centre += this.Velocity * dt;

                Vector2 newPos = Vector2.Zero;
                Vector2 surfNormal = Vector2.Zero;

                bool walk = false;
                // Landing is tried only while falling slower than 8; faster falls bounce off
                // through CheckBoundsFalling, so -9 becomes about 3.6 upward on a flat floor.
                if (velocity.Y <= 0 && velocity.Y > -8)
                {
                    // Centre is passed as both positions, so a rejected steep surface leaves the
                    // position unchanged.
                    walk = IsWalkable(Centre, Centre, ref newPos, ref surfNormal);
                }

                if (walk)
                {
                    flying = false;
                    Centre = newPos;
                }
                else
                {
                    CheckBoundsFalling(dt);
                }
            }
            else
            {
                EndStruggling();
            }
        }

        protected void CheckStruggle(float dt, Animation anim, float mulFactor)
        {
            // Struggle builds up only while the vertical speed stays strictly between -3 and 0;
            // leaving that band resets it.
            if (velocity.Y < 0 && velocity.Y > -3)
            {
                if (struggleTime < StruggleTimeThreshold)
                {
                    struggleTime += dt;
                    // Crossing 0.2 s switches to the given animation, sped up by mulFactor, and
                    // shows the sweat effect.
                    if (struggleTime > StruggleTimeThreshold)
                    {
                        struggling = true;
                        anim.TimeScale = mulFactor;
                        SetMainAnimation(anim);
                        this.al.AddEffect(sweatEffect);
                    }
                }

                if (struggling)
                {
                    // The sweat follows the monster, shifted sideways by half of am.X and up by
                    // 0.5.
                    sweatEffect.Centre = Centre + new Vector2(am.X * 0.5f, 0.5f);
                }
            }
            else
            {
                EndStruggling();
            }
        }

        /// <summary>
        /// Restores normal speed on whatever main animation is current and removes the sweat, then
        /// always clears the timer, even when not struggling.
        /// </summary>
        void EndStruggling()
        {
            if (struggling)
            {
                struggling = false;
                GetMainAnimation().TimeScale = 1f;
                this.al.RemoveEffect(sweatEffect);
            }
            struggleTime = 0;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
        }

        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);

            // Ends any struggle, so the sweat effect is taken out of the level when the monster
            // dies.
            EndStruggling();
        }

        public static void Load(ContentManager content)
        {
            _sweatEffectTexture = content.Load<Texture2D>("Images/Monsters/SweatEffect");
        }
    }
}
