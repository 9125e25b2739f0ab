/*
 * Runs a ground monster that walks back and forth while IsInHotSpot holds, turns around at walls,
 * edges or bad ground, and fires purple bullets at the player when it has a clear view. Update
 * moves it along am at Speed and probes the ground below. It then either snaps onto the floor or
 * undoes the step and reverses at half speed, and Speed climbs back at accel per second. Being hit
 * halves its speed and closes its eyes. On death it drops a big bomb and gems. Load must run
 * before construction, because the constructor reads the static texture.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Explosive.Monsters
{
    class BotTuff : MonsterMec
    {
        /// <summary>
        /// Seconds between shots after a shot is fired; an attempt with no clear target retries
        /// after 1.5 s.
        /// </summary>
        const float ShootDelay = 3;

        protected float MaxSpeed;
        private float SlopeEffectRatio;

        Animation walk, idle;

        private Vector2 lastCentre;

        private float accel = 3;
        private float shootTime = ShootDelay;

        protected static Texture2D _texture;

        public BotTuff(Game1 g, Vector2 position)
            : base(g, position) {

            Health = 3;
            MaxHealth = 3;
            Radius = 0.8f;
            MaxSpeed = 4.0f;
            Speed = MaxSpeed;
            BasicBombDamage = false;

            Texture2D texture = _texture;
            Centre = position;

            //build animations from texture
            int aw = texture.Height;

            idle = new Animation(texture, new Rectangle(0, 0, aw, aw),
                Animation.Flags.Loop | Animation.Flags.Random);
            idle.AddSimpleSequence(1, 0.1f);

            walk = new Animation(texture, new Rectangle(0, 0, aw, aw),
                Animation.Flags.Loop | Animation.Flags.Random);

            // A texture wider than one square frame gets a four-step walk alternating frames 0 and
            // 1; otherwise walking shows a single still frame.
            if (texture.Width > aw)
            {
                walk.AddFrame(0, 0.05f);
                walk.AddFrame(1, 0.08f);
                walk.AddFrame(0, 0.04f);
                walk.AddFrame(1, 0.05f);
            }
            else
                walk.AddSimpleFrame(0.1f);

            // am is the travel direction, set along X using Utils.RandomDir; Update moves along it
            // and flips it when a step is rejected.
            am = Vector2.UnitX * Utils.RandomDir();

            //set anchor
            Vector2 anch = new Vector2(64f, 55f);
            // The same pixel anchor is applied to every frame of both animations.
            foreach (Animation.Frame f in walk.frames)
                f.SetAnchorPoint(anch);
            foreach (Animation.Frame f in idle.frames)
                f.SetAnchorPoint(anch);

            SetEyes(1);
            SetEyesScaleFactor(1.5f);
            SetMainAnimation(walk);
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
                return 500;
            }
        }

        //Main monster logic
        public override void Update(float dt) {
            base.Update(dt);

            if (Dying)
                return;

            if (IsInHotSpot())
            {
                // Saved so a rejected step can be undone.
                lastCentre = Centre;

                Vector2 freePosition = Vector2.Zero;
                Vector2 intersect1 = Vector2.Zero, intersect2 = Vector2.Zero;

                //v poradi:
                //am - vektor rychlosti
                //Speed - skalarni rychlost

                //z teto rychlosti vypocitam novy bod pro pohyb se
                //zpomalenym casem hry - sic nema vliv na rychlost pripadne
                //pohybu/letu at po zemi, at vzduchem
                Centre += am * Speed * dt;

                //po jake plose se nam ted chodi????
                bool landed = al.Map.CheckSegment(Centre, Centre - Vector2.UnitY * 1.2f, ref intersect1, ref intersect2);

                //kolize s hracem, ktery nehybalne stoji v nase trase
                //proto ho obejdeme
                freePosition = al.Map.GetFreePosition(Centre, Radius);

                //provedeme kontroly na kolize a poslouzime se temi nasimi
                //vypocitanymi hodnotami
                if (freePosition != Centre || !landed || intersect2.Y < 0.75)
                {
                    // The step is rejected if GetFreePosition moved the body, no ground was found
                    // within 1.2 units below, or intersect2.Y from the ground probe is below 0.75.
                    // The monster returns to its previous spot, turns round and drops to half
                    // speed.
                    Centre = lastCentre;
                    am = -am;               //zatrac se
                    Speed = MaxSpeed / 2;   //chvili ti to potrva dokud se neozenes...

                }
                else
                {
                    //vsechno ok, mozem se hybat dal
                    intersect1.Y += 1;
                    // The body is placed one unit above the ground point the probe found, so it
                    // follows the floor height.
                    Centre = intersect1;
                }

                //zvetsovani rychlosti po dobu letu do daneho smeru
                if (Speed < MaxSpeed) {
                    // Speed recovers at accel = 3 per second: from half speed 2 to full speed 4
                    // takes 2/3 ≈ 0.67 s.
                    Speed += accel * dt;
                    if (Speed > MaxSpeed)
                        Speed = MaxSpeed;
                }

                //kouka doleva/doprava
                FlipEyes = (am.X < 0);

                // The shot timer runs only while the monster is alive and in the hot spot.
                shootTime -= dt;
                if (shootTime <= 0)
                    Shoot();
            }
        }

        //pokus o vystreleni dela na hrace
        private void Shoot()
        {
            //hledame vhodny cil
            if (Vector2.Distance(al.Player.Centre, Centre) > 3 && !al.Map.CheckSegment(al.Player.Centre, Centre))
            {
                //strilime :)
                PlayBlobSound(Centre);
                shootTime = ShootDelay;
                // When the aim is more than 30 degrees off horizontal (|vec.Y| > 0.5 on a unit
                // vector), a three-bullet spread is fired. Otherwise a single bullet flies
                // straight along X toward the player.
                Vector2 vec = Vector2.Normalize(al.Player.Centre - Centre);
                if (Math.Abs(vec.Y) > 0.5f)
                {
                    //vypalime salvu tri kulek
                    float speed = 6.0f;
                    al.AddObject(new PurpleBullet(al, Centre, vec * speed));

                    float rot = Utils.GetRotationFromVector2(vec);

                    // The side bullets are offset by ±π/12, or 15 degrees, from rot. Their
                    // direction is built with X from Sin and Y from Cos.
                    float delta_rot = (float)Math.PI / 12;
                    float r0 = rot + delta_rot, r1 = rot - delta_rot;

                    Vector2 dv0 = new Vector2((float)Math.Sin(r0), (float)Math.Cos(r0));
                    Vector2 dv1 = new Vector2((float)Math.Sin(r1), (float)Math.Cos(r1));

                    al.AddObject(new PurpleBullet(al, Centre, dv0 * speed));
                    al.AddObject(new PurpleBullet(al, Centre, dv1 * speed));

                }
                else
                {
                    //vystreleni jedne kulicky
                    float speed = 6.0f;
                    // Here |vec.X| is at least about 0.87, so Math.Sign never returns zero.
                    al.AddObject(new PurpleBullet(al, Centre, Vector2.UnitX * (float)Math.Sign( vec.X ) * speed));
                }
                return;
            }

            // No clear shot, because the player is within 3 units or the line is blocked: try
            // again after 1.5 s instead of the full delay.
            shootTime = 1.5f;
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/BotTuff1");
            PurpleBullet.Load(content);
        }

        #region Overrides
        public override void SpawnBonuses(GameObject killer)
        {
            // Drops a big bomb thrown with the monster's velocity plus 10 in Y, then 10 gems with
            // an angle argument of π/6.
            al.AddObject(new BigBomb(al, Centre, Velocity + new Vector2(0,10), 1.0f));

            al.bonusManager.SpawnGems(Centre, 10, Math.PI / 6);
        }

        /// <summary>
        /// A hit sets speed to half of MaxSpeed, which Update ramps back up, and switches the eyes
        /// to closed.
        /// </summary>
        public override void OnHit(GameObject attacker)
        {
            base.OnHit(attacker);

            //slow down
            Speed = MaxSpeed * 0.5f;

            SetEyesAnimation(animClosedEyes);
        }

        public static Texture2D MainTexture
        {
            get { return _texture; }
        }
        #endregion
    }
}
