/*
 * Spawns monsters at one fixed map point after a delay, playing a spawn animation first. Reset or
 * Spawn arms the timer, Update plays the animation when it runs out, and the animation's end
 * creates the monster from monsterId through the map and links it back to this generator.
 * PlaySpawnAnim instead takes an existing monster off the map and adds it back when the quick
 * animation ends, with a sparkle bubble on the next Update. The static texture must be loaded
 * before any generator is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Explosive.Effects;

namespace Explosive.Monsters
{
	//-------------------------------------------------
	//	MonsterGenerator
	//-------------------------------------------------	
	public class MonsterGenerator
	{
		/// <summary>
		/// Base respawn delay in the same units as dt; Reset spreads it by ±6000, giving
		/// 24000–36000.
		/// </summary>
		const float RespawnDelay = 30000f;
		static Texture2D _texture = null;		
		float timer = RespawnDelay;
		private Vector2 Centre;
		private Game1 game;
		private string monsterId;
		private float direction;
		private bool newMonster = false;
		private Animation spawnAnim;
		private Animation quickSpawnAnim;
		private bool quickSpawn;
		private bool addSparkles = false;
		private Monster _definedMonster;

		#region Constructor
		///<summary>
        /// MonsterGenerator constructor
        ///</summary>
        public MonsterGenerator(Game1 g, string id, Vector2 p, float dir)
		{
			game = g;
			monsterId = id;
			Centre = p;
			direction = dir;

			// Frames are square, as tall as the strip. For example, a 256×32 texture yields 8
			// frames at 0.05 s each.
			int h =_texture.Height;
			spawnAnim = new Animation(_texture, new Rectangle(0, 0, h, h), Animation.Flags.None);
			spawnAnim.AddFrame(0, 0.1f);
			spawnAnim.AddFrame(1, 0.1f);
			spawnAnim.AddFrame(1, 0.1f);
			spawnAnim.AddFrame(2, 0.1f);
			spawnAnim.AddFrame(1, 0.1f);
			spawnAnim.AddFrame(3, 0.1f);
			spawnAnim.AddFrame(2, 0.1f);
			spawnAnim.AddFrame(3, 0.1f);
			// The normal spawn first flickers through eight frames of 0.1 s, then plays the full
			// strip; the quick version plays only the strip.
			spawnAnim.AddSimpleSequence(_texture.Width/h, 0.05f);		

			quickSpawnAnim = new Animation(_texture, new Rectangle(0, 0, h, h), Animation.Flags.None);
			quickSpawnAnim.AddSimpleSequence(_texture.Width / h, 0.05f);
		}
		#endregion
		///<summary>
        /// Update MonsterGenerator
        ///</summary>
        public void Update(float dt)
		{
			if (newMonster)
			{
				timer -= dt;
				if (timer <= 0)
				{
					newMonster = false;
					// Each request plays its animation once, and quickSpawn resets to false so the
					// next Reset uses the full animation.
					Animation anim = (quickSpawn) ? quickSpawnAnim : spawnAnim;
					AnimatedSpriteEffect s = new AnimatedSpriteEffect(game, anim, Centre);
					s.OnEnd = SpawnMonster;
					game.AddEffect(s);
					quickSpawn = false;
				}
			}
			// Adds one bubble sized to twice the stored monster's radius, or 2 if there is none,
			// only when the point is on screen; the flag clears either way.
			if (addSparkles)
			{
				if (game.Map.IsInView(Centre))
				{
					float r = 1.0f;
					if (_definedMonster != null)
					{
						r = _definedMonster.Radius;
					}
					BigSpawn bubble = new BigSpawn(game, Centre, 12, 15, 0.1f, r * 2, 0.7f);
					bubble.SparksScale = 0.6f;
					game.AddEffect(bubble);
				}
				addSparkles = false;
			}
		}
		///<summary>
        /// Reset monster generator with a randomized respawn delay
        ///</summary>
        public void Reset()
		{
			newMonster = true;
			timer = RespawnDelay + Utils.FRnd(-6000f, 6000f);
		}
		///<summary>
        ///Show fx and monster
        ///</summary>
        public void Spawn(bool quickSpawn)
		{
			newMonster = true;
			// A zero timer makes the next Update start the animation at once.
			timer = 0;
			this.quickSpawn = quickSpawn;
		}

		///<summary>
        /// Show fx and add defined monster
        ///</summary>
        public void PlaySpawnAnim(Monster m)
		{
			// The monster is off the map during the animation and comes back through
			// InsertDefinedMonster.
			game.RemoveObject(m);
			_definedMonster = m;
			AnimatedSpriteEffect s = new AnimatedSpriteEffect(game, quickSpawnAnim, Centre);
			s.OnEnd = InsertDefinedMonster;
			game.AddEffect(s);
			addSparkles = true;		
		}

        ///<summary>
        /// Add defined monster
        ///</summary>
        private void InsertDefinedMonster()
		{
			game.AddObject(_definedMonster);
			_definedMonster = null;
		}
		//------------------------------------------------------
		//	SpawnMonster
		//------------------------------------------------------
		void SpawnMonster()
		{
			// Relies on the map building a Monster for monsterId, since the cast result is used
			// without a check.
			GameObject m = game.Map.NewInstance(monsterId, Centre, direction);
			Monster mon=(m as Monster);
			mon.generator = this;
			mon.ReleaseBonuses = false;
			game.AddObject(m);
		}

		///<summary>
        /// Load resources
        ///</summary> 
        public static void Load(Microsoft.Xna.Framework.Content.ContentManager content)
		{
			_texture = content.Load<Texture2D>("Images/Monsters/SpawnBonus");
		}
	}
}
