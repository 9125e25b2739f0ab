/*
 * A throwable bomb whose fuse starts only when Trigger is called. Update then counts the fuse down
 * and turns the bomb into a BigBombExplosion, or into smoke when FailOnExplosion is set; either
 * way it shakes the map and removes itself. While untriggered it slowly expires through IdleTime
 * unless a player carries it, and grabbing a triggered bomb defuses it. Each Update also runs its
 * own swept collision against the map with a randomised bounce, and records the flags (touched,
 * chain reaction, wall contact) that decide which combo notifiers the explosion carries. A nested
 * TrailEffect draws a fading ribbon behind a triggered bomb, and a Marker effect shows its blast
 * area while it is armed.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input.Touch;
using Explosive.Monsters;
using Explosive.Effects;
using Effect = Explosive.Effects.Effect;

namespace Explosive
{
    public class BigBomb : GameObject
    {

        #region Constants

        /// <summary>
        /// Starting value of ExplosionRadius; subclasses scale or replace it after the base
        /// constructor has run.
        /// </summary>
        protected const float ExplosionBaseRadius = 5f; 
		protected const float CriticalVelocity = 12.0f;
		// base countdown time
		public const float DefaultFuseTime = 1.0f;
		/// <summary>
		/// Mean restitution for wall bounces; each bounce randomises it and may raise it toward 1
		/// for glancing contacts, as Update shows.
		/// </summary>
		protected const float BounceFactor = 0.7f;
        #endregion 

        #region Private data
        // true if a player own this object
        private bool _linked;
		// true if a player has touched it at some point
		private bool _touched;

        public bool ChainReaction;                  // explosin has been triggered because of a nearby bomb
        public bool TouchedLevelWhenTriggered;      // true if has boucned on a wall after triggering
        public bool TouchedLevel;                   // true if has boucned on a wall any time      

        public float ExplosionRadius;              // explosion radius
        public bool ExplodeOnWalls;
        public bool FailOnExplosion;                // true if the explosion is considered a failure
        
        /// <summary>
        /// Set on bombs that a generator spawns; a successful explosion calls its Reset so it
        /// starts its respawn countdown.
        /// </summary>
        public BigBombGenerator Generator;
	    public bool DontShowMarker;
        public bool DontShake;


	    // Everytime the bomb hits the level, we apply some randomness
		// to the restitution value, so that we massively remove any
		// anoyance with stacking bombs
        private Animation rollAnim;                 // rolling around
		private bool triggered;						// Tells if the countdown has already been triggered
		private float currentTime;					// Time since bomb is ignited
		private float fuseTime;						// Used to randomize countdowns on several bombs at a time
		/// <summary>
		/// Monster whose collision set the bomb off; it is handed to BigBombExplosion when the bomb
		/// goes off, and stays null otherwise.
		/// </summary>
		private Monsters.Monster hitMonster;
        private float rotationSpeed;

        private float direction;

        private Vector2 OldCollPt;

        private Marker marker;
        private TrailEffect trailEffect;
        #endregion 

        #region Properties

        public override string ClassName{
			get { return "BigBomb"; }
		}

        // returns whether or not a player has it
        public bool Linked
        {
            get { return _linked; }
            // Setting true also marks the bomb as touched, while setting false leaves Touched as
            // it was, so FirstTouch combos are lost for good once a player has held the bomb.
            set { 
                _linked = value;
                if (value == true)
                    _touched = true;
            }
        }

        public bool Touched
        {
            get { return _touched; }
        }

	    public bool Triggered
        {
            get { return triggered; }
        }

        public float FuseTime
        {
            get { return fuseTime; }
            set { fuseTime = value;  }
        }

        /// <summary>
        /// Seconds since Reset or, once triggered, since Trigger restarted it; Update compares it
        /// against NeutralTime and fuseTime.
        /// </summary>
        public float Timer{
			get { return currentTime;  }
		}
        #endregion

        #region Texture data
        /// <summary>
        /// Shared by every bomb; Load must run before any BigBomb is built, because the base
        /// constructor and Reset both read this texture.
        /// </summary>
        private static Texture2D bombTexture;
        private static Texture2D markerTexture;
	    private Animation spikes;
	    private Animation spikesOff;
	    private Animation spikesOn;

        public static Texture2D MainTexture{
            get { return bombTexture; }
        }
        #endregion

        #region Color ignition stuff

        /// <summary>
        /// Also gates Trigger: calls made before Timer reaches this many seconds are ignored.
        /// </summary>
        public float NeutralTime = 0.3f;            // safe time to ignite a bomb once it has touched a player

        public bool AllowCombos = true;             // we shouldn't be able to combo the bombs that are impossible for the player to get
        public bool HasToSpawnGems = true;
        public bool SpawnBonuses = true;
        public bool KeepOnScreen = true;            // if bomb shound be drawn even if it's far

		public int DamageLevel = 3;					// Letter prefix in the xml name, tells how powerful the bomb is
		#endregion

	    
	    /// <summary>
	    /// Time in seconds before bomb dissappears
	    /// </summary>
	    public float IdleTime = 10; 
        
        /// <summary>
        /// Reset runs before the sizes below are set, so it sees the base defaults; the trail
        /// effect is created once here and is registered with the game only when the bomb is
        /// triggered.
        /// </summary>
        public BigBomb(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, bombTexture)
        {
            Reset(pos, vel, ftime);
			PixWidth = 20;
			PixHeight = 20;
			/* Dimensions of sprites
			 * */
			Width = 0.5f;
			Height = 0.5f;
            Radius = 0.4f;
            RequestOnCollision = true;
	        SetFlickering(3, 3);

	        
            ExplosionRadius = ExplosionBaseRadius;
            
            trailEffect = new TrailEffect(g, this);
        }

        /// <summary>
        /// Call in Load content stage
        /// </summary>
        public static void Load(ContentManager content){
			bombTexture = content.Load<Texture2D>("Images/Objects/mine2");

            markerTexture = content.Load<Texture2D>("Images/Objects/RadiusMarker");
            Marker.Load(content);
            TrailEffect.Load(content);
        }


        public override void Draw(SpriteBatch batch) {
            base.Draw(batch);
        }

	    

        /// <summary>
        /// Reuses the bomb with a new position, velocity and fuse. Frames are squares whose side is
        /// the texture height, with the rolling body at x = 0 and the spikes at x = s; spikesOn and
        /// spikesOff cut the same frame and differ only in their sequence arguments, and the spikes
        /// start off.
        /// </summary>
        public void Reset(Vector2 pos, Vector2 vel, float ftime)
        {
            Centre = pos;
            OldCollPt = Centre;
            Velocity = vel;
            currentTime = 0;
            fuseTime = ftime;
            direction = Math.Sign(vel.X);

            int s = bombTexture.Height;
            rollAnim = new Animation(bombTexture, new Rectangle(0, 0, s, s),
                Animation.Flags.Loop);
            rollAnim.AddSimpleSequence(1, 1);

            spikesOff = new Animation(bombTexture, new Rectangle(s, 0, s, s),
                Animation.Flags.Loop);
            spikesOff.AddSimpleSequence(1, 1);

	        spikesOn = new Animation(bombTexture, new Rectangle(s, 0, s, s),
		        Animation.Flags.Loop);
            spikesOn.AddSimpleSequence(2, 0.2f);

	        spikes = spikesOff;

            AddAnimationChannel("spikes", new Vector2(32, 32));

            SetMainAnimation(rollAnim);
            SetAnimation("spikes", spikes);

            rotationSpeed = Math.Sign(velocity.X) * velocity.Length() * 0.5f;

            OldCollPt = Centre;
            ApplyGravity(true);
        }



	    /// <summary>
	    /// Forces a failed, shake-free explosion on the next Update: smoke puffs only, no
	    /// BigBombExplosion and no generator reset.
	    /// </summary>
	    public void Dissolve()
	    {
	        FailOnExplosion = true;
            DontShake = true;
            Explode();
	    }
        public override void Update(float dt){
			Vector2 oldPt = Centre;

            if (Linked)
            {
                // While carried, the bomb follows the player, stops moving and has its idle time
                // raised to at least 5 seconds, so it cannot dissolve in the player's hands or
                // right after release.
                Centre = al.Player.GetCarriedObjectCentre(Centre);
                SetFlickering(0, 0);
                velocity = Vector2.Zero;
                if (IdleTime < 5)
                    IdleTime = 5;
            }
            else
            {
                IdleTime -= dt;
                if (IdleTime <= 0)
                {
                    Dissolve();
                }

                // True only on the frame where IdleTime crosses 2. For example, 2.01 minus dt
                // 0.016 gives 1.994, and 1.994 + 0.016 >= 2, so the faster warning flicker starts
                // once.
                if (IdleTime < 2 && IdleTime + dt >= 2 )
                {
                    SetFlickering(8, 5);
                }
            }

            if (velocity.Length() > 0.3f)
                spikes.RotationSpeed = Math.Sign(Velocity.X)
                                       *Velocity.Length()*1.5f;
            else
                spikes.RotationSpeed = 0f;

			base.Update(dt);
			
			currentTime += dt;
			// Flickering stops on the frame Timer crosses NeutralTime, and is kept off afterwards
			// while the bomb is carried or triggered.
			if(currentTime >= NeutralTime)
				if (currentTime - dt < NeutralTime || Linked || Triggered)
					SetFlickering(0, 0);
			
			if (triggered)
			{
				// Trail points are added only while HasToSpawnGems holds, and Trigger clears that
				// flag when it gets a null triggerer.
				Vector2 normal = Utils.SafeNormalize(Velocity);

                if (HasToSpawnGems)
                    trailEffect.AddElement(new TrailEffect.Data(Centre, Utils.GetVector2Normal(normal), currentTime));
				
			}
                       			
			// Explode sets fuseTime to 0, so a bomb it armed goes off here on the next Update,
			// after its timer has advanced.
			if (triggered && currentTime >= fuseTime) {
				float shakeForce = 0;
				if (FailOnExplosion)
				{
					// A failed explosion gives a Utils.Rnd(3, 8) count of white smoke puffs,
					// scattered within half a unit of the centre, and a fixed shake force of 3
					// unless DontShake is set.
					int count = Utils.Rnd(3, 8);
                    for (int i = 0; i < count; i++)
                    {
                        al.AddEffect(new SmokePuff(al, SmokePuff.Kind.White, Centre + new Vector2(Utils.FRnd(-0.5f, 0.5f), Utils.FRnd(-0.5f, 0.5f))));
                    }
                    if (!DontShake)
                        shakeForce = 3.0f;
				}
				else
				{
					BigBombExplosion expl = new BigBombExplosion(al, this, Centre, ExplosionRadius, DamageLevel, hitMonster);
					if (AllowCombos)
					{
						if (!_touched){
							expl.SetNextCombo(new ComboNotifier(al, Centre, ComboNotifier.Type.FirstTouch));
						}
						if (ChainReaction) {
							expl.SetNextCombo(new ComboNotifier(al, Centre, ComboNotifier.Type.ChainReaction));
						}
						if (!TouchedLevelWhenTriggered) {
							expl.SetNextCombo(new ComboNotifier(al, Centre, ComboNotifier.Type.DirectHit));
						}
						if (!TouchedLevel) {
							expl.SetNextCombo(new ComboNotifier(al, Centre, ComboNotifier.Type.OnTheFly));
						}
					}
					al.AddObject(expl);

					/* 
					 * Calculate new shake force
					 * */
					shakeForce = DamageLevel > 0? DamageLevel : 5;
                    
				    // Only non-failing explosions reach this, so a dissolved bomb does not restart
				    // its generator.
				    if (Generator != null)
				    {
				        Generator.Reset();
				    }
				}

				Vector2 shakeVec = new Vector2(0, 0.05f * shakeForce);

				al.Map.Shake(shakeVec, 0.2f*shakeForce);

                // Removal, marker cleanup and dropping the relevant-object entry all happen before
                // returning, so nothing below runs for an exploded bomb.
                al.RemoveObject(this);

                if (marker != null)
                    al.RemoveEffect(marker);

                if (KeepOnScreen)
                    al.Map.RemoveRelevantObject(this);

                return;
            }
			else if (triggered && Vector2.Distance(al.Map.exitPosition, Centre) < Radius + 0.5f && al.Map.gameMaster is GameSweep) {
				Centre = al.Map.exitPosition;
				Explode();
				if (_touched) {
					al.AddObject(new RedDiamond(al, Centre, new Vector2(Utils.FRnd(-10, 10), Utils.GetRndVariant(24, 0.1f))));
				} else {
					al.AddObject(new BlueDiamond(al, Centre, new Vector2(Utils.FRnd(-10, 10), Utils.GetRndVariant(24, 0.1f))));
				}
				al.PlaySound("diamond_pop");
			}

            {
                Vector2 coll = Vector2.Zero;
			    Vector2 normal = Vector2.Zero;
			    // This local shadows the direction field and holds the unit travel direction used
			    // for the bounce.
			    Vector2 direction = Utils.GetNormalized(Velocity);

                float travelfactor = 0;

                // Sweeps the circle from last frame's centre to where base.Update moved it, so
                // fast bombs cannot pass through thin walls between frames.
                if (al.Map.CheckSegmentSwept(oldPt, Centre, Radius, ref coll, ref normal, ref travelfactor))
                {
                    // Places the bomb just outside the wall along the normal, so the next sweep
                    // does not start inside it.
                    Centre = coll + normal * (Radius + 0.0001f);

                    float dotRes = Vector2.Dot(direction, normal);
                    // A mirror reflection would use a factor of exactly 2; the random 1.7 to 2.3
                    // skews each bounce so stacked bombs do not settle on each other.
                    direction = Vector2.Normalize(direction - normal * Utils.FRnd(1.7f, 2.3f) * Vector2.Dot(direction, normal));
                    float rest = Utils.GetRndVariant(BounceFactor, 0.08f);

                    // Contacts where the direction already points along the normal lose less
                    // speed; rest 0.7 with dotRes 0.5 becomes 0.7 + 0.3 * 0.5 = 0.85.
                    if (dotRes > 0)
                        rest = rest + (1 - rest ) * dotRes;

                    Velocity = direction * velocity.Length() * rest;



                    // With ExplodeOnWalls set, the first wall touch after triggering sets the bomb
                    // off on the next Update.
                    if (Triggered && ExplodeOnWalls){
                        Explode(); 						
                    }

					TouchedLevel = true;

                    if (Triggered)
                    {
                        TouchedLevelWhenTriggered = true;
                        // The sound depends on post-bounce speed and on how head-on the hit was.
                        // Speed 11 with dotRes -0.2 gives Boing; speed 7 needs dotRes below -0.8
                        // for BoingMid; speed 4 needs dotRes below -0.5 for BoingLo; speed 3 or
                        // less is silent.
                        int bounceSound = 0;
                        if (velocity.Length() > 10)
                        {
                            if (dotRes < 0)
                                bounceSound = 3;
                            else if (dotRes < 0.3f)
                                bounceSound = 2;
                        }
                        else if (velocity.Length() > 6)
                        {
                            if (dotRes < -0.8f)
                                bounceSound = 2;
                        }
                        else if (velocity.Length() > 3)
                        {
                            if (dotRes < -0.5f)
                                bounceSound = 1;
                        }

					    if (bounceSound == 3)
						    al.PlaySound("Boing");
					    else if (bounceSound == 2)
                            al.PlaySound("BoingMid");
					    else if (bounceSound == 1)
	                        al.PlaySound("BoingLo");
                    }
				}
            }
        }

        /// <summary>
        /// Let the player grab it
        /// </summary>
        public void PlayerGrab(Player player)
        {
            // A player catching an armed bomb defuses it, which stops the fuse and removes the
            // marker.
            Linked = true;
			if (Triggered)
			    Defuse();
        }

	

        /// <summary>
        /// Carried bombs ignore collisions; a triggered bomb that hits a monster is set to go off
        /// next Update and remembers that monster for the explosion.
        /// </summary>
        public override void OnCollision(GameObject obj){
			base.OnCollision(obj);

            if (Linked)
                return;

			if (obj is Monster && triggered){
				Explode();
				hitMonster = obj as Monster;

			}
		}

		/// <summary>
		/// Arms the bomb with a zero fuse, skipping Trigger's checks and setup, so this call adds
		/// no marker and no trail.
		/// </summary>
		public void Explode(){
			triggered = true;
			fuseTime = 0;
		}

	

		/// <summary>
		/// Spikes switch back to the static animation but keep their current angle so the sprite
		/// does not jump; Timer is not reset here.
		/// </summary>
		private void Defuse()
        {
			if (marker != null)
				al.RemoveEffect(marker);
			marker = null;

            SetAnimation("spikes", spikesOff);
            spikesOff.Rotation = spikes.Rotation;
            spikesOff.RotationSpeed = 0f;
            spikes = spikesOff;

			if(KeepOnScreen)
                al.Map.RemoveRelevantObject(this);

			triggered = false;
		}

		/// <summary>
		/// Turns on ignition sequence
		/// <param name="triggerer">
		/// Object which triggers that createed that call
		/// will prevent it from being interactive with that triggerer
		/// </param>
		/// </summary>
		public void Trigger(GameObject triggerer){
			// we won't accept the trigger before fade out of color
			if (currentTime < NeutralTime)
				return;

			// fanotron accepting only new orders, dude
			if (triggered)
				return;

			// Timer restarts here, so fuseTime counts from the moment of triggering; a fuse of 1.0
			// makes the bomb go off about one second later.
			triggered = true;
			currentTime = 0;
			spikes = spikesOn;
            // Carrying the angle over keeps the spinning spikes continuous when the animation
            // changes.
            spikes.Rotation = spikesOff.Rotation;
            SetAnimation("spikes", spikes);

			if (!DontShowMarker) {
				marker = new Marker(al, this);
				al.AddEffect(marker);
			}

			if(KeepOnScreen)
				al.Map.AddRelevantObject(this);

			// we shouldn't stop until determender shows up
			// we've given IdleTime bigger than yet existed that this
			// property would be practically sticked to Triggered state
			IdleTime = Single.MaxValue;

			// A trigger from a Bomb that does not damage monsters clears the touched flag, which
			// makes FirstTouch combos possible again.
			if (triggerer is Bomb && !(triggerer as Bomb).DamageMonsters)
				_touched = false;

			// Being set off by a big bomb's blast before any player touched it counts as a chain
			// reaction combo.
			if (triggerer is BigBombExplosion && !Touched)
				ChainReaction = true;

			if (triggerer == null)
				HasToSpawnGems = false;

            // The trail is registered on each trigger, and it removes itself once no point has
            // arrived for longer than its MaxTime.
            al.AddEffect(trailEffect);
		}

        public void FakeTrigger()
        {
        }

        #region Trail effect class

        /// <summary>
        /// Ribbon behind a triggered bomb. The points the bomb pushes each frame are joined newest
        /// first into quads, and each quad's half-width shrinks linearly with age until it reaches
        /// zero at MaxTime.
        /// </summary>
        class TrailEffect : Effect{
			/// <summary>
			/// CPU consumption is quite expensive when it goes to 100 something.
			/// Time to draw vertices is proportional to:
			/// 2*TriCount*elements.Count
			/// </summary>
			const int MaxTriCount = 200;
			const float Width = 0.75f;
			/// <summary>
			/// How much time fade bomb animation will take in effect draw.
			/// If there's 8 elements this means that
			/// elements[0] - will fade by 1 - 4/8 = 1/2
			/// elements[4] - will fade in by 0
			/// elements[6] - will fade out by 1/3
			/// elements[8] - will fade out by 1/8
			/// </summary>
			const float MaxTime = 0.6f;

            #region Structs and types
			public struct Data {
				public Vector2 Position;
				public Vector2 Normal;
				public float Time;

				public Data(Vector2 pos, Vector2 normal, float time){
					Position = pos;
					Normal = normal;
					Time = time;
				}
			}

            #endregion

            private static Texture2D _texture;
            #region Fields
            /// <summary>
            /// A stack, so enumeration yields the newest point first.
            /// </summary>
            private Stack<Data> elements = new Stack<Data>();
			/// <summary>
			/// Effect-local clock advanced in Update; lastTime records when the last point was
			/// added.
			/// </summary>
			private float time;
			private float lastTime = 0;
            private VertexPositionNormalTexture[] vertices;
            private BigBomb bomb;
            #endregion 

            public static void Load(ContentManager content)
            {
                _texture = content.Load<Texture2D>("Images/Effects/BigBombTrail");
            }

			public TrailEffect(Game1 g, BigBomb b) : base(g) {
				bomb = b;

                // Six vertices per quad with fixed texture coordinates: v runs from 0 on the left
                // edge to 1 on the right, and u is 1 at the newer point and 0 at the older one.
                vertices = new VertexPositionNormalTexture[MaxTriCount*6];
                for (int i = 0; i < vertices.Length; i += 6)
                {
                    vertices[i].TextureCoordinate = new Vector2(1, 0);
                    vertices[i + 1].TextureCoordinate = new Vector2(0, 0);
                    vertices[i + 2].TextureCoordinate = new Vector2(0, 1);
                    vertices[i + 3].TextureCoordinate = new Vector2(1, 0);
                    vertices[i + 4].TextureCoordinate = new Vector2(0, 1);
                    vertices[i + 5].TextureCoordinate = new Vector2(1, 1);
                }

			}

			public override void Update(float dt)
			{
				base.Update(dt);
	
				time += dt;
				// Removes itself after more than 0.6 seconds without a new point, for example once
				// the bomb has exploded and stopped adding points.
				if(time - lastTime > MaxTime)
					game.RemoveEffect(this);
			}

		    public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
		    {
				base.Draw(graphics, batch);

                // A ribbon needs at least two points.
                if (elements.Count < 2)
                    return;

                IEnumerator<Data> enumer = elements.GetEnumerator();
                enumer.MoveNext();

                Data startLast = enumer.Current;
				// Half-width comes from age: with Width 0.75, a fresh point gives 0.375, a point
				// 0.3 seconds old gives 0.1875, and a point 0.6 seconds old gives 0.
				float width = Width / 2 * (1 - (time - startLast.Time) / MaxTime);
                Vector2 left  = startLast.Position + startLast.Normal * width;
                Vector2 right = startLast.Position - startLast.Normal * width;

                int drawCounter = 0;
                int vCounter = 0;

				// Stops at the first point older than MaxTime, where the width turns negative, or
				// once MaxTriCount triangles are filled; each step adds one quad from the previous
				// point to the current one.
				while (enumer.MoveNext() && drawCounter < MaxTriCount && width >= 0){
                    Data elementCur = enumer.Current;

					width = Width / 2 * (1 - (time - elementCur.Time) / MaxTime);
                    Vector2 leftCur  = elementCur.Position + elementCur.Normal * width;
                    Vector2 rightCur = elementCur.Position - elementCur.Normal * width;

                    vertices[vCounter++].Position = new Vector3(left.X, left.Y, 0);
                    vertices[vCounter++].Position = new Vector3(leftCur.X, leftCur.Y, 0);
                    vertices[vCounter++].Position = new Vector3(rightCur.X, rightCur.Y, 0);

                    vertices[vCounter++].Position = new Vector3(left.X, left.Y, 0);
                    vertices[vCounter++].Position = new Vector3(rightCur.X, rightCur.Y, 0);
                    vertices[vCounter++].Position = new Vector3(right.X, right.Y, 0);

                    // Counts triangles, which is the unit DrawUserPrimitives takes.
                    drawCounter += 2;

                    startLast = elementCur;
                    left = leftCur;
                    right = rightCur;
                }
                BasicEffect ef = game.basicEffect;
                graphics.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
				graphics.GraphicsDevice.BlendState = BlendState.AlphaBlend;
                ef.TextureEnabled = true;
                ef.Texture = _texture;
                // Fixed 40% opacity for the whole ribbon, using alpha blending and the shared
                // basic effect.
                ef.Alpha = 0.4f;
                ef.DiffuseColor = Vector3.One;

                foreach (EffectPass pass in ef.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    graphics.GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleList,
                        vertices, 0, drawCounter);
                }
		    }

			/// <summary>
			/// The passed time is replaced with the effect's own clock, so Draw measures every
			/// point's age on one timeline.
			/// </summary>
			public void AddElement(Data element){
				element.Time = time;
				elements.Push(element);
				lastTime = time;
			}
		}

        #endregion

    }
}
