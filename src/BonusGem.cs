/*
 * Collectible gems in three colours, plus two screen-space effects that fly toward fixed HUD
 * points. A gem scores by colour times the player's score multiplier, bumps the matching gem
 * counter and plays a colour sound; a blue gem also spawns a burst animation and a
 * BlueGemGhostEffect. Both effect classes convert a world point to virtual screen coordinates,
 * then move in a straight line with growing speed until the distance travelled reaches the
 * start-to-destination distance, and then remove themselves. GemScoreGhostEffect also adds its
 * points to the jackpot on arrival and highlights it on the HUD.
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
    class BonusGem : BonusObject
    {
        public const float DefaultLifeTime = 10;
        public enum GemType
        {
            Yellow,
            Green,
            Blue
        };

        Animation idleAnim;
        GemType gemType;


        static Texture2D gemsTexture;
        static Animation collectAnim;
        static Texture2D collectTexture;
        /// <summary>
        /// Indexed by ScoreMultiplier, so the multiplier is expected to lie between 0 and 3.
        /// </summary>
        Color[] pointsColor = new Color[] { Color.White, Color.Yellow, Color.Orange, Color.Red };

        protected override void OnLevelContact(Vector2 normal)
        {
            base.OnLevelContact(normal);

            // Uses the speed after the bounce in CheckBounds: above 4 a hard landing sound, above
            // 1 a light bounce, nothing for slower contacts.
            if (Velocity.Length() > 4)
                al.PlaySound("GemDown");
            else if (Velocity.Length() > 1)
                al.PlaySound("GemBounce");
        }


        public BonusGem(Game1 g, GemType t, Vector2 pos, Vector2 vel)
            : base(g, gemsTexture, pos, vel, DefaultLifeTime)
        {
            gemType = t;
            // The gem sheet is a strip of square cells: yellow, green, blue from left to right.
            int h = gemsTexture.Height;

            switch (gemType)
            {
                case GemType.Yellow: TextureRect = new Rectangle(0, 0, h, h); break;
                case GemType.Green : TextureRect = new Rectangle(h, 0, h, h); break;
                case GemType.Blue  : TextureRect = new Rectangle(h * 2, 0, h, h); break;
            }

            UntouchableTime = 0.4f;

            idleAnim = new Animation(gemsTexture, TextureRect, Animation.Flags.Loop);
            idleAnim.AddSimpleFrame(1); // Rest

            // Animation chaining
            spawnAnim.Next = idleAnim;
            spawnAnim.TimeScale = Utils.FRnd(0.8f, 1.2f);

            SpritePriority = SpritePriorityType.Back;
        }


        /// <summary>
        /// Base score before the multiplier: 500, 600 or 750.
        /// </summary>
        int GetPoints()
        {
            if (gemType == GemType.Yellow) return 500;
            if (gemType == GemType.Green) return 600;
            return 750;
        }

        int GetGemPoints()
        {
            if (gemType == GemType.Yellow) return 3;
            if (gemType == GemType.Green) return 5;
            return 7;
        }

        string GetCollectSoundName()
        {
            if (gemType == GemType.Yellow) return "pling";
            if (gemType == GemType.Green) return "pling1";
            return "pling2";
        }


        protected override void OnPlayerContact()
        {
            base.OnPlayerContact();

            // Score
            int mul = al.Player.ScoreMultiplier;
            // With multiplier 2 a green gem gives 1200 points, drawn in orange.
            int points = GetPoints() * mul;
            BonusPoints b = new BonusPoints(al, Centre, points, pointsColor[mul]);
            b.FlyToJackpot = true;
            al.AddEffect(b);

            // Add to player's 
            al.Player.Score += points;

            // Each colour keeps its own tally on the player, one per gem regardless of multiplier.
            if (gemType == GemType.Yellow)
            {
                al.Player.GemPointsYellow++;
            }
            else if (gemType == GemType.Green)
            {
                al.Player.GemPointsGreen++;
            }
            else
            {
                al.Player.GemPointsBlue++;
            }

            al.PlaySound(GetCollectSoundName());

            if (gemType == GemType.Blue)
            {
                AnimatedSpriteEffect e = new AnimatedSpriteEffect(al, collectAnim, Centre + new Vector2(0, 0.5f));
                // Speed along Y varies randomly between 3.5 and 4.5.
                e.Velocity = new Vector2(0, 4 + Utils.FRnd(-0.5f, 0.5f));
                al.AddEffect(e);

                al.AddEffect(new BlueGemGhostEffect(al, this));
            }
        }

        public static new void Load(ContentManager content)
        {
            gemsTexture = content.Load<Texture2D>("Images/Bonus/gems");

            collectTexture = content.Load<Texture2D>("Images/Bonus/BlueGemEffect");
            int h = collectTexture.Height;
            collectAnim = new Animation(collectTexture, new Rectangle(0, 0, h, h), Animation.Flags.None);
            // Frame count is texture width over height; a 640 by 64 sheet gives 10 frames of 0.05
            // each.
            collectAnim.AddSimpleSequence(collectTexture.Width / h, 0.05f);
        }
    }

    /// <summary>
    /// Draws a blue ghost of a collected blue gem that accelerates from the gem's screen position
    /// to the fixed point (200, 1000) in virtual coordinates.
    /// </summary>
    class BlueGemGhostEffect : Effects.Effect
    {
        Vector2 start;
        Vector2 dir;
        Vector2 pos;
        float dist;
        float totalDist;
        float Speed = 500;
        const float Accel = 10000; // Accel

        static Vector2 dest = new Vector2(200, 1000);
        static Texture2D tex;

        public BlueGemGhostEffect(Game1 g, BonusGem gem)
            : base(g)
        {
            // Starts half a radius off the gem centre, converted from world to screen to virtual
            // coordinates so it matches the fixed destination.
            start = Video.GetVirtualCoords(
            game.Map.GetScreenCoords(gem.Centre + new Vector2(-gem.Radius * 0.5f, gem.Radius * 0.5f)));

            // When start already equals dest the direction cannot be normalized; a totalDist of -1
            // makes the first Update remove the effect.
            if (start != dest)
            {
                dir = Vector2.Normalize(dest - start);
                pos = start;

                totalDist = Vector2.Distance(start, dest);
                dist = 0;
            }
            else
                totalDist = -1;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (dist < totalDist)
            {
                // Step is speed times dt along the fixed direction; at 60 frames per second the
                // first step is about 8.3, and speed then rises to about 667.
                Vector2 f = (dir * dt) * Speed;
                dist += f.Length();
                pos += f;

                Speed += Accel * dt;
            }
            else
                game.RemoveEffect(this);
        }

        public static new void Load(ContentManager content)
        {
            tex = content.Load<Texture2D>("Images/Hud/BlueGemGhost");
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            Hud.DrawSprite(batch, tex, pos, Color.Blue);
        }
    }

    /// <summary>
    /// Same flight as BlueGemGhostEffect but toward (1200, 1000), carrying a score number instead
    /// of a sprite.
    /// </summary>
    class GemScoreGhostEffect : Effects.Effect
    {
        Vector2 start;
        Vector2 dir;
        Vector2 pos;
        float dist;
        float totalDist;
        float Speed = 500;
        const float Accel = 10000; // Accel
        string score;
        int points;
        static Vector2 dest = new Vector2(1200, 1000);

        public GemScoreGhostEffect(Game1 g, Vector2 startP, int score)
            : base(g)
        {
            start = Video.GetVirtualCoords(game.Map.GetScreenCoords(startP));

            if (start != dest)
            {
                dir = Vector2.Normalize(dest - start);
                pos = start;

                totalDist = Vector2.Distance(start, dest);
                dist = 0;
            }
            else
                totalDist = -1;

            // The text is built once here so Draw does not convert the number every frame.
            this.score = score.ToString();
            this.points = score;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (dist < totalDist)
            {
                Vector2 f = (dir * dt) * Speed;
                dist += f.Length();
                pos += f;

                Speed += Accel * dt;
            }
            else
            {
                game.RemoveEffect(this);
                // The jackpot grows only when the number arrives, not when the effect is created.
                game.Player.Jackpot += points;
                game.basicHud.HiliteJackpot();
            }
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            // Centres the text on pos: its pixel size is scaled by the same 0.6 used to draw it,
            // then halved.
            Vector2 sPos = pos - ((Hud.GetTextSizePixels(score) * 0.6f) * 0.5f);
            Hud.DrawText(batch, score, sPos, Color.White, 0.6f);
        }
    }
}
