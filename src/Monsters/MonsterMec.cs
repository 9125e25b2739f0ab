/*
 * Base for the armoured monsters: each starts with 3 health, takes no damage from hits under 3,
 * and releases 5 gems. When it dies, SpawnBonuses ignores the killer and the release flags and
 * drops one big bomb plus the gems. Every fifth non-lethal hit also drops a big bomb. The helpers
 * fire fans of purple bullets, with a blob sound heard only near the player.
 */
using System;
using Microsoft.Xna.Framework;



namespace Explosive.Monsters
{
    internal abstract class MonsterMec : Monster
    {
        int spawnBombCount;

        public MonsterMec(Game1 g, Vector2 pos)
            : base(g)
        {
            Centre = pos;
            Health = 3;
            MaxHealth = 3;
            BasicBombDamage = false;
            ReleaseGemsCount = 5;
        }

        public void PlayBlobSound(Vector2 pos)
        {
            if (Vector2.Distance(pos, this.al.Player.Centre) < 15.0f)
            {
                this.al.PlaySound("blob");
            }
        }

        protected void ShootBulletFan(Vector2 pos, Vector2 dir, int count, float spread, float speed)
        {
            PlayBlobSound(pos);

            this.al.AddObject(new PurpleBullet(this.al, pos, dir * speed));
            float ang = Utils.GetRotationFromVector2(dir);
            // One bullet goes straight along dir, then count/2 mirrored pairs at growing offsets;
            // count 5 with spread 0.3 gives offsets 0, ±0.3 and ±0.6, and count 4 gives the same
            // five bullets.
            int step = count / 2;
            float angStep = 0.0f;
            for (int i = 0; i < step; i++)
            {
                angStep += spread;
                float a = ang + angStep;
                float a2 = ang - angStep;
                Vector2 v = new Vector2((float)Math.Sin(a), (float)Math.Cos(a));
                Vector2 v2 = new Vector2((float)Math.Sin(a2), (float)Math.Cos(a2));
                this.al.AddObject(new PurpleBullet(this.al, pos, v * speed));
                this.al.AddObject(new PurpleBullet(this.al, pos, v2 * speed));
            }
        }

        public override void SpawnBonuses(GameObject killer)
        {
            this.al.AddObject(new BigBomb(this.al, Centre, Velocity + new Vector2(0, 10), 1f));
            this.al.bonusManager.SpawnGems(Centre, ReleaseGemsCount);
        }

        public override void OnHit(GameObject attacker)
        {
            base.OnHit(attacker);
            // Hits zeroed because BasicBombDamage is false still reach OnHit, so weak bombs also
            // count toward the fifth-hit bomb.
            spawnBombCount++;
            if (spawnBombCount == 5)
            {
                spawnBombCount = 0;
                Vector2 v = Velocity;
                v.Y = 15;
                this.al.AddObject(new BigBomb(this.al, Centre, v, 1.0f));
            }
        }
    }
}
