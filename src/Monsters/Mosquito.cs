/*
 * A flying monster that drifts sideways while bobbing vertically around the Y it spawned at, and
 * bounces off map geometry. Each Update moves it by Speed times heading horizontally and by speedY
 * vertically, then asks the map for a free position. A mostly vertical correction reverses speedY;
 * a mostly horizontal one reverses heading and cuts Speed to a quarter of MaxSpeedX. Bombs
 * striking from the larger-Y side are swapped for a purple bomb instead of going to the base
 * handler. Load must run before construction, because the constructor reads the shared texture.
 */
#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Explosive.Monsters
{
	//*************************************************************************
	class Mosquito : Explosive.Monsters.Monster
	{
		public const float MinAttackDelay = 1.00f;			// minimum time between a monster's attacks
		public const float MaxAttackDelay = 2.50f;			// maximum time between a monster's attacks
		public const float ContactRadius = 0.5f;				// monster melee radius
		public const float MoveTime = 0.7f;						// how long the monster spends (average) choosing a destination

		protected static Texture2D _texture;

		private Vector2 startPos;

		private float speedY;
		private float InitialSpeedY;

		private float AccelerationX = 5.0f;
		private float MaxSpeedX;
		private float DecelerationY;
		private float heading = 1.0f;
		private float amplitude = 1.2f;

		private Animation idleAnim;
		private Animation movingAnim;
		private Animation attackAnim;

		private float currentSpeed;
		private float topSpeed;
		private float accel;
		private bool slowingDown;

        private float phase;
        private float phaseSpeed;

		//*************************************************************************
		public Mosquito(Game1 g, Vector2 pos) : base(g, _texture)
		{
			Centre = pos;

            int csize;

            csize = _texture.Height;

            idleAnim = new Animation(_texture,
                                        new Rectangle(0, 0, csize, csize),
                                        Animation.Flags.Loop | Animation.Flags.Bounce);

            // Two square frames from the texture, played back and forth in a loop.
            idleAnim.AddSimpleSequence(2, 0.03f);
            
            SetMainAnimation(idleAnim);

            // rolling
            animRolling = new Animation(idleAnim, Animation.Flags.Loop);
            animRolling.AddFrame(2, 0.1f);

            // default heading is up or down
            velocity = Vector2.Normalize(new Vector2(0.8f * (Utils.FRnd() > 0.5f ? -1 : 1), 1.0f * (Utils.FRnd() > 0.5f ? -1 : 1)));
            
            // The top horizontal speed is a random variant of 6 (spread argument 0.2). Speed
            // starts at 0, so the mosquito builds up to it.
            MaxSpeedX = Utils.GetRndVariant(6.0f, 0.2f);
			Speed = 0.0f;
			
            // y attr
			InitialSpeedY = Utils.GetRndVariant(8.5f, 0.1f);
			// Vertical speed starts at InitialSpeedY with a random sign. With DecelerationY at 20,
			// swinging from +8.5 to -8.5 takes 17 / 20 = 0.85 s.
			speedY = Utils.FRnd() > 0.5f ? -InitialSpeedY : InitialSpeedY;

			DecelerationY = 20.0f;

			currentSpeed = Speed;
			topSpeed = currentSpeed;
			accel = Speed;

			startPos = pos;

            phaseSpeed = 7.0f + Utils.FRnd(-1.0f, 1.0f);
            
            // start direction
            heading = Utils.RandomDir();
		}

		//*************************************************************************
		public static void Load(ContentManager content)
		{
			_texture = content.Load<Texture2D>("Images/Monsters/MosquitoNew");
		}
    
		//*************************************************************************
		public override bool OnBombCollision(Bomb b)
		{
			// bomb hits from beneath
			if (b.Centre != Centre)
			{
				// Coincident centres are skipped, which avoids normalizing a zero vector.
				// Otherwise, a negative Y in the direction from bomb to mosquito means the bomb
				// has the larger Y.
				if (Vector2.Normalize(Centre - b.Centre).Y < 0.0f)
				{
					// swap the bomb for a purple bomb
					al.RemoveObject(b);
					// The replacement bomb keeps the old bomb's position and launches at speed 25
					// along (x, 1), with x random between -0.6 and 0.6, so it heads toward larger
					// Y. The method then returns false without calling the base handler.
					PurpleBomb bb = new PurpleBomb(al, b.Centre, Vector2.Normalize(new Vector2(Utils.FRnd(-0.6f, 0.6f), 1.0f)) * 25f, 1);
					al.AddObject(bb);
                    return false;
				}
			}

			return base.OnBombCollision(b);
		}

		//*************************************************************************
		public override void Update(float dt)
		{
			base.Update(dt);
			// A dying mosquito still runs the base update but no longer moves.
			if (Dying) return;

			// sine wave
			Centre = new Vector2(Centre.X + Speed * heading * dt, Centre.Y + speedY * dt);

			// Any difference between np and Centre is treated below as a push out of geometry, and
			// its direction picks the bounce.
			Vector2 np = al.Map.GetFreePosition(Centre, 0.5f);

            // calculate y speed
			if (np.Y > startPos.Y)
			{
				if (speedY > -InitialSpeedY)
				{
					speedY -= DecelerationY * dt;
				}
			}
			else
			{
				if (speedY < InitialSpeedY)
				{
					speedY += DecelerationY * dt;
				}
			}

			// speed x
			if (Speed < MaxSpeedX)
			{
				// Speed accelerates at 5 per second and clamps at MaxSpeedX. For example, it goes
				// from 0 to 6 in 1.2 s, or from 1.5 to 6 in 0.9 s after a wall bounce.
				Speed += AccelerationX * dt;
				if (Speed > MaxSpeedX)
				{
					Speed = MaxSpeedX;
				}
			}

			if (np != Centre)
			{
				Vector2 norm = Vector2.Normalize(np - Centre);
				
				Centre = np;

				// 0.707 is cos 45°, so a push more than 45° from horizontal counts as hitting a
				// floor or ceiling.
				if (Math.Abs(norm.Y) > 0.707f)
				{
					speedY = -speedY;
				}
				else
				{
					heading = -heading;
					Speed = MaxSpeedX / 4;
				}
			}

            // flip according to heading
            FlipSprite(heading < 0);
        }


		//*************************************************************************
		public override void OnKill(GameObject killer)
		{
			base.OnKill(killer);
		}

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

		//*************************************************************************
		public static Texture2D MainTexture
		{
			get { return _texture; }
		}
    }
}
