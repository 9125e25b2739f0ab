/*
 * Drives a big bomb blast on top of the base explosion. It adds its own sound cue and keeps a
 * singly linked chain of combo notifiers, built up through SetNextCombo. Each update it spawns
 * cartoon blobs as the radius grows. It launches a ring of 20 fireballs on its first update and a
 * ring of 15 on any update where the base timer is at or below zero. When the base collision pass
 * reports kills, SpawnBonuses turns the kill count and the chain length into gems, a possible
 * power-up and an on-screen combo. Fireball is a sprite that flies from the centre to a ring point
 * and shrinks on the way.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Explosive.Effects;


namespace Explosive {
    class BigBombExplosion : BasicExplosion {
        private ComboNotifier Combo;
        private ComboNotifier _currentCombo;

        /// <summary>
        /// Appends p to the tail of the combo chain. The first call makes p the head, stored in
        /// Combo; later calls link p after the previous tail. _currentCombo is set to the last
        /// notifier added on every call. p's own Next is left as it is.
        /// </summary>
        public void SetNextCombo(ComboNotifier p) {
            if (_currentCombo!=null)
                _currentCombo.Next = p;
            else
                Combo = p;

            _currentCombo = p;
        }

        public int Multiplier = 1;

        /// <summary>
        /// This is a separate flag from the base class's private one of the same name, and it gates
        /// the first fireball ring here.
        /// </summary>
        private bool firstUpdate = true;

        private bool ballsFired = false;

        public BigBombExplosion(Game1 g, GameObject bomb, Vector2 origin, float rad, int damage = 0, Monsters.Monster hit = null)
            : base(g, bomb, origin, rad, damage, hit) {
            // The base constructor has already run and created explSnd, so this single cue is the
            // one the base PlayExplosionSound picks on the first update.
            explSnd.Add(al.soundBank.GetCue("bomb1"));

            AllowRocketJump = false;
            // Map noise is raised only for a blast with damage. A BigBomb source can turn it off
            // through AllowCombos; any other source leaves it on.
            bool allowCombos = true;
            if (bomb is BigBomb)
                allowCombos = (bomb as BigBomb).AllowCombos;
            if (damage > 0 && allowCombos)
                al.Map.AddBigBombNoise(Centre);
        }

        private void SpawnFireballs(int nballs) {
            // Fireballs are spaced evenly over a full turn: with 20 balls the step is 2π/20 ≈
            // 0.314 rad, or 18 degrees.
            float angle = 0f, delta = (float)((2 * Math.PI) / nballs);
            for (int i = 0; i < nballs; i++) {
                Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                Vector2 fireballPos = Centre + dir * Radius;

                Vector2 outintersect = Vector2.Zero;
                // fireballPos is passed by ref to the wall check; on a hit it is pulled half a
                // unit back toward the centre along dir, so the ball stops short of the wall.
                if (al.Map.CheckSegment(Centre, fireballPos, ref fireballPos, ref outintersect))
                    fireballPos -= dir * 0.5f;

                angle += delta;

                al.AddObject(new Fireball(al, fireballTexture, Centre, fireballPos));
            }
        }

        public override void Update(float dt) {
            base.Update(dt);

            if (newBlobTime >= SpawnBlobDelay) {
                // Spawns one blob batch for each whole SpawnBlobDelay elapsed and keeps the
                // remainder: 0.07 s accumulated gives n = 2 batches and carries 0.01 s. Each batch
                // holds ten blobs per unit of current radius.
                for (int i = 0, n = (int)(newBlobTime / SpawnBlobDelay); i < n; ++i) {
                    SpawnBlob((int)(10f * currentRadius), currentRadius);
                    newBlobTime -= SpawnBlobDelay;
                }
            }

            // The flag is still true on the first call because it is cleared only at the end of
            // Update.
            if (firstUpdate) SpawnFireballs(20);

            if (time <= 0) SpawnFireballs(15);

            firstUpdate = false;
        }

        //spawns gems, possibly a perk, and shows the combo
        public override void SpawnBonuses(int hitMonstersCount) {
            // A BigBomb flagged not to spawn gems forces the count to zero, which also skips the
            // power-up roll and the combo display below.
            if (bombObject is BigBomb && !(bombObject as BigBomb).HasToSpawnGems)
                hitMonstersCount = 0;

            if (hitMonstersCount < 1) return;

            //the more monsters hit, the more gems fly towards the player!
            al.bonusManager.SpawnGems(Centre, BonusManager.GetMultiKillCount(hitMonstersCount));

            //spawn a perk?
            float r = Utils.FRnd();
            int comboCount = 0;
            for (ComboNotifier n = Combo; n != null; n = n.Next)
                comboCount++;
            // The power-up spawns when r exceeds 1 − (hits + 1.5 × chain length) / 6. With 2 hits
            // and 1 notifier the threshold is 1 − 3.5/6 ≈ 0.42. Once the weighted sum reaches 6,
            // the threshold is zero or below.
            if (r > 1 - (hitMonstersCount + comboCount *1.5f) / 6)
                al.bonusManager.SpawnRandomPowerup(Centre);

            //increase combo gems spawned
            if (Combo != null) {
                // Each notifier gets the full extraGemsCount summed by the base collision pass,
                // not a share of it.
                for (ComboNotifier n = Combo; n != null; n = n.Next)
                    n.GemsCount = extraGemsCount;

                //show the combo
                al.AddEffect(Combo);
            }
        }
        #region Fireball
        /// <summary>
        /// Flies at 12 units per second from the centre toward endPoint and removes itself once it
        /// has covered the start-to-end distance.
        /// </summary>
        class Fireball : GameObject {
            float distance;
            Vector2 startPoint;
            public Fireball(Game1 g, Texture2D tex, Vector2 centre, Vector2 endPoint)
                : base(g, tex) {
                this.Centre = centre;
                startPoint = centre;
                // A zero-length path would make Normalize return NaN, so the velocity falls back
                // to unit X.
                if (endPoint != centre)
                    Velocity = Vector2.Normalize(endPoint - centre) * 12f;
                else
                    Velocity = Vector2.UnitX;

                distance = Vector2.Distance(endPoint, centre);


                // Frames are square, tex.Height on a side, and laid out across the texture width,
                // so the frame count is width / height.
                PixWidth = tex.Height;
                PixHeight = tex.Height;

                Animation anim = new Animation(tex, new Rectangle(0, 0, tex.Height, tex.Height));
                int framesCount = tex.Width / tex.Height;
                anim.AddSimpleSequence(framesCount, 0.05f);

                SetMainAnimation(anim);
                anim.RotationSpeed = 20;
            }

            public override void Update(float dt) {
                base.Update(dt);

                Centre += Velocity * dt;

                if (Vector2.Distance(Centre, startPoint) >= distance)
                    al.RemoveObject(this);

                // Scale falls linearly from 2 at the start to 0.5 at the full distance: halfway it
                // is 2 − 0.5 × 1.5 = 1.25.
                Scale = 2 - Vector2.Distance(Centre, startPoint) / distance * 1.5f;
            }
        }
        #endregion
    }
}
