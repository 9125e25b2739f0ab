/*
 * Shows a combo banner that grows in, wobbles, shrinks away, and then pays out gems at the point
 * where it spawned. The constructor maps the combo Type to a texture, a gem multiplier and a
 * sparkle colour; the static Load must have run first, or texture is null and the texRect line
 * throws. Update counts elapsed time through three phases lasting 0.9 s in total. During the
 * wobble it adds the chained Next banner once; at the end it spawns gems, sparkles and special
 * gems and removes itself. Draw turns the phase into a scale factor, plays the combo jingle once
 * and can clamp the banner inside the camera view.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Explosive.Effects;
using Effect = Explosive.Effects.Effect;


namespace Explosive {
    class ComboNotifier : Effect
    {
        /// <summary>
        /// Unlike the floating labels, this counts up from zero as elapsed time, and the phase
        /// tests compare against it.
        /// </summary>
        private float time;
        public float LifeTime
        {
            get { return time; }
            set { time = value; }
        }

        private int points;
        private Vector2 spawnPoint;
        private int gemsCount;
        public int GemsCount
        {
            set { gemsCount = value; }
        }
        private int multiplier;

        public float Scale = 1.0f;
        public float VerticalSpeed = 0.8f;

        private Type type;

        private Texture2D texture;
        private Rectangle texRect;

        /// <summary>
        /// Selects the sound "combo1" to "combo4" during the wobble; 0 (set for Loud types) plays
        /// no jingle.
        /// </summary>
        public int TuneNumber = 1;
        /// <summary>
        /// When true, each Draw clamps Centre inside the camera view. This moves the banner and the
        /// sparkles but not the gem spawn point.
        /// </summary>
        public bool BindToScreen = true;

        private static Texture2D firsttouchTex, chainreactionTex, directhitTex, ontheflyTex, bubbleTex,
            loudTex, supaLoudTex;

        public enum Type
        {
            FirstTouch,
            ChainReaction,
            DirectHit,
            OnTheFly,
            Loud,
            SupaLoud,
        }
        
        public ComboNotifier(Game1 g, Vector2 pos, Type type, int gemsCount = 0) : base(g)
        {
            Centre = pos;
            spawnPoint = pos;
            this.gemsCount = gemsCount;
            this.type = type;

            // Multipliers scale the final gem count: OnTheFly pays 3 ×, ChainReaction 2 × and the
            // others 1 ×.
            if(type == Type.FirstTouch) {
                texture = firsttouchTex;
                multiplier = 1;
                bubbleColor = Color.LightBlue;
            }
            else if(type == Type.DirectHit) {
                texture = directhitTex;
                multiplier = 1;
                bubbleColor = Color.Yellow;
            }
            else if(type == Type.OnTheFly) {
                texture = ontheflyTex;
                multiplier = 3;
                bubbleColor = Color.Red;
            }
            else if(type == Type.ChainReaction) {
                texture = chainreactionTex;
                multiplier = 2;
                bubbleColor = Color.Orange;
            }
            else if (type == Type.Loud || type == Type.SupaLoud) {
                texture = type == Type.Loud ? loudTex : supaLoudTex;
                multiplier = 1;
                bubbleColor = Color.DarkGray;
                game.soundBank.PlayCue("loud");
                TuneNumber = 0;
            }

            // Draws the whole texture; the scale comes only from the phase factor in Draw.
            texRect = new Rectangle(0, 0, texture.Width, texture.Height);
        }

        private void SpawnSpecialGem(int t, Vector2 position, int count)
        {
            game.bonusManager.SpawnSpecialGem(t, position, count);
        }

        public static void Load(ContentManager content)
        {
            firsttouchTex = content.Load<Texture2D>("Images/Hud/FirstTouchCombo");
            chainreactionTex = content.Load<Texture2D>("Images/Hud/ChainReactionCombo");
            directhitTex = content.Load<Texture2D>("Images/Hud/DirectHitCombo");
            ontheflyTex = content.Load<Texture2D>("Images/Hud/OnTheFlyCombo");
            loudTex = content.Load<Texture2D>("Images/Hud/LoudCombo");
            supaLoudTex = content.Load<Texture2D>("Images/Hud/SupaLoudCombo");
            bubbleTex = content.Load<Texture2D>("Images/Hud/Bubble");

        }

        private const float ExpansionTime = 0.2f;
        private const float BounceTime = 0.5f;
        private const float ContractionTime = 0.2f;
        private const float MaxBounceRadius = 0.2f;

        /// <summary>
        /// Starts at 0.2 and shrinks by 0.4 per second during the 0.5 s wobble, so the wobble dies
        /// out as contraction begins.
        /// </summary>
        private float bounceRadius = MaxBounceRadius;
        private float bounceAngle;
        private Color bubbleColor;

        /// <summary>
        /// A follow-up banner that is added to the game only when this one enters its wobble,
        /// giving a staggered chain.
        /// </summary>
        public ComboNotifier Next;
        private bool _spawnedNext;

        public override void Update(float dt) {
            base.Update(dt);
            time += dt;
            float phasesTime = ExpansionTime + BounceTime + ContractionTime;
            // Payout example: OnTheFly with gemsCount 4 spawns 12 gems, plus special type 0 ×
            // ceil(4/2)=2 and type 1 × ceil(4/3)=2. Update does not return after removal, but time
            // is then past the wobble window, so the block below is skipped.
            if (time >= phasesTime) {
                game.bonusManager.SpawnGems(spawnPoint, gemsCount * multiplier, MathHelper.PiOver4);
                game.RemoveEffect(this);
                Sparkles sparkles = new Sparkles(game, bubbleTex, Centre, 15, 0.6f, bubbleColor);
                game.AddEffect(sparkles);
                if (type == Type.FirstTouch)
                {
                    // With gemsCount 0 the ceiling gives 0 special gems, and 1 gem gives 1.
                    // DirectHit and SupaLoud add no special gems.
                    SpawnSpecialGem(0, spawnPoint, (int)System.Math.Ceiling(gemsCount / 3d));
                }
                else if (type == Type.DirectHit)
                {
                }
                else if (type == Type.OnTheFly)
                {
                    SpawnSpecialGem(0, spawnPoint, (int)System.Math.Ceiling(gemsCount / 2d));
                    SpawnSpecialGem(1, spawnPoint, (int)System.Math.Ceiling(gemsCount / 3d));
                }
                else if (type == Type.ChainReaction)
                {
                    SpawnSpecialGem(0, spawnPoint, (int)System.Math.Ceiling(gemsCount / 2d));
                }
                else if (type == Type.Loud)
                {
                    // Loud pays one special gem per four gems, rounded up, for example 5 gems give
                    // 2.
                    SpawnSpecialGem(0, spawnPoint, (int)System.Math.Ceiling(gemsCount / 4d));
                }
            }
            // The wobble window is 0.2 ≤ time < 0.7 s.
            if ((time < ExpansionTime + BounceTime) && (time >= ExpansionTime)) {
                if(!_spawnedNext) {
                    _spawnedNext = true;
                    if(Next != null) {
                        // Next appears 2 units offset in X and Y, so chained banners do not
                        // overlap exactly.
                        Next.Centre = Centre + new Vector2(2, 2);
                        // A tune of 0 counts as 1, so a Loud banner's follower gets 2. Along a
                        // chain the tunes run 2, 3, 4 and then stay at 4.
                        Next.TuneNumber = (TuneNumber == 0 ? 1 : TuneNumber) + 1;

                        if(Next.TuneNumber > 4)
                            Next.TuneNumber = 4;

                        game.AddEffect(Next);
                    }
                }
                // The angle advances 35 radians per second, so the scale oscillates several times
                // within the half-second wobble.
                bounceAngle += 35.0f * dt;
                bounceRadius -= MaxBounceRadius * dt / BounceTime;
            }
        }

        /// <summary>
        /// Treats CameraViewWidth and CameraViewHeight as half-extents around the view point and
        /// pulls Centre back to at least 1.5 units inside each edge. The clamped Centre persists
        /// into later frames.
        /// </summary>
        private void KeepInView()
        {
            Vector2 viewPoint = game.Map.GetViewPoint();
            float viewWidth = game.Map.CameraViewWidth;
            float viewHeight = game.Map.CameraViewHeight;

            float freeDist = 1.5f;
            if (Centre.X < viewPoint.X - viewWidth + freeDist)
                Centre.X = viewPoint.X - viewWidth + freeDist;
            if (Centre.X > viewPoint.X + viewWidth - freeDist)
                Centre.X = viewPoint.X + viewWidth - freeDist;
            if (Centre.Y < viewPoint.Y - viewHeight + freeDist)
                Centre.Y = viewPoint.Y - viewHeight + freeDist;
            if (Centre.Y > viewPoint.Y + viewHeight - freeDist)
                Centre.Y = viewPoint.Y + viewHeight - freeDist;
        }

        private bool gingleplayed;

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            float expansionFactor = 1f;
            // Quadratic ease-in: at time 0.1 the factor is (0.5)² = 0.25.
            if(time < ExpansionTime) {
                expansionFactor = time/ExpansionTime; //x
                expansionFactor = expansionFactor*expansionFactor; //x^2
            }
            else if(time>=(ExpansionTime+BounceTime)) {
                // Mirror of the ease-in over the last 0.2 s; at 0.8 s the factor is
                // ((0.9−0.8)/0.2)² = 0.25. Dividing by ExpansionTime works because it equals
                // ContractionTime.
                expansionFactor = (ExpansionTime + BounceTime + ContractionTime - time)/ExpansionTime;  //(1-x)
                expansionFactor = expansionFactor * expansionFactor; //(1-x)^2
            }
            else {
                // Oscillates around full size by up to bounceRadius, which is at most 0.2, so
                // between 0.8 and 1.2.
                expansionFactor = 1f + bounceRadius*(float) System.Math.Sin(bounceAngle);

                // gingleplayed makes the jingle play on the first wobble frame only. Tunes outside
                // 1–4 stay silent.
                if(!gingleplayed && TuneNumber > 0 && TuneNumber <= 4)
                {
                    gingleplayed = true;
                    game.PlaySound("combo" + TuneNumber);
                }
            }
            if (BindToScreen)
            KeepInView();
            
            game.Map.DrawSprite(batch, texture, Centre, texRect, Color.White, 0f, expansionFactor);
        }

    }
}
