/*
 * Drives the player character each frame: Update reads gamepad input, or the input mask of a
 * replayed demo, applies ground or air steering, handles bomb throwing and jumping, moves the
 * centre by velocity plus gravity, resolves collisions against the map segments, and then picks
 * body, paw and eye animations. The collision pass writes OnGround, stillCanJump, canWallJump,
 * slopeNormal and slopeDir, and the next frame's physics and jump logic read them, so the order
 * inside Update matters. Damage flows through TakeDamage into SetDying, after which Update only
 * runs UpdateDying until the player respawns or the game ends. The static textures must be loaded
 * with Load before any Player is constructed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Content;
using Explosive.Monsters;

#pragma warning disable 162
#pragma warning disable 219

namespace Explosive {
	public class Player : GameObject
	{
		/// <summary>
		/// Shared by every instance and filled by Load; the constructor reads their Height to size
		/// the square animation frames, so constructing a Player before Load fails.
		/// </summary>
		private static Texture2D _texture;
		private static Texture2D _eyes;
		private static Texture2D _pawTexture;
		private static Texture2D _rocketJumpTexture;
		private static Texture2D _ouchTexture;
		
		/// <summary>
		/// Backed by lastDirection, which holds the last nonzero horizontal input (+1 or -1) and
		/// keeps it after the stick is released, so throws still go the way the player last faced.
		/// </summary>
		public float Direction { 
			get { return lastDirection; }
			set { lastDirection = value; }
		}
		/// <summary>
		/// UpdatePhysics multiplies ground acceleration and air target speed by this. OnCollision
		/// lowers it to 0.25 on ice, and Update resets it to 1 at its end, so a value set between
		/// updates lasts one physics step.
		/// </summary>
		private float slipMultiplier = 1;
		
		public const int   DefaultHealth        = 3;
		public const float BombFuseTime         = 1.5f;
		
		private const float JumpCacheTime       = 0.1f; //how much pressing Jump is remembered before you hit the ground
		private const float HorizontalJumpLockTime = 0.2f; //after jumping player's horizontal velocity is set to 0 for a while max time
		/// <summary>
		/// Duration over which GetCarriedObjectCentre slides a freshly grabbed object into the paw.
		/// </summary>
		private const float CarriedObjectGrabTimeMax = 0.3f;
		/// <summary>
		/// After a throw or a drop, grabDelay is set to this, and OnCollision refuses new grabs
		/// until it has counted down to zero or below.
		/// </summary>
		private const float GrabDelay           = 0.5f;
		
		/// <summary>
		/// Applied after a non-fatal hit and after each respawn.
		/// </summary>
		private const float InvulnerabilityTime = 3.0f;
		
		private const float DefaultDeathTime    = 2f;
		private const float ThumbStickDeadZone  = 0.5f;
		/// <summary>
		/// Time to refill one bomb in UpdateCluster; each throw restarts it.
		/// </summary>
		private const float ReloadDelay         = 0.4f;
		/// <summary>
		/// Minimum gap between two thrown bombs; bombTime counts it down and a throw needs bombTime
		/// to be exactly 0.
		/// </summary>
		private const float BombDelay           = 0.1f;
		/// <summary>
		/// Threshold on the Y part of a unit contact normal. Above it the surface is floor, below
		/// its negative it is ceiling, and anything between is wall. 0.71 is about cos 45°, so
		/// slopes up to roughly 45 degrees are walkable.
		/// </summary>
		public const float WalkableLimit		= 0.71f;
		private const float Lim = WalkableLimit;
		
		/// <summary>
		/// A grounded player is snapped this far inside the collision radius, so the next frame's
		/// check still finds the distance below the radius and the player stays on the ground.
		/// </summary>
		private const float EpsilonRad          = 0.0001f;
		public const float MaxPowerBombTime     = 30f;
		public const float MaxBonusWindow       = 1f;
		public const int   MaxBonusAttempts     = 1;
		public int Score;
		public int GemPoints;
		/// <summary>
		/// CheckGemBonus takes GemPointsBlue away in steps of this amount.
		/// </summary>
		public const int GemPointsTarget     = 30;
		public bool RocketJumping;

		public int GemPointsBlue;
		public int GemPointsYellow;
		public int GemPointsGreen;
		/// <summary>
		/// Score given for each filled gem target once ScoreMultiplier has reached 3; it grows by
		/// 100000 each time it pays out.
		/// </summary>
		public int MultiplierJackpot;
		private float dyingScale    = 1;
		private float deathTime     = DefaultDeathTime;
		/// <summary>
		/// How many default bombs can be ready at once. SetBomb raises it by one up to 4, and
		/// ResetPerLifeParams puts it back to 1.
		/// </summary>
		public int MaxCluster = 1;
		public int Jackpot = 0;
		public float BonusMomentum;

		public int ScoreMultiplier = 1;
		private Random rnd = new Random();

		public Vector2 dbg_contactPoint;
		public Vector2 dbg_contactVector;
		public Vector2 dbg_contactPoint1;
		public Vector2 dbg_contactVector1;
		public Vector2 dbg_slopeNormal;
		/// <summary>
		/// The first collision pass of a frame stores its contact here, the second pass combines it
		/// with its own contact, and then these are cleared.
		/// </summary>
		private Vector2 lastContactVector;
		private Vector2 lastPointOnSeg;
		private float lastDeltaMove;
		public bool Dying;
		/// <summary>
		/// Velocity of the death fall. SetDying starts it at (0, 15) and UpdateDying adds gravity
		/// to it.
		/// </summary>
		private Vector2 byeVector;

		private Animation idle;
		private Animation walk;
		private Animation jump;
		private Animation airborneU;
		private Animation airborneZ;
		private Animation airborneD;
		private Animation smash;
		private Animation landing;
		
		private Animation pawIdle;
		private Animation pawThrow;
		private Animation pawMove;
		private Animation pawJump;
		private Animation pawAirborneU;
		private Animation pawAirborneZ;
		private Animation pawAirborneD;
		private Animation pawSmash;
		private Animation pawLand;
		private Animation pawCarry;
		
		private Animation eyesNormal;
		private Animation eyesUp;
		private Animation eyesDown;
		private Animation eyesLanding;
		private Animation eyesClosed;
		private Animation eyesShut;
		public  Animation eyesHalf;

		private Animation ouchAnimation;
		
		/// <summary>
		/// Countdown to the next blink, which only starts from eyesNormal.
		/// </summary>
		private float blinkTime = 1f;
		private Color color = Color.White;
		private float lastDirection = 1;
		
		/// <summary>
		/// These remember whether the button was held last frame, so a held button acts once per
		/// press.
		/// </summary>
		private bool  wasJumpPressed    = false;
		private bool  wasThrowPressed   = false;
		private bool  wasRTPressed      = false;
		private bool  smartThrowPressed = false;
		/// <summary>
		/// This frame's horizontal input as -1, 0 or 1; unlike lastDirection it becomes 0 when
		/// there is no input.
		/// </summary>
		private float currentDirection  = 0;
		
		public  int   health = DefaultHealth;
		public  int   maxHealth = DefaultHealth;
		
		private float bombTime          = 0;
		public  float BigBombExplosionMultiplier = 1;
		public  float PowerBombTime     = MaxPowerBombTime;
		/// <summary>
		/// Counts down only while bombs are missing; each time it reaches zero one bomb is added
		/// and it restarts at ReloadDelay.
		/// </summary>
		private float reloadTime        = 0;
		/// <summary>
		/// Bombs ready to throw; a throw uses one and UpdateCluster refills them.
		/// </summary>
		public  int   clusterCount = 0;
		/// <summary>
		/// Time left during which an early jump press still counts. A cached press makes the player
		/// jump on touching ground within JumpCacheTime.
		/// </summary>
		private float jumpCache         = 0;
		private float invulnerableTime  = 0;
		/// <summary>
		/// Written by _CheckBounds each collision pass; true only when the nearest contact was
		/// classified as floor.
		/// </summary>
		public  bool  OnGround          = false;
		private bool  wasOnGround       = false;
		/// <summary>
		/// Stays true after the player leaves the floor for as long as CheckNearGround finds floor
		/// within 0.7 widths, so a jump just after stepping off an edge still works.
		/// </summary>
		private bool  stillCanJump      = false;
		
		/// <summary>
		/// Accumulated game time; UpdatePhysics compares it with takeoffTime to detect the first
		/// moments of a fall.
		/// </summary>
		private float currentTime       = 0;
		private float takeoffTime       = 0;
		/// <summary>
		/// Set by a jump and cleared on landing; it selects the input-driven air steering in
		/// UpdatePhysics.
		/// </summary>
		private bool  jumping           = false;

		/// <summary>
		/// 0, or the held direction when pushing away from a nearby wall while airborne;
		/// CheckBounds recomputes it every frame.
		/// </summary>
		private float canWallJump       = 0;
		
		
		private PlayerIndex playerIndex;
		
		private float hlockTimer = 0;
		private float topVelocity = 0;
		/// <summary>
		/// slopeNormal is the unit normal of the nearest segment, or UnitY when there is none.
		/// slopeDir is that normal rotated to (N.Y, -N.X), so on flat ground it is (1, 0): the
		/// surface tangent pointing right.
		/// </summary>
		private Vector2 slopeNormal = new Vector2();
		private Vector2 slopeDir = new Vector2();
		private Vector2 lastCentre = new Vector2();
		
	#region Public Members
		/// <summary>
		/// Time left in which monster hits accumulate; MonsterHits is cleared only after it runs
		/// out.
		/// </summary>
		public float BonusWindow = 0;
		public int MonsterHits = 0;
		public Vector2 BonusOrigin = Vector2.Zero;
		
		public int Lives;
		public float PowerupTime;
		
		public bool PuppetMode = false;
		
		public string startingLevel;

		public bool CanMove = true;
		public bool CanJump = true;
		public bool CanShoot = true;
		public bool CanGrab = true;
		public int DoorKeys;
		
		/// <summary>
		/// Rebuilt every Update: bit 1 is right, 2 left, 4 throw, 8 jump, the same layout that demo
		/// replay reads back. The direction bits are set only while recording; the throw and jump
		/// bits are always set.
		/// </summary>
		private int InputMask;
		
		public enum BombType
		{
			Bomb = 0,
			BlueBomb = 1,
			RedBomb = 2,
			GreenBomb = 3
		}
		
		public BombType bombSet = BombType.Bomb;
		
		/// <summary>
		/// The object held in the paw, currently only assigned a BigBomb by OnCollision; null means
		/// empty hands.
		/// </summary>
		public GameObject carriedObject = null;
		public float carriedObjectGrabTime = 0;
		public float grabDelay = 0.0f;
		
		public int BonusAttempts = MaxBonusAttempts;

		#endregion

		#region Public Methods
		public Player(Game1 g, PlayerIndex pindex) : base(g, _texture)
		{
			// ResetPerLifeParams at the end of the constructor sets this again, together with the
			// other per-life values.
			clusterCount = MaxCluster;
			playerIndex = pindex;
			// Taken from the map manager at construction, so it records the level that was current
			// at that moment.
			startingLevel = g.mapManager.GetLevelString();
			RequestOnCollision = true;
			BonusMomentum = 1f;


			// Frames are square cells sz wide along the strip. Idle uses cells 0 to 3 (played
			// 3,2,1,0,1,2 and then held on 2 for 1.5 s), and walk starts at cell 4.
			int sz = _texture.Height;
			idle = new Animation(_texture, new Rectangle(0 * sz, 0, sz, sz), Animation.Flags.DefaultFlags);
			idle.AddFrame(3, 0.05f);
			idle.AddFrame(2, 0.05f);
			idle.AddFrame(1, 0.05f);
			idle.AddFrame(0, 0.05f);
			idle.AddFrame(1, 0.05f);
			idle.AddFrame(2, 0.05f);
			idle.AddFrame(2, 1.5f);
			
			walk = new Animation(_texture, new Rectangle(1 * 4 * sz, 0, sz, sz), Animation.Flags.DefaultFlags);
			walk.AddSimpleSequence(8, 0.033f);
			
			jump = new Animation(walk, Animation.Flags.PlayerEyesAnchor);
			jump.AddSimpleSequence(1, 0.1f);
			
			airborneU = new Animation(jump, Animation.Flags.DefaultFlags);
			airborneU.AddSimpleSequence(1, 0.5f);
			// The Next links chain animations: jump flows into airborneU, smash returns to
			// airborneZ, and landing returns to idle.
			jump.Next = airborneU;
			
			airborneZ = new Animation(airborneU, Animation.Flags.DefaultFlags);
			airborneZ.AddSimpleSequence(1, 0.5f);
			
			airborneD = new Animation(airborneZ, Animation.Flags.DefaultFlags);
			airborneD.AddSimpleSequence(2,0.1f);
			
			smash = new Animation(airborneD, Animation.Flags.PlayerEyesAnchor);
			smash.AddSimpleSequence(1, 0.5f);
			smash.Next = airborneZ;
			
			landing = new Animation(smash, Animation.Flags.PlayerEyesAnchor);
			landing.AddSimpleSequence(1, 0.15f);
			landing.Next = idle;
			
			// The paw is drawn on its own channel, added below with a fixed offset, and its
			// animations follow the same chain as the body's.
			sz = _pawTexture.Height;
			// Define paw animations
			pawIdle = new Animation(_pawTexture, new Rectangle(0, 0, sz, sz), Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawIdle.AddSimpleFrame(0.1f);
			pawThrow = new Animation(pawIdle, Animation.Flags.TopLeftRelative);
			pawThrow.AddSimpleSequence(3, 0.05f);

			pawMove = new Animation(pawThrow, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawMove.AddSimpleSequence(8, 0.033f);
			
			pawJump = new Animation(pawMove, Animation.Flags.TopLeftRelative);
			pawJump.AddSimpleSequence(1, 0.1f);

			pawAirborneU = new Animation(pawJump, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawAirborneU.AddSimpleFrame(0.5f);
			pawJump.Next = pawAirborneU;

			pawAirborneZ = new Animation(pawAirborneU, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawAirborneZ.AddSimpleFrame(0.5f);
			
			pawAirborneD = new Animation(pawAirborneZ, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawAirborneD.AddSimpleSequence(2, 0.1f);

			pawSmash = new Animation(pawAirborneD, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawSmash.AddSimpleFrame(0.5f);
			pawSmash.Next = pawAirborneZ;
			
			pawLand = new Animation(pawSmash, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawLand.AddSimpleFrame(0.15f);
			pawLand.Next = pawIdle;
			
			pawCarry = new Animation(pawLand, Animation.Flags.MainFramesAnchor | Animation.Flags.RelativeFrame);
			pawCarry.AddSimpleFrame(0.1f);
			
			
			// Define eyes animations
			sz = _eyes.Height;
			eyesNormal = new Animation(_eyes, new Rectangle(0, 0, sz, sz), Animation.Flags.Loop);
			eyesNormal.AddSimpleSequence(1, 0.1f);

			eyesDown = new Animation(eyesNormal, Animation.Flags.Loop);
			eyesDown.AddSimpleSequence(1, 0.1f);
			
			eyesLanding = new Animation(eyesDown, Animation.Flags.Loop);
			eyesLanding.AddSimpleSequence(1, 0.1f);


			eyesUp = new Animation(eyesLanding, Animation.Flags.Loop);
			eyesUp.AddSimpleSequence(1, 0.1f);

			eyesClosed = new Animation(eyesUp, Animation.Flags.None);
			eyesClosed.AddSimpleSequence(1, 0.15f);
			eyesClosed.Next = eyesNormal;
			
			eyesShut = new Animation(eyesClosed, Animation.Flags.None);
			eyesShut.AddSimpleSequence(1, 0.5f);
			
			eyesHalf = new Animation(eyesShut, Animation.Flags.None);
			eyesHalf.AddSimpleSequence(1, 2f);
			eyesHalf.Next = eyesNormal;
			eyesShut.Next = eyesHalf;

			// Set a beginning animation

			SetMainAnimation(walk);
			SetEyesAnimation(eyesNormal);
			ouchAnimation = new Animation(_ouchTexture, new Rectangle(0, 0, _ouchTexture.Height, _ouchTexture.Height), Animation.Flags.Loop);
			ouchAnimation.AddSimpleSequence(2, 0.07f);
			
			Width = 1;
			Height = 1;

			// The paw channel must exist before ResetPerLifeParams and Update call
			// SetAnimation("paw", ...).
			AddAnimationChannel("paw", new Vector2(-29f, -15f));

			// The number of lives starts at the same value as health, 3.
			Lives = DefaultHealth;
			ResetPerLifeParams();
			
			lastDirection = 1;
		}
		
		/// <summary>
		/// Must run before the first Player is constructed, because the constructor uses these
		/// textures.
		/// </summary>
		public static void Load(ContentManager content)
		{
			_texture = content.Load<Texture2D>("Images/Player/katz19");
			_eyes = content.Load<Texture2D>("Images/Player/eyes");
			_pawTexture = content.Load<Texture2D>("Images/Player/paw20");
			_rocketJumpTexture = content.Load<Texture2D>("Images/Player/RocketJump");
			_ouchTexture = content.Load<Texture2D>("Images/Player/Ouch");
		}
		
		public void Unload()
		{
		}
		
		/// <summary>
		/// Marks jump and throw as already held, so the button press that closed a menu does not
		/// also jump or throw; both become active again after a release.
		/// </summary>
		public void PostMenuInputReset()
		{
			wasThrowPressed = true;
			wasJumpPressed = true;
		}
		
		public static Texture2D MainTexture
		{ 
			get { return _texture; }
		}
		
		public bool JumpCached
		{
			get { return jumpCache > 0; }
		}
		
		/// <summary>
		/// The order of steps matters: input and steering run first, then the move by velocity,
		/// then collision against the map (which fixes the grounded state), then animation chosen
		/// from the resolved state.
		/// </summary>
		public override void Update(float dt)
		{
			base.Update(dt);
			
			InputMask = 0;
			
			// While dying, no input, physics or collision runs; only the death fall and the
			// respawn check do.
			if (Dying) {
				if (GetMainAnimation() != airborneD || GetEyesAnimation() != eyesShut) {
					SetMainAnimation(airborneD);
					SetEyesAnimation(eyesShut);
					SetAnimation("paw", pawIdle);
				}
				UpdateDying(dt);
				return;
			}
			
			//Check if dead
			if (Centre.Y < al.Map.bottomBound - 10) {
				TakeDamage(null, health);
			}

			// A powered-up bomb type lasts PowerupTime seconds and then reverts to the default
			// bomb.
			if (bombSet != BombType.Bomb && PowerupTime > 0) {
				PowerupTime -= dt;
				if (PowerupTime <= 0) {
					PowerupTime = 0;
					bombSet = BombType.Bomb;
				}
			}
			
			if (BonusWindow > 0) {
				BonusWindow -= dt;
			}
			else {
				MonsterHits = 0;
			}
			CheckGemBonus();
			currentTime += dt;
			
			// Decays toward 1 at 0.002 per second; for example, from 1.5 it takes 250 s to return
			// to 1.
			if (BonusMomentum > 1f) {
				BonusMomentum -= 0.002f * dt;
				if (BonusMomentum < 1f) {
					BonusMomentum = 1f;
				}
			}
			
			
			Vector2 candidateCentre = Centre;
			float dirX = 0;
			float mulX = 0;
			
			CheckZoomCommand();
			
			float dir = GetDirectionCommand();
			
			if (!CanMove) {
				dir = 0;
			}
			
			// GetDirectionCommand already returns -1, 0 or 1, so mulX and dirX carry the same
			// value here.
			if (dir != 0) {
				mulX = dir;
				dirX = Math.Sign(dir);
			}
			
			currentDirection = dirX;

			
			if (al.RecordingDemo) {
				if (dirX == 1)
					InputMask |= 1;
				else if (dirX == -1) 
					InputMask |= 2;	
			}
			
			// In puppet mode the steering and the move are skipped, but the throw and jump
			// commands are still read.
			if (!PuppetMode)
				UpdatePhysics(dt, dirX, mulX);
			
			CheckThrowCommand(dt);
			CheckJumpCommand(dt);
			
			CheckDebugCommands();
			
			Utils.SubClamp(ref bombTime, dt);
			
			UpdateCluster(dt);
			
			// The position moves with the velocity from before gravity is added this frame;
			// collision then corrects both the position and the velocity.
			if (!PuppetMode) {
				velocity = CheckVelocity(velocity);
				candidateCentre += velocity * dt;
				velocity += Vector2.UnitY * Physics.Gravity * dt;
				lastCentre = Centre;
				Centre = candidateCentre;
				
				CheckBounds(dt);
				
				velocity = CheckVelocity(velocity);
			}
			
			UpdateAnimations(dt, dirX);
			
			if (carriedObjectGrabTime > 0)
				carriedObjectGrabTime -= dt;
				
			// Once invulnerability runs out, the flicker started by SetInvulnerability is switched
			// off below.
			Utils.SubClamp(ref invulnerableTime, dt);
			
			grabDelay -= dt;
			
			hlockTimer += dt;
			
			slipMultiplier = 1;
			
			if (invulnerableTime <= 0) {
				SetFlickering(0, 0);
			}
		}
		
		/// <summary>
		/// On the ground, velocity is eased toward a target along the slope tangent. In the air it
		/// is eased toward an input-driven target while jumping, or kept while falling.
		/// </summary>
		private void UpdatePhysics(float dt, float dirX, float mulX)
		{
			if (OnGround) {
				float effectiveDir = mulX;				
				
				// This is positive when walking downhill. For example, with normal (0.6, 0.8) and
				// input to the right the dot is 0.6, so the target speed is 1.3 × PlayerSpeed;
				// uphill it is -0.6, giving 0.7 ×.
				float inclinationDot = Vector2.Dot(Vector2.UnitX * dirX, slopeNormal);

				Vector2 targetVelocity = slopeDir;
				// A vertical normal gives a zero tangent X, which would break the sign test below,
				// so it is forced to 1.
				if (targetVelocity.X == 0.0f) targetVelocity.X = 1;
				if (Math.Sign(targetVelocity.X) != Math.Sign(effectiveDir)) targetVelocity *= -1;
				
				// With no input Math.Abs(effectiveDir) is 0, so the target is zero and the player
				// slows to a stop.
				targetVelocity = targetVelocity * (Physics.PlayerSpeed + Physics.PlayerSpeed * inclinationDot * 0.5f) * Math.Abs(effectiveDir);
				
				if (velocity != targetVelocity) {
					int prevDir = Math.Sign(velocity.X);
					Vector2 deltaV = targetVelocity - velocity;
					Vector2 deltaNorm = Vector2.Normalize(deltaV);
					// Acceleration factor from 1 (dot -1) down to 0.29 (dot 1). On flat ground the
					// dot is 0 and the factor is 0.645, so steering changes speed fastest uphill
					// and slowest downhill.
					float sf = 1 - (inclinationDot + 1) / 2 * WalkableLimit;
					Vector2 vDelta = deltaNorm * Physics.PlayerGroundInertia * sf * dt * 5 * slipMultiplier;
					
					// The step is clamped to the remaining difference, so velocity lands exactly
					// on the target instead of overshooting it.
					if (vDelta.Length() > deltaV.Length()) {
						vDelta = deltaV;
					}
					
					velocity += vDelta;
				}
					
				wasOnGround = true;
			}
			else {
				// When falling rather than jumping, this steering rate keeps its default of 1.5.
				float dirVelOverride = 1.5f;
				float targetXVelocity;
				float timeSinceTakeoff;
				
				// Together with a deceleration if a player's direction is 0 in the beginning of a jump
				// speed of jump is dependent on player's horizontal velocity
				if (jumping) {
					// A jump with input steers toward a damped top speed at rate 0.7. With no
					// input the rate is 0, so the jump keeps the horizontal speed it took off
					// with.
					targetXVelocity = (dirX) * Physics.PlayerSpeed * Physics.PlayerFlightMoveDamp * slipMultiplier;
					
					if (dirX != 0) {
						dirVelOverride = 0.7f;
					}
					else {
						dirVelOverride = 0f;
					}
				}
				else {
				
					// wasOnGround is true only on the first air frame of a fall, so takeoffTime
					// marks the moment the player left the floor.
					if (wasOnGround) {
						takeoffTime = currentTime;
					}
					
					timeSinceTakeoff = currentTime - takeoffTime;
					
					// On that first frame timeSinceTakeoff is 0, so with no input velocity.X
					// becomes 0 and the player drops straight down. Moving takeoffTime back by 100
					// keeps this from running again during the fall.
					if (timeSinceTakeoff < HorizontalJumpLockTime && dirX == 0) {
						velocity.X = timeSinceTakeoff / HorizontalJumpLockTime * velocity.X;
						takeoffTime = currentTime - 100;
					}
					
					targetXVelocity = velocity.X;
				}
				
				int prevSign = Math.Sign(velocity.X);
				
				// When the target equals velocity.X the sign is 0 and nothing changes, so a fall
				// without jumping keeps its horizontal speed.
				velocity.X += Physics.PlayerGroundInertia * Math.Sign(targetXVelocity - velocity.X) * dt * dirVelOverride;
				
				// These checks stop overshoot: a zero target stops at the zero crossing, and a
				// nonzero target caps the speed at the target's magnitude.
				if (targetXVelocity == 0) {
					if (prevSign != Math.Sign(velocity.X)) {
						velocity.X = 0;
					}
				} else {
					if (Math.Sign(velocity.X) == Math.Sign(targetXVelocity) && Math.Abs(velocity.X) > Math.Abs(targetXVelocity)) {
						velocity.X = targetXVelocity;
					}
				}

				wasOnGround = false;
			}
		}
		
		private void UpdateAnimations(float dt, float dirX)
		{
			Animation a = GetMainAnimation();
			Animation b = GetAnimation("paw");
			// Once the throw animation has finished, the paw is treated as free so other paw
			// animations can replace it.
			if (b == pawThrow && b.Ended)
				b = null;
			
			if (!OnGround) {
				// Positive Y is upward here, since falling below the bottom bound kills and the
				// upward airborne pose is used above +5. While stillCanJump holds, the ground
				// animations are kept.
				if (!stillCanJump) {
					if (velocity.Y > 5) {
						if (a != airborneU)
							SetMainAnimation(airborneU);
						
						if (b != pawThrow && b != pawAirborneU)
			                SetAnimation("paw", pawAirborneU);
					}
			        else if (velocity.Y < -5) {
						if (a != airborneD) 
							SetMainAnimation(airborneD);
						
						if (b != pawThrow && b != pawAirborneD)
							SetAnimation("paw", pawAirborneD);
					}          
			        else {
						if (a != airborneZ)
							SetMainAnimation(airborneZ);
						
						if (b != pawThrow && b != pawAirborneZ)
			                SetAnimation("paw", pawAirborneZ);
						
					}
				}
			}
			else
			{	
		        // Touching ground from any airborne pose plays the landing animation, which
		        // returns to idle through its Next link.
		        if (a == airborneD || a == airborneU || a == airborneZ) {
					SetMainAnimation(landing);
					SetAnimation("paw", pawLand);
				}
				else if (a == idle || a == walk) {
					if (b == null)
						SetAnimation("paw", pawIdle);
				}
			}

			// The sprite flips only when the direction changes, and idle turns into walk as soon
			// as there is input.
			if (dirX != 0) {
				if (lastDirection != dirX) {
					FlipSprite(dirX == -1);
				}
				if (dirX != 0 && a == idle) {
					SetMainAnimation(walk);
					SetAnimation("paw", pawMove);
				}
				lastDirection = dirX;
			}
			else {
				if (mainAnimation == walk) {
					SetMainAnimation(idle);
					SetAnimation("paw", pawIdle);
				}
			}
			
			a = GetEyesAnimation();
			
			// Eyes look up above +8 vertical speed and down below -8; they show the landing look
			// if the landing animation is already playing.
			if (velocity.Y > 8) {
				if (a == eyesDown || a == eyesNormal) {
					SetEyesAnimation(eyesUp);
				}
			} else if (velocity.Y < -8) {
				if (GetMainAnimation() == landing) {
					SetEyesAnimation(eyesLanding);
				}
				else if (a == eyesUp || a == eyesNormal) {
					SetEyesAnimation(eyesDown);
				}
			} else if (a == eyesUp || a == eyesDown || a == eyesLanding) {
				SetEyesAnimation(eyesNormal);
			}
			
			// If the timer has run out while the eyes are not normal, the blink waits without
			// counting further. The next interval is 3 to 3.8 s.
			if (blinkTime <= 0)
			{
				if (a == eyesNormal) {
					SetEyesAnimation(eyesClosed);
					blinkTime = 3f + (float)(0.8 * rnd.NextDouble());
				}
			}
			else
			{
				blinkTime -= dt;
			}

			// Carrying overrides every other paw choice, every frame.
			if (carriedObject != null) {
				SetAnimation("paw", pawCarry);
			}
		}
		
		/// <summary>
		/// While fewer bombs are ready than the cap allows, one is added each ReloadDelay. For
		/// example, after throwing 3 of 3 in quick succession they are all back about 1.2 s after
		/// the last throw. Powered-up bombs cap the count at 1.
		/// </summary>
		private void UpdateCluster(float dt)
		{
			int maxClusterSize = (bombSet == BombType.Bomb) ? MaxCluster : 1;
			
			if (clusterCount < maxClusterSize) {
				if (reloadTime > 0) {
					reloadTime -= dt;
					if (reloadTime <= 0) {
						reloadTime = ReloadDelay;
						clusterCount ++;
					}
				}
			}
		}
		
		public override void Draw(SpriteBatch batch)
		{
			base.Draw (batch);
		}
		
		private void CheckDebugCommands()
		{
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.K)) {
				KeyboardState k = Keyboard.GetState();
				if (k.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift)) {
					Lives = 1;
				}
				TakeDamage(null, health); //die
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.H)) {
				health = maxHealth;
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.I)) {
				if (IsInvulnerable()) {
					SetInvulnerability(0);
				}
				else {
					SetInvulnerability(1000f);
				}
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.Y)) {
				if (Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.LeftShift)) {
					al.AddObject(new BigBombMega(al, Centre + new Vector2(0, 2), Vector2.Zero, BigBomb.DefaultFuseTime));
				} else {
					al.AddObject(new BigBomb(al, Centre + new Vector2(0, 2), Vector2.Zero, BigBomb.DefaultFuseTime));
				}
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.V)) {
				al.AddEffect(new Explosive.Effects.StarBursts(al, Centre, 12, 20, Explosive.Effects.Stars.Theme.Blue, 1f));
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.B)) {
				al.AddObject(RandomBonus.GetRandomSlot(al, Centre, new Vector2(0, 12)));
			}

			KeyboardState kb = Keyboard.GetState();
			
			if (kb.IsKeyDown(Microsoft.Xna.Framework.Input.Keys.Up)) {
				// lastCentre is moved too, so the lift is not treated as a jump in the collision
				// history.
				lastCentre += Vector2.UnitY;
				Centre += Vector2.UnitY;
			}
			
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.D1)) {
				SetBomb(BombType.Bomb);
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.D2)) {
				SetBomb(BombType.BlueBomb);
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.D3)) {
				SetBomb(BombType.RedBomb);
			}
			if (al.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.D4)) {
				SetBomb(BombType.GreenBomb);
			}
		}
		
		private void CheckZoomCommand()
		{
		}
		
		private float GetDirectionCommand()
		{
			// During demo replay the recorded mask replaces the gamepad: bit 1 means right and bit
			// 2 means left.
			if (al.ReplayingDemo) {
				if ((al.currentDemo.currentInputMask & 1) != 0)
					return 1;
				else if ((al.currentDemo.currentInputMask & 2) != 0)
					return -1;
				return 0;
			}
			
			GamePadState st = GamePad.GetState(playerIndex);
			
			float dir = st.ThumbSticks.Left.X;
			// The stick counts only beyond half deflection and becomes ±1. The D-pad then
			// overrides it, with left taking priority over right.
			if (Math.Abs(dir) > 0.5f) {
				dir = Math.Sign(st.ThumbSticks.Left.X);
			} else {
				dir = 0;
			}

			if (st.DPad.Left == ButtonState.Pressed) dir = -1;
			else if (st.DPad.Right == ButtonState.Pressed) dir = 1;

			return dir;
		}
		
		private bool JumpCommand(GamePadState st)
		{
			if (al.ReplayingDemo) {
				// Replay reads the jump bit, 8, from the recorded mask.
				return (al.currentDemo.currentInputMask & 8) != 0 ? true : false;
			} else {
				return st.Buttons.A == ButtonState.Pressed || st.Triggers.Left > 0.3f || st.Buttons.LeftShoulder == ButtonState.Pressed;	
			}
		}
		
		private bool ThrowCommand(GamePadState st)
		{
			if (al.ReplayingDemo) {
				// Replay reads the throw bit, 4, from the recorded mask.
				return (al.currentDemo.currentInputMask & 4) != 0 ? true : false;
			} else {
				return st.Buttons.B == ButtonState.Pressed || st.Buttons.X == ButtonState.Pressed || st.Triggers.Right > 0.3f || st.Buttons.RightShoulder == ButtonState.Pressed;
			}
		}
		
		private bool SmartThrowCommand(GamePadState st)
		{
			return st.Triggers.Right > 0.3f || Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.M);
		}
		
		private Bomb NewBomb(Vector2 pos, Vector2 vel, float time)
		{
			if (bombSet == BombType.Bomb) return new Bomb(al, pos, vel, time);
			else if (bombSet == BombType.BlueBomb) return new BlueBomb(al, pos, vel, time);
			else if (bombSet == BombType.RedBomb) return new RedBomb(al, pos, vel, time);
			else if (bombSet == BombType.GreenBomb) return new GreenBomb(al, pos, vel, time);
			// Reached only for a bombSet value outside the four named types.
			throw new InvalidOperationException("?Invalid bomb type");
		}
		
		private void CheckThrowCommand(float dt)
		{
			if (!CanShoot)
				return;
			
			GamePadState st = GamePad.GetState(playerIndex);
			
			if (ThrowCommand(st)) {
				InputMask |= 4;
			}
			
			if (ThrowCommand(st)) {
				// wasThrowPressed makes a throw happen once per press.
				if (!wasThrowPressed && !wasRTPressed) {
					// With something in the paw, the press throws it instead of a new bomb and
					// starts the grab cooldown.
					if (carriedObject != null) {
						grabDelay = GrabDelay;
						if (carriedObject is BigBomb) {
							BigBomb bmb = carriedObject as BigBomb;
							
							float yspd = velocity.Y;
							if (yspd < -15f) yspd = -15f;
							if (yspd >  15f) yspd = 15f;
							
							// For example, facing and holding right while standing still: (7 + 3)
							// × 0.8 = 8 horizontal, and 7 upward plus the player's vertical speed
							// clamped to ±15.
							float xVel = (lastDirection * 7f + currentDirection * 3f) * 0.8f + velocity.X * 0.3f;
							
							bmb.Velocity = new Vector2(xVel, 7f + yspd);
							bmb.Linked = false;
							
							bombTime = 0;
						}
						carriedObject = null;
					}
					else if (bombTime == 0 && clusterCount > 0) {
						float yspd = velocity.Y;
						if (yspd < -15f) yspd = -15f;
						if (yspd >  15f) yspd = 15f;
						
						// With no facing, no input and no motion the bomb would go straight up, so
						// the player is made to face right.
						if (lastDirection == 0 && currentDirection == 0 && velocity.X == 0) {
							lastDirection = 1;
						}
						
						// For example, facing right with no input and no motion gives 7; holding
						// right as well adds 3, and 30% of the player's horizontal speed is added.
						float bombX = lastDirection * 7f + currentDirection * 3 + velocity.X * 0.3f;
						
						al.AddObject(NewBomb(Centre, new Vector2(bombX, 7f + yspd), BombFuseTime));
						bombTime = BombDelay;
						clusterCount --;
						reloadTime = ReloadDelay;
						
						SetAnimation("paw", pawThrow);
					}

					// This is set even when no bomb could be thrown, so a held button does not
					// fire by itself once bombs refill.
					wasThrowPressed = true;
				}
			}
			else {
				wasThrowPressed = false;
			}
		}
		
		private void CheckJumpCommand(float dt)
		{
			if (!CanJump)
				return;
			
			GamePadState st = GamePad.GetState(playerIndex);
			
			

			if (JumpCommand(st)) {
				InputMask |= 8;
			}
			 
			// A cached press can trigger the jump on the frame the player lands (jumping is false
			// again) even after the button has been released.
			if (JumpCommand(st) || jumpCache > 0 && !jumping) {
				bool jumped = false;
			    // A jump is allowed on the ground, during the coyote window after stepping off, or
			    // in the air while holding away from an adjacent wall.
			    if (((canWallJump != 0 && currentDirection == canWallJump) || OnGround || stillCanJump)) {
					if (jumpCache > 0 || !wasJumpPressed) {
						stillCanJump = false;
						jumpCache = 0;
						// A wall jump launches the player at full speed in the held direction,
						// away from the wall.
						if (canWallJump != 0) {
							velocity.X = canWallJump * Physics.PlayerSpeed;
						}
						
						SetMainAnimation(jump);
						
						hlockTimer = 0;
						velocity.Y = Physics.PlayerJumpSpeed;
						float decelSpeed = 8f;
						float balance = 0.5f;
						float factor = 0.5f;
						// With no input, for example vx = 10 becomes (10 - 8) × 0.5 = 1, and vx =
						// 5 becomes 0.
						if (currentDirection == 0) {
							if (Math.Abs(velocity.X) < decelSpeed) {
								velocity.X = 0;
							} else {
								velocity.X = (velocity.X - decelSpeed * Math.Sign(velocity.X)) * balance;
							}
						} else {
							float accel = 3f;
							// Jumping the way you already move halves the speed, adds 3, and caps
							// it at PlayerSpeed. Jumping against the motion adds a boost that
							// grows with the speed being reversed.
							if (currentDirection == Math.Sign(velocity.X)) {
								velocity.X = velocity.X * factor + accel * currentDirection;
								velocity.X = MathHelper.Clamp(velocity.X, -Physics.PlayerSpeed, Physics.PlayerSpeed);
							} else {
								velocity.X += (accel + (Math.Abs(velocity.X) * accel / Physics.PlayerSpeed)) * currentDirection;
							}
						}
						jumping = true;
						
						// WALLJUMP
						if (canWallJump != 0) {
							Explosive.Effects.SmokePuff fx = new Effects.SmokePuff(al, Effects.SmokePuff.Kind.White, new Vector2(Centre.X - Radius * currentDirection, Centre.Y));
							fx.Layer = Effects.Effect.DrawLayer.AfterScene;
							al.AddEffect(fx);
						}
						jumped = true;
					}
				}
				
				// A fresh press that could not jump is remembered for JumpCacheTime, so pressing
				// just before landing still jumps.
				if (!jumped && jumpCache == 0 && !wasJumpPressed) {
					jumpCache = JumpCacheTime;
				}
				
				wasJumpPressed = true;
			}
			else {
				wasJumpPressed = false;
			}
			Utils.SubClamp(ref jumpCache, dt);
		}
		
		public override void OnCollision(GameObject g)
		{
			base.OnCollision(g);
			
			// Ice makes the player slip only when the player is above it and within 0.1
			// horizontally of its centre.
			if (g is Explosive.Monsters.IceElement) {
				if (Centre.Y - g.Centre.Y > 0 && Math.Abs(Centre.X - g.Centre.X) < 0.1f) {
					slipMultiplier = 0.25f;
				}
			}
			else if (g is BigBomb) {
				BigBomb ebomb = g as BigBomb;
				// A big bomb is grabbed only with empty hands, after the grab cooldown, while it
				// is not triggered, and when grabbing is allowed.
				if (carriedObject == null && grabDelay <= 0 && !ebomb.Triggered) {
					if (CanGrab) {
						carriedObject = g;
						carriedObjectGrabTime = CarriedObjectGrabTimeMax;
						ebomb.Linked = true;
						al.PlaySound("BOUNCE");
					}
				}
			}
		}
		
		private void EndGame()
		{
			al.RegisterScore(this);
		}
		
		public override void TakeDamage(GameObject enemy, int damage)
		{
			// Dying or invulnerable players ignore both damage and knockback.
			if (Dying) return ;
			
			if (IsInvulnerable()) {
				return ;
			}
			
			// A blast from the player's own Bomb replaces the velocity, while other blasts add to
			// it. Both are skipped when the centres coincide, because normalizing a zero vector
			// gives NaN.
			if (enemy is BasicExplosion) {
				BasicExplosion bex = enemy as BasicExplosion;
				if (bex.bombObject is Bomb) {
					//Self-hurt bouncing
					if (Centre != bex.Centre) {
						Velocity = Vector2.Normalize(Centre - bex.Centre) * Physics.PlayerSpeed * 2;
					}
				}
				else {
					//Stronger hurt bouncing
					if (Centre != bex.Centre) {
						Velocity += Vector2.Normalize(Centre - bex.Centre) * Physics.PlayerSpeed * 2;
					}
				}
			} else if (enemy != null && !IsInvulnerable()) {
				// Any other attacker knocks the player sideways away from it and up at 0.8 of the
				// jump speed.
				velocity = new Vector2(Physics.PlayerSpeed * Math.Sign(Centre.X - enemy.Centre.X), Physics.PlayerJumpSpeed * 0.8f);
			}

			// A call with zero damage only knocks the player back. Any positive damage also drops
			// the carried object, and a non-fatal hit grants InvulnerabilityTime.
			if (damage > 0) {
				health -= damage;
		
				if (health <= 0) {
					SetDying();
				} else {
					SetInvulnerability(InvulnerabilityTime);
					al.PlaySound("Fail2");
				}
				DropObject();
			}
		}
		
		public void SetInvulnerability(float time)
		{
			invulnerableTime = time;
			// Update switches the flicker off once invulnerableTime has counted down to zero.
			SetFlickering(4, 4);
		}
		
		public bool IsInvulnerable()
		{
			return (invulnerableTime > 0);
		}
		
		public void SetDirection(int d)
		{
			lastDirection = d;
			currentDirection = d;
		}
		
		public bool CheckRocketJump(BasicExplosion expl)
		{
			// A rocket jump needs a jump press still cached or upward motion, and the explosion
			// must be below the player; it then launches at 1.5 × jump speed. The caller learns
			// from the result whether it happened.
			if (JumpCached || Velocity.Y > 0) {
				if (Centre.Y > expl.Centre.Y) {
					velocity.Y = Physics.PlayerJumpSpeed * 1.5f;
					jumping = true;
					ShowRocketJumpAlert(expl.Centre);
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Finds the nearest map segment to the centre, turns the direction from its closest point
		/// to the centre into a unit normal, and classifies the contact by that normal's Y as
		/// floor, ceiling or wall. It pushes the player out and adjusts velocity to match.
		/// </summary>
		private bool _CheckBounds(float dt, bool secondPass)
		{
			bool hit = false;
			Vector2 pointOnSeg = new Vector2();
			float radius = Width * 0.5f;
			float closestDistance = float.MaxValue;
			Vector2 closestPointOnSegment = Vector2.Zero;
			float yComp = 0;

			Vector2 nextContactVector = Vector2.Zero;
			float deltaMove = 0;
			
			foreach (Segment seg in al.Map.segments) {
				float dist = Utils.DistancePointSegment(Centre, seg, ref closestPointOnSegment);
				if (dist < closestDistance) {
					Vector2 deltaVector = Centre - closestPointOnSegment;
					deltaMove = Radius - deltaVector.Length();
					// The length check avoids normalizing a zero vector when the centre lies
					// exactly on the segment.
					if (deltaVector.Length() > 0) deltaVector.Normalize();
					yComp = deltaVector.Y;
					pointOnSeg = closestPointOnSegment;
					closestDistance = dist;
					
					nextContactVector = deltaVector;
				}
			}
			
			
			bool snapOnGround = false;

			const float thirdNE = EpsilonRad;
			const float twoThirdsNE = thirdNE;
			
			float checkSize = radius - twoThirdsNE;

			// Two contacts in one frame are combined. For example, floor (0, 1) and then wall
			// (0.8, 0.6) sum to a normal with Y 0.894, which is above the limit, so an inner
			// corner still counts as floor.
			if (secondPass) {
				Vector2 clv = lastContactVector + nextContactVector;
				Vector2 clvn = Vector2.Normalize(clv);
				if (clvn.Y > Lim && clvn.Y > yComp) {
					yComp = clvn.Y;
				}
			}
			
			if (nextContactVector.Length() != 0) {
				slopeNormal = nextContactVector;
			}
			else {
				slopeNormal = Vector2.UnitY;
			}
			slopeDir = new Vector2(slopeNormal.Y, -slopeNormal.X);
			
			if (closestDistance < radius) {
				hit = true;
				
				if (yComp > Lim) {
					// Placing the centre at radius minus epsilon keeps the distance below the
					// radius next frame, so the floor contact persists.
					Centre = pointOnSeg + slopeNormal * (checkSize);
					
					if (!OnGround) {
						OnLanding();
						// On landing, the horizontal speed is redirected along the slope tangent
						// and any vertical speed is dropped.
						velocity = slopeDir * velocity.X;
					}
					OnGround = true;
					jumping = false;
					snapOnGround = true;
				} else if (yComp < -Lim) {
					// Hitting a ceiling above 15 upward speed plays the smash animation and shakes
					// the map; above 6 it only closes the eyes.
					if (velocity.Y > 15)  {
						SetMainAnimation(smash);
						SetEyesAnimation(eyesShut);
						al.Map.Shake(new Vector2(0, 0.05f), 0.5f);
					}
					else if (velocity.Y > 6) {
						SetEyesAnimation(eyesClosed);
					}

					// Extra gravity cuts the upward speed, and if that would turn it downward the
					// vertical speed becomes 0 instead.
					float sgndY = Math.Sign(velocity.Y);
					velocity.Y += 2 * Physics.Gravity * dt;
					if (sgndY == 1 && velocity.Y < 0) {
						velocity.Y = 0;
					}
					
					Centre = pointOnSeg + nextContactVector * radius;
				}
				else {
					// Against a wall the player is pushed out along the normal, and velocity is
					// nudged away from the wall at 20 per second.
					velocity += slopeNormal * dt * 20f;
					
					Centre = pointOnSeg + nextContactVector * radius;
				}
			}
			
			if (!snapOnGround)
			{
				// The coyote window is checked only if the player was grounded or already inside
				// it. Leaving the ground without floor nearby damps horizontal speed once.
				if (OnGround || stillCanJump) {
					stillCanJump = CheckNearGround();
				} else {
					stillCanJump = false;
				}
				if (OnGround && !stillCanJump) {
					velocity.X *= Physics.PlayerFlightMoveDamp;
				}
				OnGround = false;
			}
			
			// The saved contact only carries from the first pass to the second pass of one frame.
			if (!secondPass) {
				lastContactVector = nextContactVector;
				lastPointOnSeg = pointOnSeg;
				lastDeltaMove = deltaMove;
			} else {
				lastContactVector = Vector2.Zero;
				lastPointOnSeg = Vector2.Zero;
				lastDeltaMove = 0;
			}
			
			return hit;
		}
		
		/// <summary>
		/// Returns the held direction when the player is airborne and the wall within 1.3 radii
		/// lies on the other side. The contact normal must be between -0.2 and the floor limit in
		/// Y, which rules out floors and most ceilings.
		/// </summary>
		private float CheckWallJump(float dt)
		{
			if (OnGround || currentDirection == 0)
				return 0;
				
			const float yLimit = 0.2f;
			float search = Radius * 1.3f;
			Vector2 collisionVector = Vector2.Zero;
			float radius = 0;
			Segment wellWeHitSomething = al.Map.GetNearestSegment(Centre, search, ref collisionVector, ref radius);
			if (wellWeHitSomething != null) {
				Vector2 deltaVector = Centre - collisionVector;
				if (deltaVector.Length() > 0)
					deltaVector.Normalize();
				
				if (deltaVector.Y < Lim && deltaVector.Y >= -yLimit) {
					//We hit smth
					if (Math.Sign(collisionVector.X - Centre.X) != currentDirection) {
						return currentDirection;
					}
				}
			}
			return 0;
		}

		private bool CheckNearGround()
		{
			Vector2 pointOnSeg = new Vector2();
			// The search radius is 0.7 widths, larger than the 0.5-width collision radius, so
			// floor slightly below the player still counts.
			float radius = Width * 0.7f;
			foreach (Segment seg in al.Map.segments) {
				float dist = Utils.DistancePointSegment(Centre, seg, ref pointOnSeg);
				if (dist < radius)
				{
					Vector2 deltaVector = Centre - pointOnSeg;
					if (deltaVector.Length() > 0) deltaVector.Normalize();
					if ( deltaVector.Y > Lim)
						return true;
				}
			}
			return false;
		}
		
		protected void CheckBounds(float dt)
		{
			// The second pass runs only when the first one found contact, and it resolves a second
			// surface after the first push-out.
			if (_CheckBounds(dt, false))
				_CheckBounds(dt, true);
			
			canWallJump = CheckWallJump(dt);
		}
		
		private void OnLanding()
		{
			// This runs before the landing velocity is redirected, so it sees the impact speed; a
			// puff appears only above 15 downward.
			if (Velocity.Y < -15f) {
				Explosive.Effects.SmokePuff fx = new Effects.SmokePuff(al, Effects.SmokePuff.Kind.LittleWhite, new Vector2(Centre.X, Centre.Y - this.Radius));
				fx.Layer = Effects.Effect.DrawLayer.AfterScene;
				al.AddEffect(fx);
			}
		}
		
		public void OnNewMap()
		{
			carriedObject = null;
			BonusMomentum = 1f;
			RocketJumping = false;
			jumpCache = 0;
			Velocity = Vector2.Zero;
			invulnerableTime = 0;
			FlipSprite(false);
			SetMainAnimation(idle);
			SetEyesAnimation(eyesNormal);
			CanMove = true;
			CanJump = true;
			CanShoot = true;
			CanGrab = true;
			BonusWindow = 0;
			MonsterHits = 0;
			DoorKeys = 0;
			bombSet = BombType.Bomb;
			PowerupTime = 0;
			// The game master runs last so its per-map settings override the resets above.
			al.Map.gameMaster.SetPlayerInitialParameters(this);
		}
		
		private void SetDying()
		{
			ShowOuch(Centre);
			
			Dying = true;
			// While dying the player draws over the scene and takes part in no collisions.
			DrawAfterScene = true;
			RequestOnCollision = false;
			TriggersCollisions = false;
			
			byeVector = new Vector2(0, 15);
			
			dyingScale = 1f;
		}
		
		public void CompleteGame()
		{
			al.Escape = true;
			al.RegisterScore(this);
		}
		
		public void UpdateDying(float dt)
		{
			Centre += byeVector * dt;
			// The scale grows by 1 per second until it passes 2, then stays there.
			if (dyingScale <= 2f) {
				dyingScale += 1f * dt;
			}
			ScaleSprite(dyingScale);
			
			deathTime -= dt;
			
			byeVector += Vector2.UnitY * Physics.Gravity * dt;			
			
			// Respawn waits until the death time has elapsed and the player has fallen more than
			// 20 units below the view translation.
			if ((al.Map.viewMatrix.Translation.Y - Centre.Y) > 20f &&
				deathTime <= 0) {
				Centre = al.Map.playerStartPosition;
				velocity = Vector2.Zero;
				// During a demo the demo is stopped instead of a life being lost.
				if (al.currentDemo != null) {
					al.currentDemo.Stop();
				} else {
					Lives --;
				}
				// With no lives left the player is removed and the score is registered; otherwise
				// health, collisions and animations are restored, and invulnerability is granted.
				if (Lives == 0) {
					al.GameOver = true;
					al.PleaseSignInMessage = false;
					al.RemoveObject(this);
					EndGame();
					return;
				}
				deathTime = DefaultDeathTime;
				health = DefaultHealth;
				maxHealth = DefaultHealth;
				DrawAfterScene = false;
				RequestOnCollision = true;
				TriggersCollisions = true;
				Dying = false;
				ScaleSprite(1f);
				SetMainAnimation(idle);
				SetEyesAnimation(eyesNormal);
				SetInvulnerability(InvulnerabilityTime);
				al.GameOver = false;
				ResetPerLifeParams();
			}
		}

		
		private void ResetPerLifeParams()
		{
				MaxCluster = 1;
				clusterCount = MaxCluster;
				BigBombExplosionMultiplier = 1f;
				BonusMomentum = 1f;
                ScoreMultiplier = 1;
                GemPointsBlue = 0;
                MultiplierJackpot = 100000;
				bombSet = BombType.Bomb;
                BonusWindow = 0;
                MonsterHits = 0;
			
				// The map can be null during construction; when it exists, the game master may
				// override the values set above.
				if (al.Map != null) {
					al.Map.gameMaster.SetPlayerInitialParameters(this);
				}
		}
		
		/// <summary>
		/// The carry point is 0.3 below the centre. While grabbing, the object slides there from
		/// objPos: with 0.15 s of the 0.3 s left, the ratio is 0.5 and the result is the midpoint.
		/// </summary>
		public Vector2 GetCarriedObjectCentre(Vector2 objPos)
		{
			Vector2 pt = Centre + new Vector2(0, -0.3f);
			if (carriedObjectGrabTime <= 0 || Vector2.Distance(pt, objPos) < 0.1f) {
				return pt;
			}
			float ratio = carriedObjectGrabTime / CarriedObjectGrabTimeMax;
			Vector2 deltaV = objPos - pt;
			return pt + deltaV * ratio;
		}
		
		public void DropObject()
		{
			if (carriedObject is BigBomb) {
				BigBomb bmb = carriedObject as BigBomb;
				// A dropped big bomb inherits the player's velocity and is released from the paw.
				bmb.Velocity = Velocity;
				bmb.Linked = false;
			}
			carriedObject = null;
			grabDelay = GrabDelay;
		}

		private void ShowRocketJumpAlert(Vector2 centre)
		{
			Explosive.Effects.AnimatedSpriteEffect fx = new Effects.AnimatedSpriteEffect(al, _rocketJumpTexture, centre, 0.2f, Animation.Flags.Loop);
			fx.LifeTime = 0.6f;
			al.AddEffect(fx);
		}
		
		private void ShowOuch(Vector2 centre)
		{
			al.PlaySound("Fail");
			Explosive.Effects.AnimatedSpriteEffect fx = new Effects.AnimatedSpriteEffect(al, ouchAnimation, centre);
			fx.LifeTime = 1.5f;
			al.AddEffect(fx);
		}
		
		/// <summary>
		/// Every 30 blue gem points raise the multiplier, up to 3. After that each target pays
		/// MultiplierJackpot instead: 100000, then 200000, and so on. Yellow points are cleared
		/// every frame.
		/// </summary>
		private void CheckGemBonus() //changing this method requires level editing!
		{
			if (GemPointsBlue >= GemPointsTarget) {
				GemPointsBlue -= GemPointsTarget;
				if (ScoreMultiplier < 3) {
					ScoreMultiplier ++;
					al.AddEffect(new Explosive.Effects.StarBursts(al, Centre, 12, 20, Explosive.Effects.Stars.Theme.Blue, 1f));
				}
				else
				{
					Score += MultiplierJackpot;
					MultiplierJackpot += 100000;
				}
			}
			if (GemPointsYellow > 0) {
				GemPointsYellow = 0;
			}
		}
		
		public void AddMonsterHits(Vector2 pos, int count)
		{
			// The window opens only if it has already closed, so all hits within one second of the
			// first are summed; BonusOrigin keeps the last position that had a positive count.
			if (BonusWindow <= 0) {
				BonusWindow = MaxBonusWindow;
			}
			MonsterHits += count;
			if (count > 0) {
				BonusOrigin = pos;
			}
		}
		
		public void Jump()
		{
			// A plain grounded jump: it does not use the cache, the coyote window, or any
			// horizontal adjustment.
			if (OnGround) {
				SetMainAnimation(jump);
				velocity.Y = Physics.PlayerJumpSpeed;
			}
		}
		
		public void OnOutOfTime()
		{
			// Running out of time is fatal, through full-health damage.
			TakeDamage(null, health);
		}
		
		public void SetBomb(BombType bt)
		{
			// Picking the default bomb adds capacity, up to 4, but no ready bomb. A powered-up
			// type gives one ready bomb for MaxPowerBombTime seconds.
			if (bt == BombType.Bomb) {
				if (MaxCluster < 4)
					MaxCluster ++;
			}
			else
			{
				clusterCount = 1;
				PowerupTime = MaxPowerBombTime;
			}
			bombSet = bt;
		}
		#endregion
	}

}
