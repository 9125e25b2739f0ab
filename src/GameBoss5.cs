/*
 * Runs the final boss fight as a small state machine: UpdateFunc holds the current per-frame
 * routine, and Update forwards dt to it. The constructor raises a lightning wall at x = 15 and a
 * spawn bubble whose fill adds the boss and switches to Update_Base. Update_Base keeps the player
 * and player bombs left of the wall and starts a random attack every SpawnTime seconds unless a
 * huge bomb is in flight. When the boss dies, Finish clears the level and schedules the ending
 * events, and Update_End plays them. EvtClean then hands over to Update_Drag, Update_Twist and
 * Update_Leave, which starts the outro. Load must run before DrawHud can show the ending textures.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Explosive.Effects;
using Microsoft.Xna.Framework.Input;
using System;
using Explosive.Monsters;
using static Explosive.Monsters.Boss3;
using static Explosive.Monsters.RedDrake;


namespace Explosive
{
	//-------------------------------------------------
	//	Class GameBoss5
	//	Last boss! :D
	//-------------------------------------------------
	public class GameBoss5 : IGameMaster
	{
		private delegate void UpdateDelegate(float dt);
		private const float SpawnTime = 2f;
		/// <summary>
		/// Bounds of the rectangle GetRndSpawn samples for attack origins: X in 20–26 and Y in
		/// 6–12, always right of the x = 15 wall.
		/// </summary>
		private float SpawnMinX=20f;
		private float SpawnMaxX=26f;
		private float SpawnMinY=6f;
		private float SpawnMaxY=12f;
		/// <summary>
		/// Starting radius of the closing spiral, and the divisor that maps the shrinking radius to
		/// a sprite scale from 1 down to 0.
		/// </summary>
		private const float MaxTwistRadius = 5f;
		private const float TwistRotation = 8f;

		private ThunderLine thunder;
		private Boss5 boss;
		private EventScheduler evtList;
		/// <summary>
		/// Launch directions for the huge bomb, each pointing toward negative X with a positive Y
		/// part; AddHugeBomb picks one at random and scales it to speed 25.
		/// </summary>
		private Vector2[] dirs = { Vector2.Normalize(new Vector2(-2,4)),Vector2.Normalize(new Vector2(-2,5)),Vector2.Normalize(new Vector2(-2,3)) };
		/// <summary>
		/// Huge bomb currently in flight; while it is non-null, Update_Base pauses the attack
		/// timer.
		/// </summary>
		private BigBombMega bomb;
		private Vector2 bossPos = new Vector2(24.5f, 5.2f);
		private float spawnTime = SpawnTime;
		private Vector2 SpawnPos = new Vector2(25, 6);
		/// <summary>
		/// Written by the Shoot* methods and read later by the Spawn* callbacks when their bubbles
		/// fill, so each callback uses whatever value these fields hold at fill time.
		/// </summary>
		private Vector2 tmpSpawnPos;
		private Vector2 tmpSpawnPos1;
		private bool starsShown=false;
		private bool showWinnest = false;
		private static Texture2D winnest;
		private static Texture2D catwin;
		private static Texture2D catout;
		private bool showResults = false;
		private float timer;
		private static Vector2 bhCentre = new Vector2(15,7.5f);
		private static Vector2 bhTargetPos = bhCentre + new Vector2(0,2.5f);
		private UpdateDelegate UpdateFunc;
		private Game1 game;
		private Vector2 fakeCatPos;
		private float fakeCatRotation;
		private Texture2D fakeCatSprite;

		#region Constructors
		//-------------------------------------------------
		//	GameBoss5
		//-------------------------------------------------
		public GameBoss5(Game1 g)
		{
			game = g;
			UpdateFunc = Update_Start;
			// Vertical lightning from (15, 29) to (15, 1) marks the wall that Update_Base
			// enforces; a lifetime of float.MaxValue keeps it alive until Finish removes it.
			thunder = new ThunderLine(game, new Vector2(15, 29), new Vector2(15, 1), Vector2.UnitY, Color.Yellow);
			thunder.LifeTime = float.MaxValue;
			game.AddObject(thunder);

			// The boss only exists once this bubble fills and calls AddBoss; until then
			// Update_Start does nothing, so no attack can run against a null boss.
			BigSpawn spawn = new BigSpawn(game, bossPos, 16, 24, 0.2f, 4f);
			spawn.OnBubbleFull = AddBoss;
			game.AddEffect(spawn);			
		}
		#endregion
		private void AddBoss()
		{
			boss = new Boss5(game, bossPos);
			game.AddObject(boss);
			UpdateFunc = Update_Base;
		}
		public void SetPlayerInitialParameters(Player p)
		{
			// Resets the jackpot and disables grabbing through game.Player for this fight.
			game.Player.Jackpot = 0;
			game.Player.CanGrab = false;
		}
		public void Update(float dt)
		{
			if(UpdateFunc!=null)UpdateFunc(dt);
		}


		//-------------------------------------------------
		//	GameBoss5::Draw( batch )
		//-------------------------------------------------
		public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
		{
		}

		//-------------------------------------------------
		//	GameBoss5::DrawHud( batch )
		//-------------------------------------------------
		public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
		{
			if (showResults && showWinnest)
			{
				// Centres the trophy image on a point offset by (2, 2) from the player's centre,
				// converted from world to screen to virtual coordinates.
				Vector2 pos = Video.GetVirtualCoords(game.Map.GetScreenCoords(game.Player.Centre + new Vector2(2, 2)));
				pos += new Vector2(-winnest.Width / 2, -winnest.Height / 2);
				Hud.DrawSprite(batch, winnest, pos, Color.White);
			}

			if (fakeCatSprite != null)
			{
				Vector2 pos = Video.GetVirtualCoords(game.Map.GetScreenCoords(fakeCatPos)) + new Vector2(-catwin.Width / 2, -catwin.Height / 2);
				Hud.DrawSprite(batch, fakeCatSprite, pos, Color.White, fakeCatScale, fakeCatRotation);
			}
		}
		//---------------------------------------------------------------------
		//	Update Routines
		//---------------------------------------------------------------------
		void Update_Start(float dt)
		{
		}
		/// <summary>
		/// Ends the fight: removes the wall, every object except the player and every effect, sets
		/// off the final blasts, freezes the player, adds 50000 points and schedules the ending
		/// sequence.
		/// </summary>
		void Finish()
		{
			thunder.Remove();
			foreach (GameObject obj in game.ActiveObjects)
			{
				if (!(obj is Player))
				{
					game.RemoveObject(obj);
				}
			}
			foreach (Explosive.Effects.Effect fx in game.ActiveEffects)
			{
				game.RemoveEffect(fx);
			}

			// One blast at the boss centre with 12 as its size argument and four with 3 at offsets
			// of (±4, ±4) around it.
			game.AddObject(new BigBombExplosion(game, null, boss.Centre, 12f, 0, null));
			game.AddObject(new BigBombExplosion(game, null, boss.Centre + new Vector2(-4, 4), 3f, 0, null));
			game.AddObject(new BigBombExplosion(game, null, boss.Centre + new Vector2( 4, 4), 3f, 0, null));
			game.AddObject(new BigBombExplosion(game, null, boss.Centre + new Vector2(-4,-4), 3f, 0, null));
			game.AddObject(new BigBombExplosion(game, null, boss.Centre + new Vector2( 4,-4), 3f, 0, null));
			game.Map.Shake(Vector2.UnitY, 2.0f);
			game.Player.CanMove = false;
			game.Player.CanJump = false;
			game.Player.CanShoot = false;
			game.Player.Score += 50000;

			if (game.Player.GetMainAnimation().IsFlipped())
			{
				game.Player.FlipSprite(true);
			}

			// Event times traced: six random explosions at 0.5, 0.75, 1.0, 1.25, 1.5 and 1.75 s,
			// leaving t = 2.0; then stars at 2.5 s, the trophy at 4.0 s and the cleanup at 8.0 s.
			evtList = new EventScheduler();
			float t = 0.5f;
			for (int i = 0; i < 6; i++)
			{
				evtList.Add(t, RndExplosion);
				t += 0.25f;
			}
			evtList.Add(t + 0.5f, ShowStars);
			evtList.Add(t + 2f, EvtShowWinnest);
			evtList.Add(t + 6f, EvtClean);

			game.Player.CompleteGame();
		}
		void Update_Base(float dt)
		{
			#region Temporal shortcut
			// Pressing W sets the boss health to zero, so the kill check just below ends the fight
			// on this same frame.
			if (game.KeyPressedOnce(Keys.W))
			{
				boss.Health = 0;
			}
			#endregion
			// Finish runs once, because UpdateFunc switches to Update_End and Update_Base is not
			// called again. The rest of this frame is skipped, so no attack follows the kill.
			if (boss.Health <= 0)
			{
				showResults = true;
				timer = 6.0f;
				UpdateFunc = Update_End;
				Finish();
				return;
			}
			// Enforces the wall: a player past x = 15 is put back on it and knocked away with
			// velocity (-10, 10).
			if (game.Player.Centre.X > 15)
			{
				game.Player.Centre = new Vector2(15, game.Player.Centre.Y);
				game.Player.Velocity = new Vector2(-10, 10);
			}

			CheckHugeBomb();
			if (bomb != null)
			{
				// Once the huge bomb's Y drops below 2, it is fused for 0.6 s and triggered, and
				// the reference is cleared so the attack timer can run again.
				if (bomb.Centre.Y < 2)
				{
					bomb.FuseTime = 0.6f;
					bomb.Trigger(null);
					bomb = null;
				}
			}
			else
			{
				// Counts down only while no huge bomb is tracked. For example, with SpawnTime 2
				// and dt 0.5, Attack runs on the fourth frame.
				spawnTime -= dt;
				if (spawnTime <= 0)
				{
					Attack();
				}				
			}
			// Player bombs that cross x = 15 explode at once, so the boss can't be hit from its
			// own side of the wall.
			CheckPlayerBomb();
		}
		/// <summary>
		/// Clears the bomb reference once no BigBombMega is active, for example after it has
		/// exploded some other way, so the attack timer does not stay paused.
		/// </summary>
		void CheckHugeBomb()
		{
			bool found = false;

			foreach (GameObject g in game.ActiveObjects)
			{
				if (g is BigBombMega)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				bomb = null;
			}
		}
		void CheckPlayerBomb()
		{
			foreach (GameObject g in game.ActiveObjects)
			{
				if (g is Bomb)
				{
					Bomb bb = g as Bomb;
					if (bb.Centre.X > 15)
					{
						bb.Explode();
					}
				}
			}
		}

		void Attack()
		{
			// Thresholds split the random value: above 0.6 huge bomb, above 0.4 flamer fireballs,
			// above 0.3 rockets, above 0.2 red drake balls, otherwise a monster. For example, 0.35
			// picks rockets.
			float rnd = Utils.FRnd();
			if (rnd > 0.6f)
			{
				ShootHugeBomb();
			}
			else if (rnd > 0.4f)
			{
				ShootFlamerFireballs();
			}
			else if (rnd > 0.3f)
			{
				ShootRockets();
			}
			else if (rnd > 0.2f)
			{
				ShootRedDrakeFireballs();
			}
			else
			{
				ShootMonster();
			}
			// Resets the delay to the next attack after each attack.
			spawnTime = SpawnTime;
			boss.SetAttackAnim();
		}


		private float DragSpeed = 25;
		void Update_Drag(float dt)
		{
			// Target is the world point under the screen centre, moved 5 units along Y.
			Vector2 destination = game.Map.GetWorldCoords(Video.GetVirtualCoords(new Vector2(game.GraphicsDevice.Viewport.Width/2,game.GraphicsDevice.Viewport.Height/2))) + new Vector2(0,5);

			Vector2 delta = destination - fakeCatPos;

			// Snaps to the target when it is within one frame's step (DragSpeed * dt) instead of
			// overshooting, then starts the spiral.
			if (delta.Length() < DragSpeed * dt)
			{
				fakeCatPos = destination;
				UpdateFunc = Update_Twist;
				return;
			}

			fakeCatPos += Utils.SafeNormalize(delta) * (DragSpeed * dt);
		}


		private float twistRadius=MaxTwistRadius;
		private float twistAngle=(float)Math.PI * 0.5f;
		private float fakeCatScale=1.0f;
		void Update_Twist(float dt)
		{
			// The sprite circles the screen centre while the radius shrinks by 2.5 per second, so
			// it reaches the centre after 2 s from the starting radius of 5; the angle falls by 10
			// rad/s and the scale follows radius / 5.
			Vector2 center = game.Map.GetWorldCoords(Video.GetVirtualCoords(new Vector2(game.GraphicsDevice.Viewport.Width / 2, game.GraphicsDevice.Viewport.Height / 2)));
			fakeCatPos =center + new Vector2((float)Math.Cos(twistAngle) * twistRadius, (float)Math.Sin(twistAngle)*twistRadius);

			twistAngle -= 10f * dt;
			twistRadius -= 2.5f*dt;
			if (twistRadius <= 0)
			{
				UpdateFunc = Update_Leave;
			}
			fakeCatScale = twistRadius / MaxTwistRadius;
			fakeCatRotation += TwistRotation*dt;
		}

		void Update_Leave(float dt)
		{			
			// Leaves the boss phase by switching the game to the outro.
			game.SetGamePhase(new OuttroCartoon(game));
		}
		//---------------------------------------------------------------------
		//	RndExplosion
		//---------------------------------------------------------------------
		void RndExplosion()
		{
			// Places eight blasts at random angles on one circle around the boss, with a radius
			// drawn between 4 and 6 for each call.
			float r = Utils.FRnd(4, 6);
			for (int i = 0; i < 8; i++)
			{
				double a=Utils.FRnd((float)Math.PI*2);
				game.AddObject(new BigBombExplosion(game, null, boss.Centre + new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r)), 3f, 0, null));
			}
		}
		//---------------------------------------------------------------------
		//	ShowStars
		//---------------------------------------------------------------------
		void ShowStars()
		{
			// Star bursts at the boss, below the player and above bhCentre.
			game.AddEffect(new StarBursts(game, boss.Centre, 10, 25, Stars.Theme.Flash, 4f));
			game.AddEffect(new StarBursts(game, game.Player.Centre + new Vector2(0, 4), 10, 25, Stars.Theme.Flash, 4f));
			game.AddEffect(new StarBursts(game,bhCentre + new Vector2(0,-6), 10, 25, Stars.Theme.Flash, 4f));
		}
		//---------------------------------------------------------------------
		//	ShowWinnest
		//---------------------------------------------------------------------
		void EvtShowWinnest()
		{
			showWinnest = true;
			// Swaps the real player for a drawn sprite at the player's position, so DrawHud now
			// shows the cat sprite with the trophy.
			game.RemoveObject(game.Player);
			fakeCatSprite = catwin;
			fakeCatPos = game.Player.Centre;
			game.PlaySong(game.GameSong);
		}
		//---------------------------------------------------------------------
		//	EvtClean
		//---------------------------------------------------------------------
		void EvtClean()
		{
			// Hides the trophy, empties the map's segments and elements, and switches to the
			// outgoing sprite that Update_Drag moves.
			showWinnest = false;
			game.Player.PuppetMode = true;
			game.Map.segments.Clear();
			game.Map.elements.Clear();

			UpdateFunc = Update_Drag;			
			fakeCatSprite = catout;
		}
		void Update_End(float dt)
		{
			// Advances the ending schedule; the Evt* methods it fires change UpdateFunc away from
			// here.
			evtList.Update(dt);
		}
		//---------------------------------------------------------------------
		//	Attacks
		//---------------------------------------------------------------------	
		void AddHugeBomb()
		{
			// Huge bomb with a 1.5 s fuse, no bonuses and no combos.
			bomb = new BigBombMega(game, SpawnPos, dirs[Utils.Rnd(dirs.Length)] * 25f, 1f);
			bomb.FuseTime = 1.5f;
			bomb.NeutralTime = 0.1f;
			bomb.SpawnBonuses = false;
			bomb.AllowCombos = false;
			game.AddObject(bomb);
		}
		void ShootHugeBomb()
		{
			// The huge bomb always starts from the fixed SpawnPos; the other attacks use random
			// spawn points.
			BigSpawn spawn = new BigSpawn(game, SpawnPos,12,15, 0.1f, 1, 0.5f);
			spawn.SparksScale = 0.5f;
			spawn.OnBubbleFull = AddHugeBomb;
			game.AddEffect(spawn);
		}
		void ShootFlamerFireballs()
		{
			tmpSpawnPos = GetRndSpawn();
			BigSpawn spawn = new BigSpawn(game, tmpSpawnPos, 12, 15, 0.1f, 1, 0.5f);
			spawn.SparksScale = 0.5f;
			spawn.OnBubbleFull = SpawnFireBalls;
			game.AddEffect(spawn);
		}
		void SpawnFireBalls()
		{
			Vector2 pos = tmpSpawnPos;			
			// Centre fireball aimed at the player's centre; the four others are spread at ±π/12
			// and ±π/6 around its angle, rebuilt as (sin a, cos a).
			Vector2 dir = Vector2.Normalize(game.Player.Centre - pos);
			float speed = 15;
			game.AddObject(new FlamerFireBall(game, pos, dir * speed));

			//Spawn 2 up+2 down fireballs
			float range = MathHelper.Pi/12.0f;
			float a = Utils.GetRotationFromVector2(dir);
			float a0 = a + range;
			float a1 = a - range;
			Vector2 dir0 = new Vector2((float)Math.Sin(a0), (float)Math.Cos(a0));
			Vector2 dir1 = new Vector2((float)Math.Sin(a1), (float)Math.Cos(a1));
			game.AddObject(new FlamerFireBall(game, pos, dir0 * speed));
			game.AddObject(new FlamerFireBall(game, pos, dir1 * speed));

			float a2 = a + range * 2;
			float a3 = a - range * 2;
			Vector2 dir2 = new Vector2((float)Math.Sin(a2), (float)Math.Cos(a2));
			Vector2 dir3 = new Vector2((float)Math.Sin(a3), (float)Math.Cos(a3));
			game.AddObject(new FlamerFireBall(game, pos, dir2*speed));
			game.AddObject(new FlamerFireBall(game, pos, dir3*speed));
		}		


		void SpawnRockets()
		{			
			Vector2 pos = tmpSpawnPos;
			Vector2 pos1 = tmpSpawnPos1;
			
			// Both rockets fly toward negative X and expire after 5.
			Rocket r = new Rocket(game, pos, -Vector2.UnitX);
			r.LifeTime = 5;
			game.AddObject(r);

			Rocket r1 = new Rocket(game, pos1, -Vector2.UnitX);
			r1.LifeTime = 5;
			game.AddObject(r1);
			
		}
		void ShootRockets()
		{
			tmpSpawnPos = GetRndSpawn();
			tmpSpawnPos1 = GetRndSpawn();
			BigSpawn spawn = new BigSpawn(game, tmpSpawnPos, 12, 15, 0.1f, 1, 0.5f);
			spawn.SparksScale = 0.5f;
			game.AddEffect(spawn);
			BigSpawn spawn1 = new BigSpawn(game, tmpSpawnPos1, 12, 15, 0.1f, 1, 0.5f);
			spawn1.SparksScale = 0.5f;
			game.AddEffect(spawn1);
			// Only the first bubble has a callback, and it launches both rockets at once from the
			// two stored positions.
			spawn.OnBubbleFull = SpawnRockets;
		}

		Monster GetRndMonster(Vector2 pos)
		{
			// Cases 0–3 cover the four kinds; any other value falls back to a Flamer.
			int r = Utils.Rnd(4);
			switch (r)
			{
				case 0:
					return new Flamer(game,pos);
				case 1:
					return new Drake(game,pos);
				case 2:
					return new Volcano(game,pos);
				case 3:
					return new BomberTuff(game,pos);
				default:
					return new Flamer(game,pos);
			}
		}
		void SpawnMonster()
		{
			Vector2 pos = tmpSpawnPos;
			Monster m = GetRndMonster(pos);
			// Summoned monsters die in one hit, drop nothing, don't regenerate and expire after
			// 10, so the arena does not fill up.
			m.Velocity = new Vector2(-10, 5);
			m.ReleaseBonuses = false;
			m.ReleaseBigBomb = false;
			m.Health = 1;
			m.FlipSprite(true);
			m.LifeTime = 10;
			m.RegenerateHealth = false;
			game.AddObject(m);
		}
		void ShootMonster()
		{
			tmpSpawnPos = GetRndSpawn();
			BigSpawn spawn = new BigSpawn(game, tmpSpawnPos, 12, 15, 0.1f, 1, 0.5f);
			spawn.SparksScale = 0.5f;
			spawn.OnBubbleFull = SpawnMonster;
			game.AddEffect(spawn);
		}
		void ShootRedDrakeFireballs()
		{
			tmpSpawnPos = GetRndSpawn();
			tmpSpawnPos1 = GetRndSpawn();
			BigSpawn spawn = new BigSpawn(game, tmpSpawnPos, 12, 15, 0.1f, 1, 0.5f);
			spawn.SparksScale = 0.5f;			
			game.AddEffect(spawn);

			BigSpawn spawn1 = new BigSpawn(game, tmpSpawnPos1, 12, 15, 0.1f, 1, 0.5f);
			spawn1.SparksScale = 0.5f;			
			game.AddEffect(spawn1);
			spawn.OnBubbleFull = SpawnRedDrakeFireballs;
		}
		void SpawnRedDrakeFireballs()
		{
			// Both balls share the direction (-2, 1) normalized.
			game.AddObject(new RedDrakeBall(game, tmpSpawnPos, Vector2.Normalize(new Vector2(-2, 1))));
			game.AddObject(new RedDrakeBall(game, tmpSpawnPos1, Vector2.Normalize(new Vector2(-2, 1))));
		}

		private Vector2 GetRndSpawn()
		{
			return new Vector2(Utils.FRnd(SpawnMinX, SpawnMaxX), Utils.FRnd(SpawnMinY, SpawnMaxY));
		}
		public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
		{			
			// Textures for the ending sprites and trophy; they are static, so one load serves
			// every GameBoss5 instance.
			winnest = content.Load<Texture2D>("Images/Hud/Winnest");
			catwin = content.Load<Texture2D>("Images/Player/catwin");
			catout = content.Load<Texture2D>("Images/Player/catout");
		}
	}
}
