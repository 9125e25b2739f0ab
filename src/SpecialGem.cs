/*
 * Special gems that score a fixed amount per subclass times the player's multiplier, shown with a
 * large flashing points effect and a key pickup sound. SpecialGem holds the shared behaviour, and
 * each subclass supplies only its texture and point value. Unlike BonusGem, collecting one does
 * not change gem counters or the jackpot.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Explosive.Effects;

namespace Explosive
{
    /// <summary>
    /// Special gem types for BonusManager.SpawnSpecialGem: 0 gives red diamonds, the others blue.
    /// </summary>
    static class GemBonus
    {
        public enum SpecialGem
        {
            Time = 0,
            Flawless = 1,
            SerialKiller = 2,
        }
    }

    abstract class SpecialGem : BonusObject
    {
        public const float DefaultLifeTime = 10;

        Animation idleAnim;


        /// <summary>
        /// Subclasses return their base score, before the multiplier.
        /// </summary>
        protected abstract int GetPoints();

        protected override void OnLevelContact(Vector2 normal)
        {
            base.OnLevelContact(normal);

            // Bounce sounds follow the same speed thresholds as BonusGem.
            if (Velocity.Length() > 4)
                al.PlaySound("GemDown");
            else if (Velocity.Length() > 1)
                al.PlaySound("GemBounce");
        }

        public SpecialGem(Game1 g, Texture2D tex, Vector2 pos, Vector2 vel)
            : base(g, tex, pos, vel, DefaultLifeTime)
        {
            UntouchableTime = 0.4f;

            // The whole texture is one frame.
            idleAnim = new Animation(tex, new Rectangle(0, 0, tex.Width, tex.Height), Animation.Flags.Loop);
            idleAnim.AddSimpleFrame(1); // Rest

            // Animation chaining
            spawnAnim.Next = idleAnim;
            spawnAnim.TimeScale = Utils.FRnd(0.8f, 1.2f);

            // Drawn in front, unlike ordinary gems and fruit, which sit at the back.
            SpritePriority = SpritePriorityType.Front;

            Scale = 1.1f;
        }

        /// <summary>
        /// Both special gems share one pickup sound.
        /// </summary>
        string GetCollectSoundName() { return "KeyPick"; }


        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            // Score
            int mul = al.Player.ScoreMultiplier;
            // A blue diamond at multiplier 2 gives 14000 points.
            int points = GetPoints() * mul;


            BonusPoints b = new BonusPoints(al, Centre, points, Color.White);
            b.SetFlashing(Color.Yellow, Color.Red);
            b.Scale = 1.5f;
            b.VerticalSpeedRatio = 2;
            al.AddEffect(b);

            // Add to player's 
            al.Player.Score += points;

            al.PlaySound(GetCollectSoundName());
        }

        /// <summary>
        /// Loads both subclass textures; constructors read them, so this must run before any
        /// special gem is built.
        /// </summary>
        public static new void Load(ContentManager content)
        {
            RedDiamond.Load(content);
            BlueDiamond.Load(content);
        }
    }

    class RedDiamond : SpecialGem
    {
        static Texture2D texture;

        public RedDiamond(Game1 g, Vector2 pos, Vector2 vel)
            : base(g, texture, pos, vel) { }

        protected override int GetPoints()
        {
            return 3000;
        }

        public static new void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/RedDiamond");
        }
    }

    class BlueDiamond : SpecialGem
    {
        static Texture2D texture;

        public BlueDiamond(Game1 g, Vector2 pos, Vector2 vel)
            : base(g, texture, pos, vel) { }

        protected override int GetPoints()
        {
            return 7000;
        }

        public static new void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Bonus/BlueDiamond");
        }
    }
}
