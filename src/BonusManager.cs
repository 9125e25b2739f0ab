using System;

using Microsoft.Xna.Framework;

namespace Explosive
{
    /// <summary>
    /// Drops gems, fruits, power-ups and special gems. Every drop flies out in a fan centred on
    /// straight up, starting from a point pushed clear of the map.
    /// </summary>
    public class BonusManager
    {
        /// <summary>
        /// Speed of special gems: 16.8, each with a random variation of about 10%.
        /// </summary>
        private const float SpecialGemSpeed = 24.0f * 0.7f;
        private const float FreePositionRadius = 0.6f;

        private Game1 game;

        public BonusManager(Game1 g)
        {
            game = g;
        }

        /// <summary>
        /// The more monsters one blast kills, the more bonuses fly out: 1 for one monster, then
        /// n*n - n + 2, e.g. 2 monsters give 4, 3 give 8, 4 give 14.
        /// </summary>
        public static int GetMultiKillCount(int hitMonstersCount)
        {
            if (hitMonstersCount > 1)
                return hitMonstersCount * hitMonstersCount - hitMonstersCount + 2;
            return 1;
        }

        public void SpawnGems(Vector2 pos, int count)
        {
            SpawnGems(pos, count, GetFanArc(count));
        }

        /// <summary>
        /// Gems of random colour spread evenly over arc radians.
        /// </summary>
        public void SpawnGems(Vector2 pos, int count, double arc)
        {
            pos = GetFreePosition(pos);
            for (int i = 0; i < count; i++)
            {
                BonusGem.GemType type = (BonusGem.GemType)Utils.Rnd(3);
                game.AddObject(new BonusGem(game, type, pos, GetFanVelocity(i, count, arc, Physics.BonusGemSpeed)));
            }
        }

        /// <summary>
        /// Used when a big-bomb blast turns a fruit into a gem.
        /// </summary>
        public void SpawnSingleGem(Vector2 pos, Vector2 vel)
        {
            BonusGem.GemType type = (BonusGem.GemType)Utils.Rnd(3);
            game.AddObject(new BonusGem(game, type, pos, vel));
        }

        public void SpawnFruits(Vector2 pos, int count)
        {
            SpawnFruits(pos, count, (float)GetFanArc(count));
        }

        /// <summary>
        /// Fruits of random kind spread evenly over arc radians.
        /// </summary>
        public void SpawnFruits(Vector2 pos, int count, float arc)
        {
            pos = GetFreePosition(pos);
            for (int i = 0; i < count; i++)
            {
                BonusFruit.FruitType type = (BonusFruit.FruitType)Utils.Rnd((int)BonusFruit.FruitType.Count);
                game.AddObject(new BonusFruit(game, type, pos, GetFanVelocity(i, count, arc, Physics.BonusFruitSpeed)));
            }
        }

        /// <summary>
        /// Fruits for the monsters a basic explosion killed, on the big-bomb gem scale.
        /// </summary>
        public void SpawnFruitBonuses(Vector2 pos, int hitMonstersCount)
        {
            SpawnFruits(pos, GetMultiKillCount(hitMonstersCount));
        }

        /// <summary>
        /// One random pick-up thrown straight up, as the debug key B makes.
        /// </summary>
        public void SpawnRandomPowerup(Vector2 pos)
        {
            game.AddObject(RandomBonus.GetRandomSlot(game, GetFreePosition(pos), new Vector2(0, 12)));
        }

        /// <summary>
        /// t of 0 spawns red diamonds and any other value blue ones, over a 90 degree fan.
        /// </summary>
        public void SpawnSpecialGem(int t, Vector2 pos, int count)
        {
            pos = GetFreePosition(pos);
            for (int i = 0; i < count; i++)
            {
                Vector2 vel = GetFanVelocity(i, count, Math.PI / 2, SpecialGemSpeed);
                SpecialGem gem;
                if (t == 0)
                {
                    gem = new RedDiamond(game, pos, vel);
                }
                else
                {
                    gem = new BlueDiamond(game, pos, vel);
                }
                game.AddObject(gem);
            }
        }

        /// <summary>
        /// The free-position lookup runs twice, in case the first result still sits too close to
        /// solid map.
        /// </summary>
        private Vector2 GetFreePosition(Vector2 pos)
        {
            pos = game.Map.GetFreePosition(pos, FreePositionRadius);
            return game.Map.GetFreePosition(pos, FreePositionRadius);
        }

        /// <summary>
        /// The fan widens by PI/12 per extra bonus and is capped at PI/2 from 7 bonuses on.
        /// </summary>
        private static double GetFanArc(int count)
        {
            return Math.Min(Math.PI / 12 * (count - 1), Math.PI / 2);
        }

        /// <summary>
        /// With several bonuses the angles are evenly spaced from -arc/2 to +arc/2 around straight
        /// up; for 3 over PI/2 that is -45, 0 and 45 degrees. A single bonus gets a random angle
        /// within ±arc/10. The speed varies by about 10%.
        /// </summary>
        private static Vector2 GetFanVelocity(int i, int count, double arc, float speed)
        {
            double angle = (count > 1) ? -arc / 2 + (double)i / (count - 1) * arc : Utils.FRnd((float)-arc / 10, (float)arc / 10);
            return new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * Utils.GetRndVariant(speed, 0.1f);
        }
    }
}
