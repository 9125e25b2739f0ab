/*
 * Defines four coloured bomb types that reuse Bomb's flight, bounce and fuse logic and differ in
 * textures, tuning and explosion hooks. Each type's static Load must fill its textures before any
 * instance is built, because the constructor hands them to the base constructor, which reads their
 * Height. RedBomb and GreenBomb override OnExplosion. Bomb.Update calls it just before it builds
 * the final SmallExplosion from DamageLevel and ExplosionRadius, so values changed there shape
 * that blast. RedBomb splits into two short-fused bombs, GreenBomb chains damage from monster to
 * monster, and PurpleBomb targets the player instead of monsters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    /// <summary>
    /// Bomb with stronger bounce damping and a large blast, with no explosion hook of its own.
    /// </summary>
    class BlueBomb : Bomb
    {
        private static Texture2D _bombTexture;
        private static Texture2D _reflTexture;

        private Vector2 dirA = Vector2.Normalize(new Vector2(-1, 1));
        private Vector2 dirB = Vector2.Normalize(new Vector2(1, 1));

        public static void Load(ContentManager content)
        {
            _bombTexture = content.Load<Texture2D>("Images/Objects/BlueBomb");
            _reflTexture = content.Load<Texture2D>("Images/Objects/BlueBombReflex");
        }

        public BlueBomb(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, _bombTexture, _reflTexture, pos, vel, ftime)
        {
            // The base value is 0.75. With Bomb's ±10% spread, a bounce at speed 10 keeps between
            // 5.85 and 7.15 here.
            dampFactor = 0.65f;

            DamageLevel = 1;
            ExplosionRadius = 2.5f;

            IsSpecialBomb = true;
        }
    }

    /// <summary>
    /// Bomb that splits into two smaller bombs when it goes off, except when a big bomb set it off.
    /// </summary>
    class RedBomb : Bomb
    {
        private static Texture2D _bombTexture;
        private static Texture2D _reflTexture;

        public static void Load(ContentManager content)
        {
            _bombTexture = content.Load<Texture2D>("Images/Objects/RedBomb");
            _reflTexture = content.Load<Texture2D>("Images/Objects/BlueBombReflex");
        }

        public RedBomb(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, _bombTexture, _reflTexture, pos, vel, ftime)
        {
            dampFactor = 0.7f;

            DamageLevel = 1;
            ExplosionRadius = 1.5F;

            IsSpecialBomb = true;
        }

        protected override void OnExplosion()
        {
            base.OnExplosion();

            // In the big-bomb case Update has already shrunk this bomb's blast to radius 0.5 with
            // no damage, and no children are spawned.
            if (!TouchedBigBomb)
            {
                // Directions are about (-1.2, 1) and (1.2, 1), with ±0.1 jitter on X, normalised
                // so the pair fan out to either side. Each launch adds the parent's velocity to a
                // speed of 15.
                var dirA = Vector2.Normalize(new Vector2(-1.2f + Utils.FRnd(-0.1f, 0.1f), 1));
                var dirB = Vector2.Normalize(new Vector2(1.2f + Utils.FRnd(-0.1f, 0.1f), 1));

                // The children are plain Bombs with fuses of 0.3 and 0.4 seconds. NeutralTime 0.2
                // keeps them from reacting to monsters at once, because CheckMonsterCollision
                // waits for it to reach zero.
                var bom1 = new Bomb(al, Centre, dirA * 15 + Velocity, 0.3F);
                bom1.DamageLevel = DamageLevel;
                bom1.ExplosionRadius = 1.2F;
                bom1.NeutralTime = 0.2F;
                bom1.IsSpecialBomb = true;
                al.AddObject(bom1);
                var bom2 = new Bomb(al, Centre, dirB * 15 + Velocity, 0.4F);
                bom2.DamageLevel = DamageLevel;
                bom2.ExplosionRadius = 1.2F;
                bom2.NeutralTime = 0.2F;
                bom2.IsSpecialBomb = true;
                al.AddObject(bom2);
            }
        }
    }

    class GreenBomb : Bomb
    {
        private static Texture2D _bombTexture;
        private static Texture2D _reflTexture;

        /// <summary>
        /// Damage dealt to each monster the web reaches. It is separate from DamageLevel, which
        /// only feeds the final blast.
        /// </summary>
        private int ThunderDamage;
        /// <summary>
        /// Monsters already struck during this bomb's explosion. Each one is visited at most once,
        /// which is what ends the recursion in CheckWeb.
        /// </summary>
        List<Monsters.Monster> monsters = new List<Explosive.Monsters.Monster>();
        float MaxDist = 10f;

        public static void Load(ContentManager content)
        {
            _bombTexture = content.Load<Texture2D>("Images/Objects/GreenBomb");
            _reflTexture = content.Load<Texture2D>("Images/Objects/BlueBombReflex");
        }

        public GreenBomb(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, _bombTexture, _reflTexture, pos, vel, ftime)
        {
            dampFactor = 0.7f;

            DamageLevel = 0;
            ThunderDamage = 1;
            ExplosionRadius = 1F;
            // Replaces the field's initial 10, so links reach only monsters closer than 5 units.
            MaxDist = 5f;

            IsSpecialBomb = true;
        }

        /// <summary>
        /// Strikes mon, then branches to every other non-mechanical monster within MaxDist that has
        /// a clear map segment from startPos. It recurses from each new monster before drawing the
        /// green line to it. A monster is added to the list before the recursive call, so a chain
        /// never loops back.
        /// </summary>
        void CheckWeb(Monsters.Monster mon, Vector2 startPos)
        {
            var dir = Utils.SafeNormalize(startPos, Centre) * 0.1f;

            // Zero-damage visual blast at the struck point, offset by 0.1 along
            // Utils.SafeNormalize(startPos, Centre).
            SmallExplosion exp = new SmallExplosion(al, this, startPos - dir, 1f, 0, null);
            al.AddObject(exp);

            if (mon != null)
                mon.TakeDamage(this, ThunderDamage);

            foreach (var mn in al.ActiveMonsters)
            {
                if (mn != mon)
                    if (!monsters.Contains(mn))
                        if (!(mn is Monsters.MonsterMec))
                        {
                            var dist = Vector2.Distance(startPos, mn.Centre);
                            // dist > 0 leaves out a monster sitting exactly at startPos.
                            if (dist > 0 && dist < MaxDist)
                                if (!al.Map.CheckSegment(startPos, mn.Centre))

                                {
                                    monsters.Add(mn);
                                    CheckWeb(mn, mn.Centre);

                                    var dir2 = Utils.SafeNormalize(mn.Centre - startPos);

                                    var line = new Monsters.ThunderLine(al, startPos, mn.Centre, dir2, Color.LightGreen);
                                    line.DamagePlayer = false;
                                    line.LifeTime = 0.5f;
                                    al.AddObject(line);
                                }
                        }
            }
        }

        /// <summary>
        /// Sets the blast damage that Update uses after this call. It is 1 by default and 0 when
        /// the web starts from a touched monster, so that monster takes ThunderDamage instead of
        /// the blast damage.
        /// </summary>
        protected override void OnExplosion()
        {
            base.OnExplosion();

            // This also runs in the big-bomb case, after Update has set DamageLevel to 0. That
            // case therefore ends with damage 1 and radius 0.5.
            DamageLevel = 1;

            if (!TouchedBigBomb)
            {
                {
                    var source = Centre;

                    // touchingMonster is the last monster CheckMonsterCollision matched.
                    // MonsterMec monsters neither start a web nor join one.
                    if (touchingMonster != null && !(touchingMonster is Explosive.Monsters.MonsterMec))
                    {
                        DamageLevel = 0;

                        monsters.Add(touchingMonster);
                        source = touchingMonster.Centre;
                        CheckWeb(touchingMonster, source);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Bomb aimed at the player: it neither damages nor collides with monsters, blocks rocket
    /// jumps, and goes off on player contact.
    /// </summary>
    class PurpleBomb : Bomb
    {
        private static Texture2D _bombTexture;
        private static Texture2D _reflTexture;

        public static void Load(ContentManager content)
        {
            _bombTexture = content.Load<Texture2D>("Images/Objects/PurpleBomb");
            _reflTexture = content.Load<Texture2D>("Images/Objects/BlueBombReflex");
        }

        public PurpleBomb(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, _bombTexture, _reflTexture, pos, vel, ftime)
        {
            dampFactor = 0.7f;

            DamageLevel = 1;
            ExplosionRadius = 1.2F;

            // DamageMonsters false also stops Bomb.OnCollision from reacting to a big bomb, and
            // turns off CheckMonsterCollision altogether.
            DamageMonsters = false;
            MonsterCollision = false;
            AllowRocketJump = false;

            PlayerContact = true;
            DamagePlayer = true;

            if (marker != null)
            {
                al.RemoveEffect(marker);
                marker = null;
            }
        }

    }
}
