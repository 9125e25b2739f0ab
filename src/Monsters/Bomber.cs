/*
 * Defines a flying monster that roams in short, random, axis-aligned legs around its start point
 * and drops bombs on a player below it. MovingState plans each leg in OnEnter by sweeping the map
 * for a clear path. Its Update then moves the monster along the leg with constant acceleration and
 * then deceleration, asks for Moving again at the end, and tries an attack through CheckAttack on
 * every step. A BasicExplosion hit switches to StunnedState for 1.5 seconds, after which moving
 * resumes. The nested Bomb falls under gravity and explodes on the map or on the player.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Explosive.Monsters
{
    class Bomber : Monster
    {
        public const float MinAttackDelay = 1f;
		public const float MaxAttackDelay = 2.5f;
        public const float ContactRadius = 1.0f;

		public const float MoveTime = 1.0f;
		const float MoveTimeVariance = 0.2f;

        public const float MaxTravelDistance = 10f;

        public const float MinStep = 2f;
        public const float MaxStep = 4f;

        const float MaxExtentX = MaxTravelDistance;
        const float MaxExtentY = 8f;

        public Vector2 StartPoint;

        Animation idleAnim;
        Animation movingAnim;
        Animation attackAnim;
        protected static Texture2D _texture;

        /// <summary>
        /// Cooldown in seconds until the next drop; CheckAttack sets it to a random value from 1 to
        /// 2.5 and Update counts it down.
        /// </summary>
        float attackTime;
        /// <summary>
        /// Set only when a leg moves horizontally, so vertical legs keep the last facing; it drives
        /// the sprite flip and the bomb's release offset.
        /// </summary>
        bool faceLeft;



        /// <summary>
        /// The static _texture is read here, so Load must have run first or this throws.
        /// </summary>
        public Bomber(Game1 g, Vector2 pos) 
			: base(g, _texture)
        {
            Centre = pos;
            StartPoint = pos;

            // Animations
            int side = _texture.Height;
            idleAnim = new Animation(_texture, 
                new Rectangle(0, 0, side, side), Animation.Flags.Loop | Animation.Flags.Front);
            idleAnim.AddSimpleSequence(2, 0.05f);
            SetMainAnimation(idleAnim);
            animRolling = new Animation(idleAnim, Animation.Flags.Loop);
            animRolling.AddSimpleFrame(1f);

            AddState(new MovingState(this));
            AddState(new StunnedState(this));

            SetState("Moving");

			MaxHealth = 1;
			Health = 1;
        }

        public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/Bomber");
            Bomb.Load(content);
        }

		public override void Update(float dt)
		{
			base.Update(dt);

			if (attackTime > 0)
				attackTime -= dt;

			FlipSprite(faceLeft);
		}


		public override int SplashKillScore { get { return 1000; } }
		public override int DirectKillScore { get { return 300; } }

        public static Texture2D MainTexture { get { return _texture; } }


        void CheckAttack()
        {
            const float MaxDistance = 10f;

            // A bomb drops only when the cooldown is over and the bomber is more than 3 units
            // above the player, within 10 units of them and in view.
            if (attackTime <= 0 
                && Centre.Y - al.Player.Centre.Y > 3f
                && Vector2.Distance(Centre, al.Player.Centre) < MaxDistance
                && al.Map.IsInView(Centre))
            {
                Vector2 hitPos = Vector2.Zero;
                Vector2 hitNormal = Vector2.Zero;

                // The release point sits 0.4 units to the facing side and 0.1 units below the
                // centre.
                Vector2 bombPos = this.Centre + new Vector2(0.4f * (faceLeft? -1 : 1), -0.1f);
                hitPos = new Vector2(bombPos.X, bombPos.Y - MaxDistance);
                // Casts a segment from the drop point in the -Y direction to measure the clear
                // space below it; with nothing hit, all of it is clear.
                al.Map.CheckSegment(bombPos, new Vector2(bombPos.X, bombPos.Y - MaxDistance), ref hitPos, ref hitNormal);
                // More than 3 units of clear drop are needed, so no bomb is released onto a
                // surface just below.
                if (bombPos.Y - hitPos.Y > 3f)
                {
                    al.AddObject(new Bomb(al, bombPos));
                    attackTime = Utils.FRnd(MinAttackDelay, MaxAttackDelay);
                    al.PlaySound("BombDrop");
                }
            }
        }


        public override void OnHit(GameObject attacker)
        {
			base.OnHit(attacker);

            // Only BasicExplosion hits stun; other attackers get just the base handling.
            if (attacker is BasicExplosion)
            {
                SetState("Stunned");
            }
        }


        /// <summary>
        /// A falling bomb: gravity pulls it from a slight upward start, and it explodes on
        /// colliding with the player or when the map blocks the path it covered this frame.
        /// </summary>
        class Bomb : GameObject
        {
            const float ExplosionRadius = 0.8f;
            const int ExplosionDamage = 1;
            const float DefaultVerticalVelocity = -10f;

            Animation mainAnim;
            static Texture2D _texture;

            public Bomb(Game1 g, Vector2 pos)
                : base(g, _texture)
            {
                Centre = pos;
                Velocity = new Vector2(0, 0.1f);
                // Starting lastCentre at Centre makes the first frame's segment cover only that
                // frame's movement.
                lastCentre = Centre;

                ApplyGravity(true);
                Radius = 0.4f;
                RequestOnCollision = true;

                mainAnim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height), 
                    Animation.Flags.Loop);
                mainAnim.AddSimpleSequence(1, 0.05f);
                SetMainAnimation(mainAnim);
            }

            Vector2 lastCentre;
            float acc;

            public override void Update(float dt)
            {
                base.Update(dt);

                Vector2 hitPos = Vector2.Zero;
                Vector2 hitNormal = Vector2.Zero;
                // Testing the segment from this frame's position back to the last frame's catches
                // walls crossed in a single step, even at high fall speed.
                if (al.Map.CheckSegment(Centre, lastCentre, ref hitPos, ref hitNormal))
                {
                    Explode();
                }

                lastCentre = Centre;
            }


            private void Explode()
            {
                // When called from Update, lastCentre is still the position before the move into
                // the wall, so the blast happens outside it; DamageMonsters is false, so monsters
                // are spared.
                SmallExplosion e = new SmallExplosion(al, this, lastCentre, ExplosionRadius, ExplosionDamage, null); 
                e.DamageMonsters = false;
                al.AddObject(e);
                al.RemoveObject(this);
            }

            public override void OnCollision(GameObject g)
            {
                base.OnCollision(g);

                if (g is Player)
                {
                    Explode();
                }
            }

            public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
            {
                _texture = content.Load<Texture2D>("Images/Monsters/BomberBomb");
            }
        }


        /// <summary>
        /// Each entry plans one straight leg of random length; Update then covers it with a
        /// symmetric speed ramp.
        /// </summary>
        class MovingState : AIState
        {
            const float MovingSpeed = 8f;

            const float MaxExtentX = Bomber.MaxTravelDistance;
            const float MaxExtentY = 8f;

            Bomber bomber;
            float pathLen;

            Game1 game;
            Vector2 direction;
            Vector2 lastDirection;
            Vector2 destinationPoint;

            Vector2[] dirVec = new Vector2[] { Vector2.UnitX, Vector2.UnitY, -Vector2.UnitX, -Vector2.UnitY };
            List<Vector2> vectors = new List<Vector2>();

            float speed;
            float peakSpeed;
            float accel;

            public MovingState(Bomber c)
                : base("Moving")
            {
                bomber = c;
                game = bomber.al;
            }


            float AbsDistanceX()
            {
                return Math.Abs(game.Player.Centre.X - bomber.Centre.X);
            }


            float DistanceY()
            {
                return bomber.Centre.Y - game.Player.Centre.Y;
            }


            /// <summary>
            /// -UnitY is dirVec's last entry, so if Rnd(n) stays below n, passing 3 instead of 4
            /// leaves out downward moves when the player is near and less than 6 units below.
            /// </summary>
            Vector2 GetDirVector()
            {
                int index = 4;

                if (AbsDistanceX() < MaxExtentX && DistanceY() < MaxExtentY * 0.75f)
                {
                    index = 3; // don't go below the level of the player
                }

                return dirVec[Utils.Rnd(index)];
            }


            /// <summary>
            /// A single candidate is returned as is. Otherwise the previous leg's direction is
            /// removed from the caller's list for the rest of the search. Beyond 10 units
            /// horizontally or 8 vertically from StartPoint, the direction back toward it is forced
            /// if still listed; for example, an X shift of -11 returns UnitX.
            /// </summary>
            Vector2 PickRandom(List<Vector2> vecs)
            {
                if (vecs.Count == 1)
                    return vecs[0];

                vecs.Remove(lastDirection);

                Vector2 totalShift = bomber.Centre - bomber.StartPoint;

                // check for boundaries:
                if (totalShift.X < -MaxExtentX && vecs.Contains(Vector2.UnitX))
                {
                    return Vector2.UnitX;
                }

                if (totalShift.X > MaxExtentX && vecs.Contains(-Vector2.UnitX))
                {
                    return -Vector2.UnitX;
                }

                if (totalShift.Y < -MaxExtentY && vecs.Contains(Vector2.UnitY))
                {
                    return Vector2.UnitY;
                }

                if (totalShift.Y > MaxExtentY && vecs.Contains(-Vector2.UnitY))
                {
                    return -Vector2.UnitY;
                }

                return vecs[Utils.Rnd(vecs.Count)];
            }


            public override void OnEnter()
            {
                base.OnEnter();

                bool pathFound = false;

                vectors.Clear();
                vectors.Add(Vector2.UnitX);
                vectors.Add(Vector2.UnitY);
                vectors.Add(-Vector2.UnitX);
                // Same rule as GetDirVector: with the player within 10 units horizontally and less
                // than 6 below, downward is not offered.
                if (!(AbsDistanceX() < MaxExtentX && DistanceY() < MaxExtentY * 0.75f))
                {
                    // don't go below the level of the player
                    vectors.Add(-Vector2.UnitY);
                }

                // Every tried direction is removed, so the loop ends. If all of them are blocked,
                // pathFound stays false and the leg set here, of no length, ends where the bomber
                // is.
                pathLen = 0;
                destinationPoint = bomber.Centre;
                while (vectors.Count > 0)
                {
                    Vector2 hitPos = Vector2.Zero;
                    Vector2 hitNormal = Vector2.Zero;
                    float hitAlpha = 0;

                    Vector2 dir = PickRandom(vectors);
                    float len = Utils.FRnd(Bomber.MinStep, Bomber.MaxStep);
                    Vector2 p2 = bomber.Centre + dir * len;
                    bool hit = bomber.al.Map.CheckSegmentSwept(bomber.Centre, p2, 
                        Bomber.ContactRadius, ref hitPos, ref hitNormal, ref hitAlpha);

                    // A blocked leg is halved while it is over 1 unit: 3 tries 1.5 then 0.75, and
                    // 2 tries only 1, so the shortest try lies between 0.5 and 1.
                    while (hit && len > 1f)
                    {
                        len *= 0.5f;
                        p2 = bomber.Centre + dir * len;
                        hit = bomber.al.Map.CheckSegmentSwept(bomber.Centre, p2,
                            Bomber.ContactRadius, ref hitPos, ref hitNormal, ref hitAlpha);
                    }

                    if (!hit)
                    {
                        float dist = Vector2.Distance(p2, bomber.Centre);

                        pathLen = dist;
                        direction = dir;
                        destinationPoint = p2;
                        pathFound = true;

                        if (dir == -Vector2.UnitX)
                        {
                            // moving to the left
                            bomber.faceLeft = true;
                        }
                        else if (dir == Vector2.UnitX)
                        {
                            bomber.faceLeft = false;
                        }
                    }


                    // Removing the tried direction means each pass tests a different one, so the
                    // loop ends after at most four passes.
                    vectors.Remove(dir);

                    if (pathFound)
                        break;
                }

                // If no leg was found, direction keeps its previous value, so lastDirection is
                // unchanged.
                lastDirection = direction;

                speed = 0;
                float t = Utils.GetRndVariant(Bomber.MoveTime, MoveTimeVariance); // time of whole path
                float td2 = t / 2f;
                float sqrtd = td2 * td2; // sqrtd means t/2 *t/2

                // Accelerating at accel for half the time t covers accel*(t/2)²/2, which is half
                // of pathLen, and braking mirrors it: pathLen 3 with t 1 gives accel 12 and
                // peakSpeed 6.
                accel = pathLen / sqrtd;
                peakSpeed = accel * td2;
            }

            

            public override void Update(float dt)
            {
                base.Update(dt);

                // Nothing moves or attacks while IsInHotSpot is false; speed and remaining length
                // are kept, so the leg resumes where it stopped.
                if (bomber.IsInHotSpot())
                {                
                    float moveDist = speed * dt;
                    bomber.Centre += direction * moveDist;
                    
                    speed += accel * dt;

                    // Reaching peak speed negates the acceleration, which switches to the braking
                    // half.
                    if (speed > peakSpeed)
                    {
                        speed = peakSpeed;
                        accel = -accel;                    
                    }

                    pathLen -= moveDist;
                    // Snapping to destinationPoint absorbs the last step's overshoot; a
                    // zero-length leg ends at once, because accel, speed and moveDist are all 0
                    // and pathLen is already 0.
                    if (pathLen <= 0)
                    {
                        bomber.Centre = destinationPoint;
                        // Asking for Moving again is how the next leg is started.
                        bomber.SetState("Moving");
                    }

                    bomber.CheckAttack();
                }
            }
        }


        class StunnedState : AIState
        {
            Bomber bomber;
            float time;

            public StunnedState(Bomber b)
                : base("Stunned")
            {
                bomber = b;
            }


            public override void OnEnter()
            {
 	            base.OnEnter();

                // The stun lasts 1.5 s with the suffering eyes shown; after that, the normal eyes
                // return and moving resumes.
                time = 1.5f;
                bomber.SetEyesAnimation(bomber.animSufferEyes);
            }


            public override void Update(float dt)
            {
 	            base.Update(dt);

                time -= dt;
                if (time <= 0)
                {
                    bomber.SetEyesAnimation(bomber.animEyes);
                    bomber.SetState("Moving");
                }
            }
        }
    }
}
