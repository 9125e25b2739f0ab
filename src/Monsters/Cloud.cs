/*
 * Implements a flying cloud monster that drifts around its spawn point and drops lightning bolts
 * on the player below it, and also implements the bolt itself. Cloud runs a small state machine.
 * Idle hands over to Loading when CheckAttack finds the player beneath it, or to Moving after a
 * short random wait. Loading leads to Attacking after half a second, and Attacking spawns a
 * ThunderLine and returns to Idle after one second. CheckAttack stores the bolt's ground target
 * and surface normal in Cloud fields, and AttackingState reads them when it builds the
 * ThunderLine. The bolt rebuilds a jagged polyline every few hundredths of a second, checks the
 * player against it after each rebuild, and removes itself when its lifetime runs out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System;
using Explosive.Effects;

namespace Explosive.Monsters
{
    /// <summary>
    /// A short-lived lightning bolt between two world points, drawn as a chain of line segments
    /// whose inner points are re-randomised on a timer so the bolt flickers.
    /// </summary>
    class ThunderLine : GameObject
    {
        public const float DefaultLifeTime = 1.0f;
        /// <summary>
        /// Capacity of the point buffers. The generator stops adding jitter points one short of
        /// this, so the fixed end point always fits.
        /// </summary>
        const int NPoints = 128;

        static Texture2D _texture, _glowTexture;

        /// <summary>
        /// Seconds between rebuilds of the bolt's shape; each wait is picked at random in this
        /// range.
        /// </summary>
        const float UpdateDelayMin = 0.02f, UpdateDelayMax = 0.05f;
        /// <summary>
        /// Distance from either end within which the sideways jitter is scaled down, and also the
        /// distance from the end point at which point generation stops.
        /// </summary>
        const float RampHeigt = 1;

        /// <summary>
        /// Upper bound of each forward step along the bolt, and the full width of the sideways
        /// jitter band.
        /// </summary>
        const float AreaWidth = 0.8f;

        /// <summary>
        /// Countdown to the next rebuild. It starts at the minimum delay, so no points exist, and
        /// Draw does nothing, until the first rebuild has run.
        /// </summary>
        float needUpdate = UpdateDelayMin;

        AnimatedSpriteEffect groundFX;

        /// <summary>
        /// Remaining life in seconds; Update counts it down and retires the bolt at zero.
        /// </summary>
        public float LifeTime { get { return time; } set { time = value; } }
        float time;

        /// <summary>
        /// Set once the lifetime has run out; Cloud polls it to drop its reference to the bolt.
        /// </summary>
        public bool IsOver;


        Vector2 startPoint, endPoint;

        public float ThunderWidth = 0.07f;
        public bool DamagePlayer = true;

        Vector3 _color;
        Color color, glowColor;


        /// <summary>
        /// points holds the current polyline and dirs holds the unit direction of each segment;
        /// only the first nPoints entries are valid.
        /// </summary>
        Vector2[] points = new Vector2[NPoints];
        Vector2[] dirs = new Vector2[NPoints];

        VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[NPoints * 2];
        short[] triBuffer = new short[(NPoints - 1) * 6];

        /// <summary>
        /// Number of valid entries in points, set at each rebuild; it is at least 2 once the first
        /// rebuild has run.
        /// </summary>
        int nPoints;

        /// <summary>
        /// The ground glow is created only when endPNorm is non-zero, meaning the caller's trace
        /// found a surface. It is placed half a unit above the end point and rotated to match the
        /// surface normal.
        /// </summary>
        public ThunderLine(Game1 g, Vector2 startP, Vector2 endP, Vector2 endPNorm, Color color)
            : base(g, null)
        {
            _color = color.ToVector3();
            this.color = color;
            this.glowColor = color;
            // The glow colour's alpha is 128, about half opacity.
            this.glowColor.A = 128;
            this.startPoint = startP;
            this.endPoint = endP;

            time = DefaultLifeTime;

            if (endPNorm.Length() > 0)
            {
                groundFX = new AnimatedSpriteEffect(al, _glowTexture, endP + new Vector2(0, 0.5f), 0.25f, Animation.Flags.Loop);
                groundFX.SetRotation(Utils.GetRotationFromVector2(endPNorm));
                al.AddEffect(groundFX);
            }
        }

        /// <summary>
        /// Only the glow texture is loaded here. Cloud.Load calls this, so it must run before any
        /// bolt with a ground glow is built.
        /// </summary>
        public static void Load(ContentManager content)
        {
            _glowTexture = content.Load<Texture2D>("Images/Monsters/ThunderGlow");
        }

        /// <summary>
        /// Takes the bolt and its glow out of the game before the lifetime has run out; Cloud calls
        /// this when it is killed.
        /// </summary>
        public void Remove()
        {
            if (groundFX != null)
                al.RemoveEffect(groundFX);
            al.RemoveObject(this);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            time -= dt;

            // At zero the bolt removes itself and its glow, and flags IsOver for the owning cloud.
            if (time <= 0)
            {
                al.RemoveObject(this);
                if (groundFX != null)
                    al.RemoveEffect(groundFX);
                IsOver = true;
            }

            needUpdate -= dt;
            if (needUpdate <= 0)
            {
                // The next rebuild is scheduled 0.02 to 0.05 seconds ahead, which makes the
                // flicker irregular.
                needUpdate = Utils.FRnd(UpdateDelayMin, UpdateDelayMax);

                {
                    int i = 0;
                    points[0] = startPoint;

                    // p walks along the straight start-to-end line. Only the stored points get the
                    // sideways offset, so the offsets never build up along the bolt.
                    Vector2 dir = Vector2.Normalize(endPoint - startPoint);
                    Vector2 perpendicular = Utils.GetVector2Normal(dir);

                    // генерим точки
                    Vector2 p = startPoint;

                    i = 1;
                    // Each step is at most AreaWidth (0.8), which is less than twice RampHeigt, so
                    // p cannot jump past the one-unit zone around the end, and the loop finishes
                    // inside it. If the start is already within one unit of the end, no middle
                    // points are made and the bolt is a single segment.
                    while (Vector2.Distance(p, endPoint) > RampHeigt)
                    {
                        p += dir * Utils.FRnd(0.2f, AreaWidth);
                        // Jitter tapers linearly toward both ends. Example: with p 0.5 from the
                        // end, w = 0.8 * 0.5 / 1 = 0.4, so the offset lies in -0.2..0.2. When p is
                        // near both ends, the start-side taper wins because it is applied last.
                        float w = AreaWidth;
                        if (Vector2.Distance(p, endPoint) < RampHeigt)
                            w = AreaWidth * Vector2.Distance(p, endPoint) / RampHeigt;
                        if (Vector2.Distance(startPoint, p) < RampHeigt)
                            w = AreaWidth * Vector2.Distance(startPoint, p) / RampHeigt;

                        points[i] = p + perpendicular * Utils.FRnd(-w * 0.5f, w * 0.5f);
                        // dirs[i-1] is the direction of the segment that ends at points[i].
                        dirs[i - 1] = Vector2.Normalize(points[i] - points[i - 1]);

                        i++;

                        // Stops at index 126 so that points[127] is left for the end point, which
                        // keeps every write inside the 128-entry arrays however long the bolt is.
                        if (i == points.Length - 1)
                            break;
                    }

                    // The last point is pinned exactly to the target, so the bolt reaches the
                    // surface whatever the jitter was.
                    points[i] = endPoint;
                    dirs[i] = Vector2.UnitY;

                    // Example: a bolt 10 units long whose steps average about 0.5 ends up with
                    // roughly 20 points.
                    nPoints = i + 1;
                }

                // Collision is tested only after a rebuild. The player is therefore checked every
                // 0.02 to 0.05 seconds against the shape just built, not on every frame.
                CheckPlayerCollision();
            }
        }

        /// <summary>
        /// Deals 1 damage if the player's circle touches any segment, and stops at the first hit so
        /// one check never damages twice. Setting DamagePlayer to false makes the bolt harmless.
        /// </summary>
        void CheckPlayerCollision()
        {
            if (!DamagePlayer)
                return;

            for (int i = 0; i < nPoints - 1; i++)
                if (Utils.DistancePointSegment(al.Player.Centre, points[i], points[i + 1]) < al.Player.Radius)
                {
                    al.Player.TakeDamage(this, 1);
                    return;
                }
        }

        void UpdateBuffers()
        {
            for (int i = 0; i < nPoints; i++)
            {
                float width = ThunderWidth;

                Vector3 normal = Vector3.UnitY;

                if (i > 0)
                {
                    Vector3 pr1 = new Vector3(dirs[i].Y, -dirs[i].X, 0);
                    Vector3 pr2 = new Vector3(dirs[i - 1].Y, -dirs[i - 1].X, 0);
                    normal = Vector3.Normalize(pr2 + pr1);
                }

                Vector3 position = new Vector3(points[i].X, points[i].Y, 0);

                vertices[i * 2 + 0].Position = position - normal * width;
                vertices[i * 2 + 1].Position = position + normal * width;

                vertices[i * 2 + 0].TextureCoordinate = new Vector2(0, 0.5f);
                vertices[i * 2 + 1].TextureCoordinate = new Vector2(1, 0.5f);

                if (i > 0)
                {
                    int j = (i - 1) * 6;

                    /// первый

                    triBuffer[j + 0] = (short)((i - 1) * 2);
                    triBuffer[j + 1] = (short)((i) * 2);
                    triBuffer[j + 2] = (short)((i) * 2 + 1);

                    triBuffer[j + 3] = (short)((i - 1) * 2);
                    triBuffer[j + 4] = (short)((i) * 2 + 1);
                    triBuffer[j + 5] = (short)((i - 1) * 2 + 1);
                }
            }
        }



        public override void Draw(SpriteBatch batch)
        {
            if (nPoints == 0)
                return;

            for (int i = 1; i < nPoints; i++)
                al.Map.DrawLine(points[i - 1], points[i], ThunderWidth + 0.07f, Color.Black);


            for (int i = 1; i < nPoints; i++)
                al.Map.DrawLine(points[i - 1], points[i], ThunderWidth, color);

        }
    }


    /// <summary>
    /// A monster with one hit point, driven by the four AIState classes below. It keeps StartPoint
    /// as the anchor for its wandering, and keeps the bolt target found by CheckAttack for
    /// AttackingState to use.
    /// </summary>
    class Cloud : Monster
    {
        /// <summary>
        /// Range of the random cooldown set after each successful CheckAttack. MinAttackDelay also
        /// caps the random idle wait.
        /// </summary>
        public const float MinAttackDelay = 1.5f;
        public const float MaxAttackDelay = 3.0f;

        /// <summary>
        /// Radius used both for the swept path test when moving and for keeping clear of other
        /// monsters.
        /// </summary>
        public const float ContactRadius = 1.0f;

        /// <summary>
        /// Range for the length of one move, in world units.
        /// </summary>
        public const float MinStep = 2;
        public const float MaxStep = 4;

        /// <summary>
        /// A bolt is fired only if the surface below is more than MinThunderLen away; MaxThunderLen
        /// is how far down the target trace reaches.
        /// </summary>
        const float MinThunderLen = 3, MaxThunderLen = 100;

        /// <summary>
        /// Spawn position. A move is refused if it would end 10 or more units from here, and
        /// PickRandom steers the cloud back toward it.
        /// </summary>
        public Vector2 StartPoint;

        Animation idleAnim, movingAnim, attackAnim, loadAnim;

        class IdleState : AIState
        {
            float waitTime;

            Cloud cloud;

            public IdleState(Cloud c)
                : base("Idle")
            {
                this.cloud = c;
            }

            public override void OnEnter()
            {
                base.OnEnter();
                // The idle wait is random between 0.5 and MinAttackDelay, and CheckAttack is tried
                // on every frame of that wait.
                waitTime = Utils.FRnd(0.5f, MinAttackDelay);
                cloud.SetMainAnimation(cloud.idleAnim);
            }

            public override void Update(float dt)
            {
                base.Update(dt);
                waitTime -= dt;

                // An attack takes priority over wandering, so a player passing beneath cuts the
                // wait short.
                if (cloud.CheckAttack())
                {
                    cloud.SetState("Loading");
                    return;
                }
                if (waitTime <= 0)
                    cloud.SetState("Moving");
            }
        }

        class LoadingState : AIState
        {
            float waitTime;
            Cloud cloud;

            public LoadingState(Cloud c)
                : base("Loading")
            {
                this.cloud = c;
            }

            public override void OnEnter()
            {
                base.OnEnter();
                // A fixed half-second wind-up before the bolt. The bolt uses the target
                // CheckAttack stored when loading began, so the player can leave the column during
                // this time.
                waitTime = 0.5f;
                cloud.SetMainAnimation(cloud.loadAnim);
            }

            public override void Update(float dt)
            {
                base.Update(dt);
                waitTime -= dt;
                if (waitTime <= 0)
                {
                    cloud.SetState("Attacking");
                }
            }
        }

        class AttackingState : AIState
        {
            float waitTime;
            Cloud cloud;

            public AttackingState(Cloud c)
                : base("Attacking")
            {
                this.cloud = c;
            }

            public override void OnEnter()
            {
                base.OnEnter();
                // The state lasts one second, the same as ThunderLine.DefaultLifeTime, so the bolt
                // normally expires as the cloud returns to Idle.
                waitTime = 1f;

                cloud.SetMainAnimation(cloud.attackAnim);

                // The bolt runs from the cloud's centre to the stored target; a zero normal means
                // no ground glow. The cloud keeps a reference to the bolt so OnKill can remove it.
                ThunderLine th = new ThunderLine(cloud.al, cloud.Centre, cloud.thunderTarget, cloud.thunderTargetNormal, new Color(255, 200, 130));
                cloud.al.AddObject(th);
                cloud.currentThunderObject = th;
                cloud.al.PlaySound("Thunder");
            }

            public override void Update(float dt)
            {
                base.Update(dt);
                waitTime -= dt;

                if (waitTime <= 0)
                {
                    cloud.SetState("Idle");
                }
            }
        }
        /// <summary>
        /// MovingSpeed is in units per second. The extents are the per-axis distances from
        /// StartPoint beyond which PickRandom steers back, and MaxExtentY also decides when
        /// downward moves are allowed.
        /// </summary>
        const float MovingSpeed = 8;
        const float MaxExtentX = 6;
        const float MaxExtentY = 6;

        /// <summary>
        /// Traces up to MaxThunderLen along direction, and returns true only if something is hit
        /// farther than MinThunderLen from start.
        /// </summary>
        public bool CheckThunderTarget(Vector2 start, Vector2 direction, ref Vector2 target, ref Vector2 norm)
        {
            if (al.Map.CheckSegment(start, start + direction * MaxThunderLen, ref target, ref norm) && Vector2.Distance(start, target) > MinThunderLen)
                return true;

            return false;
        }


        /// <summary>
        /// Picks one straight, axis-aligned move on entry, glides there at MovingSpeed, then
        /// returns to Idle.
        /// </summary>
        class MovingState : AIState
        {
            Cloud cloud;

            Vector2[] dirVec = new Vector2[]
            {
                Vector2.UnitX,
                Vector2.UnitY,
                -Vector2.UnitX,
                -Vector2.UnitY,
            };

            float AbsDistanceX()
            {
                return Math.Abs(game.Player.Centre.X - cloud.Centre.X);
            }

            /// <summary>
            /// A positive result means the cloud is above the player.
            /// </summary>
            float DistanceY()
            {
                return cloud.Centre.Y - game.Player.Centre.Y;
            }


            Vector2 GetDirVector()
            {
                int availHigh = 4;
                if (AbsDistanceX() < 10 && DistanceY() < MaxExtentY)
                    availHigh = 3;

                return dirVec[Utils.Rnd(availHigh)];
            }

            List<Vector2> vectors = new List<Vector2>();
            Game1 game;

            /// <summary>
            /// If the cloud has drifted past the extent from StartPoint on an axis and the way back
            /// is still a candidate, that direction is returned; otherwise the pick is uniform.
            /// Example: a centre 7 units left of StartPoint gives diff.X = -7, so UnitX is chosen
            /// if it is still available. A single candidate is returned as is.
            /// </summary>
            Vector2 PickRandom(List<Vector2> vecs)
            {
                if (vecs.Count == 1)
                    return vecs[0];

                Vector2 diff = cloud.Centre - cloud.StartPoint;

                if (diff.X < -MaxExtentX && vecs.Contains(Vector2.UnitX))
                    return Vector2.UnitX;

                if (diff.X > MaxExtentX && vecs.Contains(-Vector2.UnitX))
                    return -Vector2.UnitX;

                if (diff.Y < -MaxExtentY && vecs.Contains(Vector2.UnitY))
                    return Vector2.UnitY;

                if (diff.Y > MaxExtentY && vecs.Contains(-Vector2.UnitY))
                    return -Vector2.UnitY;

                return vecs[Utils.Rnd(vecs.Count)];
            }

            public MovingState(Cloud c)
                : base("Moving")
            {
                this.cloud = c;
                this.game = cloud.al;
            }

            float pathLen;

            Vector2 direction;
            Vector2 destinationPoint;

            public override void OnEnter()
            {
                base.OnEnter();

                bool ok = false;
                vectors.Clear();
                vectors.Add(Vector2.UnitX);
                vectors.Add(Vector2.UnitY);
                vectors.Add(-Vector2.UnitX);
                // Downward is offered only when the player is at least 10 units away horizontally
                // or the cloud is at least MaxExtentY above them, so the cloud does not sink onto
                // a nearby player.
                if (AbsDistanceX() >= 10 || DistanceY() >= MaxExtentY)
                    vectors.Add(-Vector2.UnitY);

                Vector2 p = Vector2.Zero, n = Vector2.Zero;
                float d = 0;
                destinationPoint = cloud.Centre;

                while (!ok)
                {
                    // When every direction is blocked the state keeps its previous direction and
                    // path, and Update snaps the cloud back to where it is now.
                    if (vectors.Count == 0)
                        return;

                    Vector2 dir = PickRandom(vectors);


                    // Each candidate direction gets a random length between MinStep and MaxStep.
                    float l = Utils.FRnd(MinStep, MaxStep);

                    Vector2 dp = cloud.Centre + dir * l;

                    bool eq = false;
                    while (true)
                    {
                        dp = cloud.Centre + dir * l;

                        // A destination is accepted only if it stays within 10 units of
                        // StartPoint, is clear of every other active monster, and a circle of
                        // ContactRadius can sweep there without hitting the map.
                        if (Vector2.Distance(dp, cloud.StartPoint) < 10 && !IntersectsMonsters(dp))
                        {
                            if (!cloud.al.Map.CheckSegmentSwept(cloud.Centre, dp, ContactRadius, ref p, ref n, ref d))
                                eq = true;
                        }

                        // l starts at no more than MaxStep, so after halving it is always at most
                        // MaxStep, and this loop exits after testing one length.
                        l *= .5f;

                        if (eq || l <= MaxStep)
                            break;
                    }


                    // pathLen is the straight distance to dp and direction is the velocity. Only
                    // horizontal moves change which way the cloud faces; vertical moves keep the
                    // last facing.
                    if (eq)
                    {
                        pathLen = Vector2.Distance(dp, cloud.Centre);
                        direction = dir * MovingSpeed;
                        destinationPoint = dp;
                        ok = true;

                        if (dir == -Vector2.UnitX)
                            cloud.faceLeft = true;
                        else if (dir == Vector2.UnitX)
                            cloud.faceLeft = false;
                    }

                    // The tried direction is removed whether or not it worked, so the outer loop
                    // tries each candidate at most once and then ends.
                    vectors.Remove(dir);
                }
            }

            /// <summary>
            /// Uses ContactRadius for the cloud and each monster's own Radius, so an overlap means
            /// the centres are closer than the sum of the two.
            /// </summary>
            bool IntersectsMonsters(Vector2 pt)
            {
                foreach (Monster m in game.ActiveMonsters)
                {
                    if (m != cloud)
                        if (Vector2.Distance(pt, m.Centre) < ContactRadius + m.Radius)
                            return true;
                }

                return false;
            }

            public override void Update(float dt)
            {
                base.Update(dt);
                // pathLen counts down by speed × dt; at MovingSpeed 8, a 3-unit move takes 0.375
                // seconds. The last frame can overshoot, so the centre is snapped onto the
                // destination.
                cloud.Centre += direction * dt;
                pathLen -= direction.Length() * dt;
                if (pathLen <= 0)
                {
                    cloud.Centre = destinationPoint;
                    cloud.SetState("Idle");
                }
            }
        }

        /// <summary>
        /// Frames are square slices of the texture, as wide as the texture is tall, and each later
        /// animation is built from the previous one. The states are registered before SetState
        /// names one, and a single hit point means any damage kills the cloud.
        /// </summary>
        public Cloud(Game1 g, Vector2 pos)
            : base(g, _texture)
        {
            this.Centre = pos;
            StartPoint = pos;

            int s = _texture.Height;

            idleAnim = new Animation(_texture, new Rectangle(0, 0, s, s), Animation.Flags.MobFace | Animation.Flags.Loop);
            idleAnim.AddSimpleSequence(1, 0.2f);

            loadAnim = new Animation(idleAnim, Animation.Flags.MobEyesAnchor);
            loadAnim.AddSimpleSequence(5, 0.1f);

            attackAnim = new Animation(loadAnim, Animation.Flags.MobFace | Animation.Flags.Loop);
            attackAnim.AddSimpleFrame(0.05f);
            attackAnim.AddSimpleFrame(0.05f);

            animRolling = new Animation(attackAnim, Animation.Flags.Loop);
            animRolling.AddSimpleFrame(1);

            SetMainAnimation(idleAnim);

            AddState(new IdleState(this));
            AddState(new MovingState(this));
            AddState(new LoadingState(this));
            AddState(new AttackingState(this));

            SetState("Idle");


            MaxHealth = 1;
            Health = 1;
        }

        /// <summary>
        /// Must run before any Cloud is constructed, because the constructor reads the texture's
        /// height; it also loads the bolt's glow texture.
        /// </summary>
        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/Cloud");
            ThunderLine.Load(content);
        }

        ThunderLine currentThunderObject;

        Vector2 thunderTarget, thunderTargetNormal;

        /// <summary>
        /// Attack cooldown. Update counts it down, and CheckAttack refuses to fire while it is
        /// positive.
        /// </summary>
        float attackTime;

        bool faceLeft;

        public override void Update(float dt)
        {
            base.Update(dt);

            if (attackTime > 0)
                attackTime -= dt;

            FlipSprite(faceLeft);

            // When the bolt reports IsOver, the reference is released so OnKill does not try to
            // remove a bolt that is already gone.
            if (currentThunderObject != null && currentThunderObject.IsOver)
                currentThunderObject = null;
        }

        /// <summary>
        /// Kill scores are fixed: 1000 for a splash kill and 300 for a direct one.
        /// </summary>
        public override int SplashKillScore
        {
            get
            {
                return 1000;
            }
        }
        public override int DirectKillScore
        {
            get
            {
                return 300;
            }
        }
        protected static Texture2D _texture;
        public static Texture2D MainTexture
        {
            get { return _texture; }
        }

        /// <summary>
        /// Removes a bolt that is still active together with the cloud, so the bolt does not
        /// outlive it.
        /// </summary>
        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);
            if (currentThunderObject != null)
            {
                currentThunderObject.Remove();
                currentThunderObject = null;
            }
        }

        /// <summary>
        /// Fires only when the cooldown has expired, the player is more than MinThunderLen below
        /// and within 4 units horizontally, and the cloud is on screen. Example: a cloud at y=10
        /// over ground at y=2 gives a gap of 8, which is more than 3. The target and normal are
        /// then stored, a 1.5 to 3 second cooldown starts, and Loading follows.
        /// </summary>
        bool CheckAttack()
        {
            if (attackTime <= 0)
            {
                if ((Centre.Y - al.Player.Centre.Y > MinThunderLen) && (Math.Abs(Centre.X - al.Player.Centre.X) < 4))
                {
                    if (al.Map.IsInView(Centre))
                    {
                        Vector2 target = new Vector2(Centre.X, Centre.Y - MaxThunderLen), norm = Vector2.Zero;

                        // Traces straight down. If nothing is hit, target stays at the end of the
                        // trace and the normal stays zero, so the bolt has no ground glow.
                        al.Map.CheckSegment(Centre, new Vector2(Centre.X, Centre.Y - MaxThunderLen), ref target, ref norm);

                        if (Centre.Y - target.Y > MinThunderLen)
                        {
                            attackTime = Utils.FRnd(MinAttackDelay, MaxAttackDelay);
                            thunderTarget = target;
                            thunderTargetNormal = norm;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
