/*
 * Implements a five-hit boss that does not regenerate and drops no big bomb or bonuses. It is
 * drawn from a four-frame strip with idle and attack animations and oversized eyes. Load must run
 * before construction, because the constructor passes the static texture to the base class and
 * slices it. Each hit restarts a 0.5 s timer that Update counts down. Draw uses that timer to
 * animate a growing, fading block after the row of remaining health blocks shown below the boss.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;


namespace Explosive.Monsters
{
    class Boss5 : Monster
    {
        private Animation idleAnim;
        private Animation attackAnim;
        private bool isEntering = true;
        /// <summary>
        /// Shared by every Boss5 instance and null until Load runs.
        /// </summary>
        private static Texture2D _texture; 

        private float fadingBlockTime;
        private const float MaxFadingBlockTime = 0.5f;

        private static Texture2D energyMarkerTex;

        public Boss5(Game1 g, Vector2 pos)
            : base(g, _texture)
        {
            MaxHealth = 5;
            RegenerateHealth = false;
            ReleaseBigBomb = false;
            ReleaseBonuses = false;

            Centre = pos;

            // The sprite sheet is split into four equal frames across its width at full height.
            int fw = _texture.Width/4;
            int fh = _texture.Height;

            idleAnim = new Animation(_texture, new Rectangle(0, 0, fw, fh), Animation.Flags.MobEyesAnchor | Animation.Flags.Symmetric);
            idleAnim.AddSimpleSequence(1, 0.5f);

            // Built from idleAnim's frames. Its five frames briefly wind up, hold 1.2 s on the
            // third frame, then step back through frames 2 and 1.
            attackAnim = new Animation(idleAnim, Animation.Flags.MobEyesAnchor);
            attackAnim.AddSimpleFrame(0.05f);
            attackAnim.AddSimpleFrame(0.05f);
            attackAnim.AddSimpleFrame(1.2f);
            attackAnim.AddFrame(2, 0.05f);
            attackAnim.AddFrame(1, 0.08f);

            attackAnim.Next = idleAnim;

            SetMainAnimation(idleAnim);

            // The eye anchor is (65, 55) in frame pixels. It is applied to every frame of both
            // animations so the eyes stay put as the frames change.
            Vector2 eyesAnchorPoint = new Vector2(6.5f * 10, 5.5f * 10);
            foreach (var f in idleAnim.frames) f.SetAnchorPoint(eyesAnchorPoint);
            foreach (var f in attackAnim.frames) f.SetAnchorPoint(eyesAnchorPoint);

            SetEyes(1);
            SetEyesScaleFactor(1.3f);
            FlipEyes = true;
            Radius = 1.5f;

            FlipSprite(true);

            // Set after MaxHealth so the boss starts at the full 5 hit points.
            Health = MaxHealth;
        }

        public void SetAttackAnim()
        {
            SetMainAnimation(attackAnim);
        }

        public static void Load(ContentManager content)
        {
            energyMarkerTex = content.Load<Texture2D>("Images/Hud/YellowMarker1");
            _texture = content.Load<Texture2D>("Images/Bosses/Boss5_1");
        }

        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);

            SetEyesAnimation(animSufferEyes);
            // Each hit restarts the fade at full length, even if the previous fade has not
            // finished.
            fadingBlockTime = MaxFadingBlockTime;
        }

        public override void Update(float dt)
        {
            base.Update(dt);            
            // Can dip slightly below zero; Draw only checks for a positive value.
            if (fadingBlockTime > 0) fadingBlockTime -= dt;
        }

        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);
            if (!Dying)
            {
                // The health bar starts at Centre + (−1, 3), with one 0.5-wide block per hit point
                // spaced 0.52 apart. For 5 health the X offsets are −1, −0.48, 0.04, 0.56 and
                // 1.08.
                Vector2 pos = this.Centre + new Vector2(-1, 3);
                const float blockWidth = 0.5f;
                for (int i = 0; i < Health; ++i)
                {
                    // Each block is a near-zero-length line drawn thick: a black square with a
                    // smaller yellow square (80%) on top.
                    al.Map.DrawLine(pos, pos + new Vector2(0.001f, 0), blockWidth, Color.Black);
                    al.Map.DrawLine(pos, pos + new Vector2(0.001f, 0), blockWidth * 0.8f, Color.Yellow);
                    pos.X += blockWidth + blockWidth * 0.04f;
                }
                // Drawn at pos, the slot just after the last remaining block. At half the fade
                // time, alpha is 127, the scale is 2.5 and the gradient is 128, so the block grows
                // while both colours whiten and fade out.
                if (fadingBlockTime > 0) 
                {
                    byte alpha = (byte)(255.0f * (fadingBlockTime/MaxFadingBlockTime));
                    float scaleFactor = 1f + ((MaxFadingBlockTime - fadingBlockTime) / MaxFadingBlockTime) * 3f;
                    byte gradient = (byte)(255-alpha);
                    al.Map.DrawLine(pos, pos + new Vector2(0.001f, 0), blockWidth*scaleFactor, new Color(gradient,gradient,gradient,alpha));
                    al.Map.DrawLine(pos, pos + new Vector2(0.001f, 0), (blockWidth * 0.8f)*scaleFactor, new Color (255,255,(int)gradient,alpha));
                }
            }
        }

        /// <summary>
        /// A splash kill scores 1000 and a direct kill 300, the reverse ratio of the Worm.
        /// </summary>
        public override int SplashKillScore
        {
            get{ return 1000;}
        }

        public override int DirectKillScore
        {
            get { return 300; }
        }
    }
}
