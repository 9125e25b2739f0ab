/*
 * Dragon boss made of a head and a chain of eleven segments that trail behind it. The head steers
 * toward a target direction that flips at four fixed bounds and moves at a speed picked once in
 * the constructor. Each frame it places every segment behind the one ahead of it through
 * SetMotion. The segments take the bomb hits and share the head's damageTimer as a cooldown. A
 * destroyed segment explodes itself and everything behind it, and reports each loss through
 * RemoveElement. On a random delay the head fires a five-way fan of fireballs at the player.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters
{
    class Boss4 : Monster
    {
        public const float AttackDelay = 3f;
        private Animation idleAnim;
        private Animation movingAnim;
        private Animation attackAnim;
        private float colorTime = 0;
        private static Texture2D headTexture;
        private static Texture2D bodyTexture;
        private static Texture2D tailTexture;
        /// <summary>
        /// The list runs from the segment nearest the head (index 0) to the tail (last), and each
        /// segment's next points to the one behind it.
        /// </summary>
        private List<DragonElement> elements = new List<DragonElement>();
        
        /// <summary>
        /// These are limits for the head's Centre; TopBound is the upper Y limit (15) and
        /// BottomBound the lower one (5).
        /// </summary>
        private const float LeftBound = 8;
        private const float RightBound = 22;
        private const float TopBound = 15;
        private const float BottomBound = 5;

        /// <summary>
        /// This is the weight of targetDirection added to direction per second before
        /// renormalising. For example, at dt 0.016 the heading gains 0.064 of the target each
        /// frame, so reversals curve instead of snapping.
        /// </summary>
        private const float TurnSpeed = 4;        
        private const float MinSpeed = 5;
        private const float MaxSpeed = 6;

        public const float MaxDamageTimer = 0.1f;
        /// <summary>
        /// A segment deals a hit only when this is at or below zero, and then resets it to
        /// MaxDamageTimer. Update counts it down.
        /// </summary>
        public float damageTimer = MaxDamageTimer;

        private bool isEntering = true;
        float speed = 3;

        private Vector2 direction;
        private Vector2 targetDirection;
        private Vector2 initialDirection;

        private int bounceCount = 0;

        private float attackTime = AttackDelay;
        private float dropTime = 0f;

        public Boss4(Game1 g, Vector2 pos)
            : base(g, headTexture)
        {
            MaxHealth = 24;
            RegenerateHealth = false;
            BasicBombDamage = false;
            Centre = pos;            

            SetEyesAnimation(null);

            // Health rises from the tail toward the head: the tail has 4 and the body segments
            // have 5 to 14. So elements[0], next to the head, holds 14 and the segment in front of
            // the tail holds 5.
            int health = 4;
            DragonElement tail = new DragonElement(al, this, health, tailTexture, 1.5f, -Vector2.UnitX);
            al.AddObject(tail);
            elements.Add(tail);
            DragonElement element = tail;
            for(int i = 0; i < 10; i++)
            {
                health++;
                DragonElement newEl = new DragonElement(al, this, health, bodyTexture, 1.5f, -Vector2.UnitX);
                al.AddObject(newEl);
                // Inserting at the front keeps elements ordered from head to tail, even though the
                // chain is built starting from the tail.
                elements.Insert(0, newEl);
                newEl.next = element;
                element = newEl;
            }

            idleAnim = new Animation(headTexture, new Rectangle(0, 0, headTexture.Height, headTexture.Height), Animation.Flags.Loop);
            idleAnim.AddSimpleSequence(1, 0.05f);
            SetMainAnimation(idleAnim);

            Radius = 1;

            attackTime = AttackDelay;
            direction = new Vector2(-4, 0);

            Health = MaxHealth;
            // Generate a random initial direction-vector
            Vector2 vec = new Vector2(Utils.FRnd(0, 1), Utils.FRnd(0, 1));
            // This guards Normalize against a zero-length vector.
            if (vec.Length() == 0)
                vec = Vector2.UnitY;
            else vec = Vector2.Normalize(vec);
            initialDirection = vec;
            targetDirection = vec;

            // The starting heading is forced leftward or straight vertical. CheckBounds later
            // switches the target X between initialDirection.X and its negation.
            if (targetDirection.X > 0)
                targetDirection.X = -targetDirection.X;

            direction = targetDirection;

            speed = Utils.FRnd(MinSpeed, MaxSpeed);
        }

        public static void Load(ContentManager content)
        {
            headTexture = content.Load<Texture2D>("Images/Bosses/BossDragonHead copy");
            bodyTexture = content.Load<Texture2D>("Images/Bosses/BossDragonBody");
            tailTexture = content.Load<Texture2D>("Images/Bosses/BossDragonTail");
        }

        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            // The red tint applies only to hits above 1 or once BasicBombDamage is on. colorTime
            // restarts on every hit, and Update turns the colour back to white when it runs out.
            if (amount > 1 || BasicBombDamage)
            {
                SpriteColor = Color.Red;
            }
            colorTime = 0.2f;
        }

        public override void Draw(SpriteBatch batch)
        {
              base.Draw(batch);
              if (!Dying)
              {
                  // This is a health bar 3 units above the head: a black 4-unit line with a yellow
                  // line scaled by Health/MaxHealth over it. For example, 12 of 24 health gives a
                  // 2-unit yellow line.
                  Vector2 pos = Centre + new Vector2(-2, 3);
                  // Draw rectangle
                  al.Map.DrawLine(pos, pos + new Vector2(4, 0), 0.25f, Color.Black);
                  al.Map.DrawLine(pos, pos + new Vector2(4f * Health / MaxHealth, 0), 0.2f, Color.Yellow);
              }
        }

        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);
            SpriteColor = Color.White;
            // Exploding the first segment cascades through next to every segment still linked
            // behind it.
            if (elements.Count > 0)
                elements[0].Explode();
            int fruits = 48;
            // Clears the arena: fireballs in flight explode, and big bombs dissolve unless the
            // player is carrying them.
            foreach(GameObject obj in al.ActiveObjects)
            {
                if (obj is FlamerFireBall)
                    (obj as FlamerFireBall).Explode();
                if (obj is BigBomb)
                {
                    BigBomb b = obj as BigBomb;
                    if (al.Player.carriedObject != obj)
                        b.Dissolve();
                }
            }
            al.bonusManager.SpawnFruits(Centre, fruits, MathHelper.Pi / 3);
        }

        public Vector2 GetBonusSpawnPoint()
        {
            return Centre;
        }

        /// <summary>
        /// Called by each segment as it explodes. The segment in front of it loses its link, so a
        /// later explosion there does not reach segments already gone. Losing the last segment
        /// while alive leaves the head with Health 2 over MaxHealth 1, so the finishing hits come
        /// from the now-enabled basic bomb damage.
        /// </summary>
        public void RemoveElement(DragonElement e)
        {
            int i = elements.IndexOf(e);
            if (i > 0)
                elements[i - 1].next = null;
            elements.Remove(e);
            if(elements.Count == 0 && Health > 0)
            {
                Health = 2;
                MaxHealth = 1;
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            if (Dying)
                return;

            // This is set each frame once no segment is left; by then RemoveElement has already
            // cut MaxHealth to 1 if the head was still alive.
            if (elements.Count == 0)
                BasicBombDamage = true; // Dragon is vulnerable now
            
            attackTime -= dt;
            // Shoot also draws the next delay, so attackTime only needs counting down here.
            if(attackTime <= 0)
            {
                Shoot();
            }

          
                // Steering blends the target into the heading and renormalises it, then moves the
                // head at its fixed speed.
                direction += targetDirection * TurnSpeed * dt;
                if (direction.Length() > 0)
                    direction.Normalize();
                Velocity = direction * speed;
                Centre += Velocity * dt;

                // CheckBounds only changes targetDirection, so the head can drift past a bound for
                // a while as it turns back.
                CheckBounds();
                if (colorTime > 0)
                {
                    colorTime -= dt;
                    if (colorTime <= 0)
                        SpriteColor = Color.White;
                }

                if (elements.Count > 0)
                {
                    // Segments are placed in order from the head, each one using the position and
                    // direction its leader received earlier in this same loop.
                    elements[0].SetMotion(Centre, Vector2.Normalize(Velocity));
                    for (int i = 1; i < elements.Count; i++)
                    {
                        elements[i].SetMotion(elements[i - 1].Centre, elements[i - 1].Direction);
                    }
                }
           
            damageTimer -= dt;
                        
            GetMainAnimation().Rotation = Utils.GetRotationFromVector2(direction);
        }

        private void Shoot()
        {
            // The next attack comes after a new delay from Utils.FRnd(1.5f, 4.5f).
            attackTime = Utils.FRnd(1.5f, 4.5f);
            // The aimed fireball goes first, then two pairs turned by Pi/6 and Pi/3 (30 and 60
            // degrees) to each side, all at speed 9. The side directions come from the (sin, cos)
            // of each shifted angle.
            Vector2 dir = Vector2.Normalize(al.Player.Centre - Centre);
            float scale = 9;
            
            al.AddObject(new FlamerFireBall(al, Centre, dir * scale));

            float angle = Utils.GetRotationFromVector2(dir);
            float off = MathHelper.Pi / 6;
            float leftAngle = angle + off;
            float rightAngle = angle - off;
            Vector2 left = new Vector2((float)Math.Sin(leftAngle), (float)Math.Cos(leftAngle));
            Vector2 right = new Vector2((float)Math.Sin(rightAngle), (float)Math.Cos(rightAngle));
            al.AddObject(new FlamerFireBall(al, Centre, left * scale));
            al.AddObject(new FlamerFireBall(al, Centre, right * scale));

            float leftAngle2 = angle + off * 2;
            float rightAngle2 = angle - off * 2;
            Vector2 left2 = new Vector2((float)Math.Sin(leftAngle2), (float)Math.Cos(leftAngle2));
            Vector2 right2 = new Vector2((float)Math.Sin(rightAngle2), (float)Math.Cos(rightAngle2));
            al.AddObject(new FlamerFireBall(al, Centre, left2 * scale));
            al.AddObject(new FlamerFireBall(al, Centre, right2 * scale));
        }

        private void CheckBounds()
        {
            // Past a bound, the matching target component is set from the initial heading's
            // magnitude. For example, with initialDirection (0.6, 0.8), passing RightBound sets
            // target X to -0.6, and passing LeftBound sets it back to 0.6.
            bool bX = false;
            bool bY = false;
            if (Centre.X < LeftBound)
            {
                targetDirection.X = initialDirection.X;
                bX = true;
            }
            if (Centre.X > RightBound)
            {
                targetDirection.X = -initialDirection.X;
                bX = true;
            }
            if (Centre.Y > TopBound)
            {
                targetDirection.Y = -initialDirection.Y;
                bY = true;
            }
            
            if (Centre.Y < BottomBound)
            {
                targetDirection.Y = initialDirection.Y;
                bY = true;
            }
            if (bX)
                bounceCount++;
            if (bY)
                bounceCount++;
        }

        /// <summary>
        /// Killing the head gives no score, whether direct or by splash.
        /// </summary>
        public override int SplashKillScore
        {
            get { return 0; }
        }

        public override int DirectKillScore
        {
            get { return 0; }
        }
    }

    /// <summary>
    /// One segment of the chain. Its leader positions it through SetMotion, it turns its own sprite
    /// toward the leader's direction in Update, and it takes bomb hits on behalf of the head.
    /// </summary>
    class DragonElement : GameObject
    {
        private float colorTime = 0;
        private Boss4 head;
        private int health;
        public DragonElement next;
        private Vector2 parentPosition;
        private Animation anim;

        private float distance;
        private Vector2 direction;
        /// <summary>
        /// This is the leader's direction from the last SetMotion call, and Update turns direction
        /// toward it.
        /// </summary>
        private Vector2 targetVector;

        public Vector2 Direction
        {
            get { return direction; }
        }

        public DragonElement(Game1 g, Boss4 head, int health, Texture2D tex, float offset, Vector2 dir)
            : base(g, tex)
        {
            this.head = head;
            anim = new Animation(tex, Animation.Flags.Loop);
            anim.AddFrame(new Rectangle(0, 0, tex.Width, tex.Height), 0.1f);
            SetMainAnimation(anim);
            distance = offset;
            direction = dir;
            TriggersCollisions = true;
            RequestOnCollision = true;
            Radius = 1;
            this.health = health;
        }

        public override void OnCollision(GameObject g)
        {
            base.OnCollision(g);
            // A touching bomb always explodes, but the segment loses health only when the head's
            // shared damageTimer has run out. Each such hit also throws a BigBomb from the
            // segment, with velocity X from FRnd(-4, 4) and Y from FRnd(4, 10), and with bonuses
            // and combos turned off.
            if (g is Bomb)
            {
                (g as Bomb).Explode();
                if (head.damageTimer <= 0)
                {
                    colorTime = 0.1f;
                    health--;
                    BigBomb b = new BigBomb(al, Centre, new Vector2(Utils.FRnd(-4, 4), Utils.FRnd(4, 10)), 1);
                    b.SpawnBonuses = false;
                    b.AllowCombos = false;
                    al.AddObject(b);
                    if (health <= 0)
                        Explode(true);
                    head.damageTimer = Boss4.MaxDamageTimer;
                }
            }
            else if (g is BigBomb)
            {
                BigBomb b = g as BigBomb;
                // Contact sets off a big bomb only if it is already triggered.
                if (b.Triggered)
                {
                    b.Explode();
                }
            }
            else if (g is Player)
                (g as Player).TakeDamage(this, 1);
        }

        public void Explode()
        {
            Explode(false);
        }

        /// <summary>
        /// The segment leaves the world and the head's list before the one behind it explodes. So
        /// the cascade runs from here to the tail, and the head sees every removal.
        /// </summary>
        public void Explode(bool genBomb)
        {
            al.AddObject(new BigBombExplosion(al, null, Centre, 3.0f));
            al.RemoveObject(this);
            head.RemoveElement(this);
            if (next != null)
                next.Explode(genBomb);
        }

        public void SetMotion(Vector2 parentPos, Vector2 parentDir)
        {
            targetVector = parentDir;
            // The segment sits distance units (1.5 for the boss) behind the leader along its own
            // direction, not the leader's, which is what lets the chain bend.
            Centre = parentPos - direction * distance;
            parentPosition = parentPos;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            direction += targetVector * 3 * dt;
            if (direction.Length() > 0)
                direction.Normalize();

            // When the map moves the segment out of a blocked spot, the segment turns its heading
            // straight toward the leader's position.
            Vector2 newC = al.Map.GetFreePosition(Centre, Radius);
            if(newC != Centre)
            {
                Centre = newC;
                Vector2 newDir = parentPosition - Centre;
                if(newDir.Length() > 0)
                    newDir.Normalize();
                direction = newDir;
            }

            anim.Rotation = Utils.GetRotationFromVector2(direction);
            

            // The segment stays red while the 0.1 s hit flash lasts and is white otherwise.
            if(colorTime > 0)
            {
                colorTime -= dt;
                SpriteColor = Color.Red;
            }
            else SpriteColor = Color.White;
        }
    }
}
