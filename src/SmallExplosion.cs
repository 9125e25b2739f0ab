/*
 * Drives a regular bomb blast: it gives the base four explosion cues to pick from. Each update it
 * spawns cartoon blobs as the radius grows. On the first update it scatters a random number of
 * debris bits. After the base timer runs out, it adds a final damage-scaled blob burst and a
 * single ring of widening waves. A Wave flies from the centre toward a point on the blast radius
 * and grows from almost nothing to full size over a quarter second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Explosive.Effects;

namespace Explosive
{
    class SmallExplosion : BasicExplosion
    {
        private const int BitsCount = 8;

        private bool secondWave = false;

        /// <summary>
        /// This is a separate flag from the base class's private one of the same name.
        /// </summary>
        private bool firstUpdate = true;

        public SmallExplosion(Game1 g, GameObject bomb, Vector2 origin, float rad, int damage, Explosive.Monsters.Monster hit = null)
            : base(g, bomb, origin, rad, damage, hit) {
                explSnd.Add(al.soundBank.GetCue("BombExplosion"));
                explSnd.Add(al.soundBank.GetCue("BombExplosion1"));
                explSnd.Add(al.soundBank.GetCue("BombExplosion2"));
                explSnd.Add(al.soundBank.GetCue("BombExplosion3"));
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (newBlobTime >= SpawnBlobDelay)
            {
                // One blob batch is spawned per whole SpawnBlobDelay elapsed: 0.07 s gives 2
                // batches and keeps 0.01 s.
                for (int i = 0, n = (int)(newBlobTime / SpawnBlobDelay); i < n; ++i)
                {
                    SpawnBlob((int)(10f * currentRadius), currentRadius);
                    newBlobTime -= SpawnBlobDelay;
                }
            }

            // The final burst scales with damage: damage 2 gives 10 + 5·2 = 20 blobs. It runs on
            // every update where time <= 0.
            if (time <= 0) SpawnBlob(10 + 5 * damageLevel, currentRadius);

            // The number of bits comes from Utils.Rnd(BitsCount).
            if (firstUpdate) SpawnBits(Utils.Rnd(BitsCount));

            // secondWave makes the waves spawn once, on the first update where time is strictly
            // below zero.
            if (!secondWave && time < 0) {
                secondWave = true;
                SpawnWaves(7);
            }

            firstUpdate = false;
        }

        //creates number of split bit objects
        private void SpawnBits(int count)
        {
            for (int i = 0; i < count; i++)
                al.AddObject(new ExplosionBit(al, Centre));
        }

        //spawns directional widening waves
        private void SpawnWaves(int count) {
            // The wave count scales with the radius and truncates: 7 × 1.5 = 10.5 gives 10 waves.
            // A radius below 1/7 gives zero, and the loop does nothing.
            count = (int)(count * Radius);

            float angle = 0f, delta = (float)((2 * Math.PI) / count);
            for (int i = 0; i < count; i++)
            {
                Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                Vector2 wavePos = Centre + dir * Radius;

                Vector2 outintersect = Vector2.Zero;
                // wavePos is passed by ref to the wall check; on a hit it is pulled half a unit
                // back toward the centre.
                if (al.Map.CheckSegment(Centre, wavePos, ref wavePos, ref outintersect))
                    wavePos -= dir * 0.5f;

                angle += delta;

                // Radius is passed as speedMul, so the wave speed is 4 × Radius: a radius of 1.5
                // gives 6 units per second.
                al.AddObject(new Wave(al, waveTexture, Centre, wavePos, Radius));
            }
        }

        //a widening wave
        class Wave : GameObject
        {
            Vector2 startPoint;
            float distance;
            float lifeTime = MaxLifeTime;
            const float Speed = 4f;
            const float MaxLifeTime = 0.25f;
            public Wave(Game1 g, Texture2D tex, Vector2 centre, Vector2 endPoint, float speedMul)
                : base(g, tex)
            {
                this.Centre = centre;
                startPoint = centre;
                if (endPoint != centre)
                    Velocity = Vector2.Normalize(endPoint - centre) * Speed * speedMul;
                else
                    Velocity = Vector2.UnitX;

                distance = Vector2.Distance(endPoint, centre);


                PixWidth = tex.Height;
                PixHeight = tex.Height;

                Animation anim = new Animation(tex, new Rectangle(0, 0, tex.Height, tex.Height), Animation.Flags.Loop);
                int framesCount = tex.Width / tex.Height;
                anim.AddSimpleSequence(framesCount, 0.5f);

                SetMainAnimation(anim);

                // The sprite is turned to face from the centre toward endPoint.
                anim.Rotation = Utils.GetRotationFromVector2(Vector2.Normalize( endPoint - this.Centre ));

                ScaleSprite(0.01f);
            }

            public override void Update(float dt)
            {
                base.Update(dt);

                Centre += Velocity * dt;
                lifeTime = Utils.SubToZero(lifeTime, dt);

                // Scale rises from 0 toward 1 as lifeTime drains: with 0.1 s of 0.25 left, the
                // scale is 1 − 0.4 = 0.6.
                ScaleSprite(1f - lifeTime/MaxLifeTime);

                // Removal depends on the distance travelled, not on lifeTime.
                if (Vector2.Distance(Centre, startPoint) >= distance)
                    al.RemoveObject(this);
            }
        }
    }
}
