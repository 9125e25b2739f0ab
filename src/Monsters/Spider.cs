/*
 * Spiders hang from a thread, bob up and down between fixed limits, dodge incoming bombs and lob
 * bullets that turn into webs. The constructor probes the map above and below the start point to
 * fix the thread anchor and the top and bottom limits. Update then drives a State machine: Idle
 * waits a random time, Moving and Rushing travel to a Y target, and CheckThreat can cut in with
 * Rushing. A SpiderBullet falls under gravity; when its swept path hits the map, it spawns a
 * SpiderWeb that stops or slows touching objects and expires. The nested AIState classes express
 * similar behaviour through named states.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Explosive.Monsters
{
    /*
     * Web
     */
    class SpiderWeb : GameObject
    {
        public const float CollisionRadius = 0.2f;
        public const float PhysicalRadius = 0.5f;

        private Animation anim;
        private static Texture2D _texture;

        public override string ClassName
        {
            // Reports the runtime type name, so subclasses report their own names.
            get { return this.GetType().Name; }
        }


        /// <summary>
        /// A web lasts 15 s unless a player touch shortens its life or damage removes it.
        /// </summary>
        private float lifeTime = 15f;

        public SpiderWeb(Game1 g,Vector2 pos)
            : base(g, _texture)
        {
            Centre = pos;
            Radius = CollisionRadius;
            // Eight square frames of 0.05 s each, 0.4 s in all, the same span a player touch
            // leaves the web.
            anim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height));
            anim.AddSimpleSequence(8, 0.05f);
            SetMainAnimation(anim);
            RequestOnCollision = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            lifeTime -= dt;
            if (lifeTime < 0)
            {
                al.RemoveObject(this);
            }
        }

        /// <summary>
        /// Checks run in order and return on the first match. A Bomb is stopped, a BigBomb keeps
        /// 40% of its speed, and a Player keeps 60% and caps the web's remaining life at 0.4 s.
        /// Each call applies the factor again.
        /// </summary>
        public override void OnCollision(GameObject g)
        {
            base.OnCollision(g);

            if (g is Bomb)
            {
                g.Velocity = Vector2.Zero;
                return;
            }

            if (g is BigBomb)
            {
                g.Velocity *= 0.4f;
                return;
            }

            if (g is Player)
            {
                g.Velocity *= 0.6f;
                if (lifeTime > 0.4f)
                {
                    lifeTime = 0.4f;
                }
            }
        }

        /// <summary>
        /// Any damage destroys the web outright.
        /// </summary>
        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            al.RemoveObject(this);

        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/SpiderWeb");
        }

    }

    /*
     * Spider Bullet
     */
    class SpiderBullet : GameObject
    {
        private static Texture2D _texture;
        private Vector2 lastCentre;

        /// <summary>
        /// dir becomes the velocity, so its length is the speed; TryAttack passes a length of 10.
        /// </summary>
        public SpiderBullet(Game1 g,Vector2 pos,Vector2 dir)
            : base(g,_texture)
        {
            Centre = pos;
            Velocity = dir;
            lastCentre = Centre;
            ApplyGravity(true);

            Radius = 0.2f;
            RequestOnCollision = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            Vector2 pos = Vector2.Zero;
            Vector2 normal = Vector2.Zero;

            // Tests the path moved since the last frame, so a wall crossed between frames is still
            // caught. The web is placed 0.5 units out from the hit point along the surface normal.
            if (al.Map.CheckSegment(Centre, lastCentre, ref pos, ref normal))
            {
                al.AddObject(new SpiderWeb(al, pos + normal * 0.5f));
                al.RemoveObject(this);
            }
            // Updated only after the check, so the next frame's segment starts where this one
            // ended.
            lastCentre = Centre;
        }

        public override void OnCollision(GameObject g)
        {
            base.OnCollision(g);
            if (g is Player)
            {
                // Only a confirmed overlap with a player costs one health point and removes the
                // bullet.
                if (CollidingWith(g))
                {
                    (g as Player).TakeDamage(this, 1);


                    al.RemoveObject(this);
                }
            }
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/SpiderBullet");
        }
    }
    /* 
     * Spider
     */
    class Spider : Monster
    {
        protected static Texture2D _texture;
        public static Texture2D MainTexture
        {
            get
            {
                return _texture;
            }
        }


        /// <summary>
        /// Sets the speeds and distances of the dodge moves in CheckThreat.
        /// </summary>
        private const float BaseSpeed = 4f;

        private const float FlameLoadTime = 0.3f;
        private const float FlameReloadTime = 2f;
        private const float FlamingRange = 5f;
        private const float FlamesDelay = 0.02f;
        private const bool CanTurnAround = false;

        /// <summary>
        /// A shot is followed by a random delay between these bounds. AttackRange limits both
        /// shooting and the bomb scan.
        /// </summary>
        private const float MinAttackDelay = 0.5f;
        private const float MaxAttackDelay = 3.5f;
        private const float AttackRange = 6f;
        private const float AttackIdleTime = 0.4f;
        private const float AttackTotalTime = 1.2f;


        private enum State
        {
            Idle,
            Moving,
            Rushing,
            Attacking
        }
        private State state = State.Idle;

        /// <summary>
        /// Only Y matters for movement; the X coordinate comes from topPoint, which shares the
        /// start X.
        /// </summary>
        private Vector2 targetPos;

        private float idleTime;
        /// <summary>
        /// Keeps the value idleTime started from, so their difference is the idle time elapsed.
        /// </summary>
        private float startingIdleTime;
        /// <summary>
        /// Starts at zero, so a shot can be tried from the first Update.
        /// </summary>
        private float attackTime;
        private Animation walk;
        private Animation idle;
        private Animation spit;

        /// <summary>
        /// topPoint and bottomPoint are the highest and lowest Y the spider reaches; attachPoint is
        /// where its thread is drawn from.
        /// </summary>
        Vector2 topPoint;
        Vector2 bottomPoint;
        Vector2 attachPoint;

        public Spider(Game1 g, Vector2 startPoint)
            : base(g, _texture)
        {
            int size = _texture.Height;

            idle = new Animation(_texture, new Rectangle(0, 0, size, size), Animation.Flags.LoopBack | Animation.Flags.Mirrored);
            idle.AddSimpleSequence(1, 0.1f);

            walk = new Animation(_texture, new Rectangle(0, 0, size, size), Animation.Flags.LoopBack | Animation.Flags.Mirrored);
            walk.AddSimpleSequence(2, 0.1f);

            am = new Vector2(BaseSpeed, 0);

            SetMainAnimation(idle);

            animRolling = new Animation(walk, Animation.Flags.Loop);
            animRolling.AddSimpleFrame(1);

            Centre = startPoint;
            Radius = 0.5f;
            Health = 1;

            Vector2 pos = Vector2.Zero;
            Vector2 normal = Vector2.Zero;


            // Probes 20 units toward +Y. On a hit, the thread anchors at the hit point and the top
            // limit sits one radius lower. Without a hit, the start point serves as both.
            if (!al.Map.CheckSegment(startPoint, new Vector2(startPoint.X, startPoint.Y + 20), ref pos, ref normal))
            {
                topPoint = startPoint;
                attachPoint = startPoint;
            }
            else
            {
                topPoint = pos - new Vector2(0, Radius);
                attachPoint = pos;
            }

            // The lowest point the spider may descend to is found by probing 10 units down. The
            // limit is one radius above the floor found or, with no floor in that range, above
            // the probe end.
            Vector2 p = startPoint - new Vector2(0, 10);
            if (!al.Map.CheckSegment(startPoint, p, ref pos, ref normal))
            {
                bottomPoint = p + new Vector2(0, Radius);
            }
            else
            {
                bottomPoint = pos + new Vector2(0, Radius);
            }

        }

        /// <summary>
        /// Also loads the bullet and web textures, which the spider's attacks need.
        /// </summary>
        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/Spider");
            SpiderBullet.Load(content);
            SpiderWeb.Load(content);
        }


        /// <summary>
        /// Walking plays at double speed while rushing. Attacking only changes the state and keeps
        /// the current animation.
        /// </summary>
        private void SetState(State st)
        {
            state = st;

            if (st == State.Idle)
            {
                SetMainAnimation(idle);
                return;
            }
            if (st == State.Moving)
            {
                SetMainAnimation(walk);
                walk.TimeScale =1.0f;
                return;
            }
            if (st == State.Rushing)
            {
                SetMainAnimation(walk);
                walk.TimeScale = 2.0f;
                return;
            }

        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (Dying)
            {
                return;
            }

            attackTime -= dt;


            // Once attackTime runs out, each frame outside Rushing rolls for a shot. TryAttack
            // resets the timer only when the player is in range, so out of range the roll repeats
            // every frame.
            if (state != State.Rushing)
            {
                if (attackTime <= 0f)
                {
                    if (Utils.FRnd() > 0.9f)
                    {
                        TryAttack();
                    }
                }
            }


            if (state == State.Idle)
            {
                idleTime -= dt;
                // idleTime starts at zero, so the first Update leaves Idle at once.
                if (idleTime <= 0)
                {
                    // Picks a Y between the limits: with top 8, bottom 2 and a roll of 0.5, the
                    // target is 5. Velocity points toward it at a random speed between 1 and 4.
                    targetPos = topPoint - new Vector2(0, Utils.FRnd() * (topPoint.Y - bottomPoint.Y));
                    Velocity = new Vector2(0, Math.Sign(targetPos.Y - Centre.Y) * Utils.FRnd(1, 4));
                    SetState(State.Moving);
                }
                // Bombs are ignored during the first 0.2 s of each idle spell.
                if (startingIdleTime - idleTime > 0.2f)
                {
                    CheckThreat(dt);
                }
            }

            else if (state == State.Moving || state == State.Rushing)
            {

                /* Check target */
                if ((Velocity * dt).Length() > Math.Abs(targetPos.Y - Centre.Y))
                {
                    Centre = targetPos;
                }
                else {
                    Centre += Velocity * dt;
                }

                // If the target already equals the centre, velocity is zero and this test returns
                // to Idle at once.
                if (targetPos == Centre)
                {
                    SetState(State.Idle);
                    ResetIdleTime();
                }
                // Rushing skips threat checks, so a dodge runs to its end.
                if (state != State.Rushing)
                {
                    CheckThreat(dt);
                }
            }


            // Faces the player, flipping the sprite when the player has the lower X.
            am.X = Math.Sign(al.Player.Centre.X - Centre.X);
            FlipSprite(am.X < 0);

        }

        /// <summary>
        /// Scans active objects for the first bomb within AttackRange whose X velocity points
        /// toward the spider. It measures the spider's distance to the next 6 units of that bomb's
        /// straight path. A distance under two radii (1.0) counts as a threat, and the spider
        /// rushes away from the side the path passes.
        /// </summary>
        private void CheckThreat(float dt)
        {
            Bomb threat = null;
            bool up = false;


            foreach (GameObject o in al.ActiveObjects)
            {
                if (o is Bomb)
                {
                    float dist = Vector2.Distance(o.Centre, Centre);
                    if (dist < AttackRange)
                    {
                        if (Math.Sign(Centre.X - o.Centre.X) == Math.Sign(o.Velocity.X))
                        {
                            /* Bomb closer then attack range and flying towards us */
                            Vector2 p = Vector2.Zero;
                            // p receives the closest point of the path to the spider.
                            float d = Utils.DistancePointSegment(Centre, o.Centre, o.Centre + Vector2.Normalize(o.Velocity) * AttackRange, ref p);
                            if (d < Radius * 2)
                            {
                                /* Bomb flying towards us and not far away */
                                threat = o as Bomb;
                                // Set when the closest point lies at lower Y than the spider.
                                if (p.Y < Centre.Y)
                                {
                                    up = true;
                                }
                                break;
                            }
                        }
                    }

                }
            }

            if (threat != null)
            {

                // The spider heads away from the path's side unless it has 2 units of room or less
                // on the far side. For example, with up false, Centre.Y 5 and bottomPoint.Y 2, the
                // room is 3. It moves toward lower Y by 4 to 6 units, clamped at 2, at a speed of
                // 5 to 7.
                if ((!up && Centre.Y - bottomPoint.Y > 2) ||
                    (up && topPoint.Y - Centre.Y < 2))
                {
                    Velocity = new Vector2(0, -Utils.FRnd(BaseSpeed+1, BaseSpeed + 3));
                    targetPos = Centre - new Vector2(0, Utils.FRnd(BaseSpeed, BaseSpeed + 2));
                    if (targetPos.Y < bottomPoint.Y)
                    {
                        targetPos.Y = bottomPoint.Y;
                    }
                }
                else
                {
                    // Toward higher Y at a speed of 6 to 8, by 4 to 6 units, clamped at topPoint.
                    Velocity = new Vector2(0, Utils.FRnd(BaseSpeed + 2, BaseSpeed + 4));
                    targetPos = Centre + new Vector2(0, Utils.FRnd(BaseSpeed, BaseSpeed + 2));
                    if (targetPos.Y > topPoint.Y)
                    {
                        targetPos.Y = topPoint.Y;
                    }
                }
                // Either way the spider rushes to its dodge target at once, idle or moving.
                SetState(State.Rushing);
            }
        }

        private void TryAttack()
        {
            // The aim is raised by half the horizontal gap plus up to 10% of that, either way. A
            // gap of 4 aims 2 ± 0.2 above the player, and the bullet leaves at speed 10. A fresh
            // delay is drawn only when a shot is fired.
            if (Vector2.Distance(al.Player.Centre, Centre) < AttackRange)
            {
                Vector2 p = al.Player.Centre;
                float scale = Math.Abs(Centre.X - p.X) * 0.5f;
                p.Y += scale + Utils.FRnd(-1, 1) * scale * 0.1f;
                al.AddObject(new SpiderBullet(al, Centre, Vector2.Normalize(p - Centre) * 10));
                attackTime = Utils.FRnd(MinAttackDelay, MaxAttackDelay);
            }
        }


        private void ResetIdleTime()
        {
            idleTime = Utils.FRnd(1.5f);
            // Update measures elapsed idle time against this copy.
            startingIdleTime = idleTime;
        }

        public override void Draw(SpriteBatch batch)
        {
            // The thread line is hidden while the spider is dying or the editor is active.
            if ((!Dying) && (!al.editorActive))
            {
                al.Map.DrawLine(attachPoint, Centre, Color.LightGray);
            }

            base.Draw(batch);
        }

        public override int SplashKillScore
        {
            get
            {
                return 300;
            }
        }

        public override int DirectKillScore
        {
            get
            {
                return 400;
            }
        }

        /*
         * AI states
         */
        private class AIIdle : AIState
        {
            private Spider spider;
            private float idleTime;
            private float startingIdleTime;
            private float attackDelay;

            public AIIdle(Spider obj)
                : base("Idle")
            {
                spider = obj;
            }

            public override void OnEnter()
            {
                base.OnEnter();
                ResetIdleTime();
                // Draws a random delay between MinAttackDelay and MaxAttackDelay.
                attackDelay = Utils.FRnd(MinAttackDelay, MaxAttackDelay);
                spider.SetMainAnimation(spider.idle);
            }

            /// <summary>
            /// An expired attack delay takes precedence over the end of idling, and both end the
            /// frame before the threat check.
            /// </summary>
            public override void Update(float dt)
            {
                base.Update(dt);

                attackDelay -= dt;
                if (attackDelay <= 0)
                {
                    spider.SetState("Attack");
                    return;
                }

                idleTime -= dt;
                if (idleTime <= 0)
                {
                    spider.SetState("Moving");
                    return;
                }

                spider.CheckThreat(dt);
            }

            private void ResetIdleTime()
            {
            }
        }

        private class AIAttack : AIState
        {
            private Spider spider;

            public AIAttack(Spider obj)
                : base("Attack")
            {
                spider = obj;
            }

            public override void OnEnter()
            {
                // Fires one bullet at speed 10 in a random direction, with an angle from -π to π,
                // then returns straight to Idle.
                double angle = Utils.FRnd(-1, 1) * Math.PI;
                spider.al.AddObject(new SpiderBullet(spider.al, spider.Centre, new Vector2((float)(Math.Cos(angle) * 10), (float)(Math.Sin(angle) * 10))));
                spider.SetState("Idle");
            }
        }

        private class AIMoving : AIState
        {
            private Spider spider;

            public AIMoving(Spider obj)
                : base("Moving")
            {
                spider = obj;
            }

            public override void OnEnter()
            {
                base.OnEnter();
                spider.targetPos = spider.topPoint - new Vector2(0, Utils.FRnd() * (spider.topPoint.Y - spider.bottomPoint.Y));
                // Picks a target between the limits as Update does, at a speed of 1 plus a random
                // amount up to 3.
                spider.Velocity = new Vector2(0, Math.Sign(spider.targetPos.Y - spider.Centre.Y) * (1 + Utils.FRnd(3)));
            }

            public override void Update(float dt)
            {
                base.Update(dt);
                spider.CheckThreat(dt);

                int dir = Math.Sign(spider.targetPos.Y - spider.Centre.Y);
                spider.Centre += spider.Velocity * dt;
                // A change in the sign of the remaining distance means the step reached or passed
                // the target, so Y snaps onto it and the spider idles.
                if (Math.Sign(spider.targetPos.Y - spider.Centre.Y) != dir)
                {
                    spider.Centre = new Vector2(spider.Centre.X, spider.targetPos.Y);
                    spider.SetState("Idle");
                }
            }
        }

        private class AIRushing : AIState
        {
            private Spider spider;

            public AIRushing(Spider obj)
                : base("Rushing")
            {
                spider = obj;
            }

            public override void OnEnter()
            {
                base.OnEnter();
            }

            /// <summary>
            /// Moves with the target and velocity that CheckThreat set, without checking for new
            /// threats.
            /// </summary>
            public override void Update(float dt)
            {
                base.Update(dt);

                int dir = Math.Sign(spider.targetPos.Y - spider.Centre.Y);
                spider.Centre += spider.Velocity * dt;
                if (Math.Sign(spider.targetPos.Y - spider.Centre.Y) != dir)
                {
                    spider.Centre = new Vector2(spider.Centre.X, spider.targetPos.Y);
                    spider.SetState("Idle");
                }
            }
        }

    }
}
