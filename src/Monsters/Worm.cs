/*
 * Implements a walking monster that patrols along a horizontal direction, reverses when the next
 * step is not walkable, and eases its speed toward a target. While grounded and in a hot spot,
 * Update moves it, then tries to dodge nearby bombs and chase the player. It then raises or lowers
 * Speed toward BaseSpeed, or toward 1.8 × BaseSpeed while a sprint boost lasts. Dodging and
 * chasing use two actions: Sprint starts a 0.5 s boost and Jump launches the worm, after which
 * flying skips ground movement. An explosion hit zeroes its speed, and the worm then
 * re-accelerates.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Explosive.Effects;

namespace Explosive.Monsters
{
    class Worm : WalkingMonster
    {
        private Animation walk;
        private Animation idle;
        private float boostTime;

        private const float BaseSpeed = 6f;
        private const float Accel = 12f;
        private const float DefaultBoostTime = 0.5f;

        private const float DefaultDodgeTime = 1.5f;
        private float dodgeTime;
        /// <summary>
        /// Update resets this every grounded frame, to 6 normally or 10.8 during a boost.
        /// </summary>
        private float TargetSpeed = BaseSpeed;

        protected static Texture2D _texture;

        public Worm(Game1 g, Vector2 pos) : base(g, _texture)
        {
            Centre = pos;

            int wh = _texture.Height;
            idle = new Animation(_texture, new Rectangle(0, 0, wh, wh), Animation.Flags.MobEyesAnchor | Animation.Flags.Symmetric);            
            idle.AddSimpleSequence(1, 0.1f);

            walk = new Animation( idle,Animation.Flags.MobEyesAnchor|Animation.Flags.Symmetric);
            walk.AddFrame(0, 0.08f);
            walk.AddFrame(1, 0.08f);
            walk.AddFrame(2, 0.08f);
            walk.AddFrame(1, 0.08f);
            
            // A looping animation that holds frame 3 for one second.
            animRolling = new Animation(walk, Animation.Flags.Loop);
            animRolling.AddFrame(3, 1f);
            
            // A unit direction along X; reversing only flips its sign.
            am = new Vector2(Utils.RandomDir(), 0f);
            
            SetMainAnimation(walk);

            Radius = 0.5f;
            Health = 1;
            MaxHealth = 1;
            SplashEffectMultiplier = new Vector2(1.2f, 1.5f);

            Speed = 6;
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/Worm");
        }

        public override void OnHit(GameObject attacker)
        {
            base.OnHit(attacker);

            if (attacker is BasicExplosion)
            {
                Speed = 0f;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Dying)
                return;

            // Both timers keep falling below zero, because only their sign is tested. dodgeTime
            // acts as a 1.5 s cooldown between dodges.
            boostTime -= dt;           
            dodgeTime -= dt;            
            
            CheckFlying(dt);

            if (!flying && IsInHotSpot())
            {
                Vector2 newPos = Vector2.Zero, slope = Vector2.Zero;
                // The candidate position is one step along am at the current Speed. IsWalkable
                // fills newPos and slope when the step is allowed.
                Vector2 next = Centre + am * Speed * dt;

                // When the step is not walkable, the worm turns around and cancels any boost.
                if(IsWalkable(Centre, next, ref newPos, ref slope))
                {
                    velocity = CalculateWalkVelocity(am, this.Speed, slope, SlopeEffectRatio);
                    Centre = newPos;
                    // Dodging runs before chasing, so a sprint started by a dodge makes SeekPlayer
                    // return early through IsSprinting in the same frame.
                    DodgeBombs();
                    SeekPlayer();

                    if (boostTime > 0)
                    {
                        // Boosting slows the walk cycle to about 0.56 of its rate while the target
                        // speed rises to 10.8.
                        walk.TimeScale = 20f / 36f;
                        TargetSpeed = BaseSpeed * 1.8f;
                    }
                    else
                    {
                        walk.TimeScale = 1;                       
                        TargetSpeed = BaseSpeed;
                    }
                    
                    // Below BaseSpeed the worm accelerates at 12 per second and above it at 18.
                    // Speeding from 0 to 6 after a hit takes 0.5 s, and a boost from 6 to 10.8
                    // takes about 0.27 s.
                    if (Speed < TargetSpeed)
                    {
                        float ch = Speed < BaseSpeed ? Accel : Accel * 1.5f;
                        Speed += ch * dt;
                        if (Speed > TargetSpeed)
                            Speed = TargetSpeed;
                    }
                    // After a boost the worm slows at 12 per second, so 10.8 drops back to 6 in
                    // 0.4 s. The clamp keeps the worm from falling below the target.
                    if (Speed > TargetSpeed)
                    {

                        Speed -= Accel * dt;
                        if (Speed < TargetSpeed)
                            Speed = TargetSpeed;
                    }

                                        
                }
                else {am = -am; boostTime = 0f; }
            }

            // The sprite faces the walking direction every frame, including while flying.
            FlipSprite(am.X < 0);
        }

        private void CheckAttack()
        {            
        }

        private void UpdateAttack(float dt)
        {
        }

        /// <summary>
        /// Returns true when Map.CheckSegment reports nothing between the worm and p.
        /// </summary>
        private bool CanReach(Vector2 p, float epsilon)
        {
            if (al.Map.CheckSegment(this.Centre, p))
                return false;
            else return true;

        }



        /// <summary>
        /// Reacts only to a player within 15 units. For a roughly level, walkable player, it
        /// sprints when facing them and closer than 5, and turns around when facing away and
        /// farther than 6. Otherwise it jumps when the straight line is clear, dir.Y exceeds 0.8
        /// and the player's X velocity differs in sign from dir.X.
        /// </summary>
        private void SeekPlayer()
        {
            if (IsSprinting || IsJumping) return;
            float d = Vector2.Distance(al.Player.Centre, Centre);
            // The d == 0 check avoids normalising a zero vector, which would give NaN components.
            if (d == 0 || d > 15f)
                return;
            Vector2 dir = Vector2.Normalize(al.Player.Centre - Centre);
            if ((Math.Abs(dir.Y) < WalkableLimit) && CanWalkTo(al.Player.Centre))
            {
                if (Math.Sign(am.X) == Math.Sign(dir.X))
                {
                    if (d < 5 && dir.Y < 0.5f)
                        Sprint();
                }
                else
                {
                    if (d > 6)
                    {
                        am = -am;
                        return;
                    }
                   
                }
                
            }
            else
            {
                if (CanReach(al.Player.Centre, Radius) && dir.Y > 0.8f && Math.Sign(al.Player.Velocity.X) != Math.Sign(dir.X))
                    Jump();
            }

        }

        /// <summary>
        /// Scans every active object: any Bomb, or only a triggered BigBomb, counts if it is within
        /// 3 units and the segment to it is clear. When several qualify, the last one found in the
        /// list is used.
        /// </summary>
        private void DodgeBombs()
        {
            if (flying || boostTime > 0 || dodgeTime > 0)
                return;

            GameObject jeopardy = null;

            foreach (var o in al.ActiveObjects)
            {
                if (o is Bomb)
                {
                    if (Vector2.Distance(o.Centre, Centre) < 3f
                        && !al.Map.CheckSegment(o.Centre, Centre)) 
                        jeopardy = o;
                }
                else if (o is BigBomb)
                {
                    if (((BigBomb)o).Triggered)
                    {
                        if (Vector2.Distance(o.Centre, Centre) < 3f
                        && !al.Map.CheckSegment(o.Centre, Centre))
                            jeopardy = o;
                    }
                }
            }

            if (jeopardy != null)
            {
                // A bomb at rest has zero velocity, so bombDir becomes NaN. The 0.7 test then
                // fails and the worm sprints instead of jumping.
                Vector2 bombDir = Vector2.Normalize(jeopardy.Velocity);
                if (Math.Abs(jeopardy.Centre.X - Centre.X) < 3f)
                {
                    // The worm jumps only when the bomb's X velocity differs from its own, the
                    // bomb is less than 1.5 units ahead on Y and the bomb is moving mostly
                    // horizontally. Otherwise it sprints.
                    if (jeopardy.Velocity.X != velocity.X 
                        && (jeopardy.Centre.Y - Centre.Y) < 1.5f
                        && Math.Abs(bombDir.Y) < 0.7f)
                        Jump();
                    else Sprint();
                    dodgeTime = DefaultDodgeTime;
                }
            }
     }

        private void Jump()
        {
            // The jump speed is 12, and horizontal motion is cancelled.
            velocity.Y = 12f;
            velocity.X = 0;
            // Setting flying makes Update skip ground movement and lets DodgeBombs and SeekPlayer
            // bail out until CheckFlying clears it.
            flying = true;
        }

        private void Sprint()
        {
            // Starts a 0.5 s boost; Update counts it down and raises the target speed while it is
            // positive.
            boostTime = DefaultBoostTime;
        }

        private bool IsSprinting
        {
            get { return boostTime > 0; }                      
        }
        
        private bool IsJumping
        {
            get
            {
                return flying;
            }
        }

        /// <summary>
        /// A splash kill scores 100 and a direct kill 300.
        /// </summary>
        public override int SplashKillScore
        {
            get { return 100;} 
        }

        public override int DirectKillScore
        {
            get { return 300; }
        }


        public static Texture2D MainTexture
        {
            get { return _texture; }
        }



    }
}
