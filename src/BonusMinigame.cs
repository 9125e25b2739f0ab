/*
 * Runs a timed bonus challenge as the base for specific minigames. The constructor saves the
 * player's bomb type and cluster size and switches the player to single plain bombs. Update counts
 * the timer down and calls the CheckConditions hook while the game is undecided. Subclasses
 * override that hook to call Win or Fail. Win banks the jackpot and shows a falling, hovering
 * "Bonus" banner. Fail waits for a sound, then halves the jackpot and either resets the map for
 * another attempt or calls Exit, which restores the saved settings and advances the level.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Explosive
{
    public class BonusMinigame : IGameMaster
    {
        private enum Phase
        {
            Go,
            Win,
            Fail
        };

        /// <summary>
        /// World-space offset added to the map's exit position to place the countdown display;
        /// subclasses set it in their constructors.
        /// </summary>
        protected Vector2 TimerOffset = Vector2.Zero;
        public int BonusScore =  3000;
        private const int MinimumBonus = 2000;
        string pointsStr;
        string bonusStr = "Bonus";       
        float bonusScale = 2;
        float pointsPosX;
        float bonusPosX;
        /// <summary>
        /// The player's bomb type and cluster size, saved by the constructor and put back by Exit.
        /// </summary>
        Player.BombType bombType;
        int maxCluster;
        /// <summary>
        /// Seconds left in the Go phase. Update lowers it every frame, even after the result is
        /// decided, and DrawHud shows its ceiling.
        /// </summary>
        private float time = 10;
        /// <summary>
        /// Countdown in seconds for the result phases: Win sets 3.5 and Fail sets 1.96 or 0.1, and
        /// then ShowWinning or ShowLoosing runs it down.
        /// </summary>
        private float wait = 6;
        private Phase phase = Phase.Go;
        private float bonusPosY;
        private float bonusTargetY = 200;
        private bool bonusFalling = true;
        private double bonusPhase;
        private Color bonusColor = Color.White;
        private float colorTime = 0;
        private bool ginglePlayed = false;
        /// <summary>
        /// Green channel of the points text, raised by 8 on each Win frame drawn; as a byte it
        /// wraps from 248 back to 0, so the colour keeps cycling from red to yellow.
        /// </summary>
        private byte currentG;
        private static Texture2D bonusTexture;

        protected float Timer
        {
            set { time = value; }
        }

        protected Game1 game;

        public BonusMinigame(Game1 g)
        {
            game = g;

            //save params and set up defaults
            var pl = game.Player;
            // Saved before being overridden so that Exit can restore them; the minigame is played
            // with plain single bombs.
            bombType = pl.bombSet;
            maxCluster = pl.MaxCluster;
            pl.bombSet = Player.BombType.Bomb;
            pl.MaxCluster = 1;

            // on the first attempt, the bonus starts at least at 2000 points
            if (game.Player.Jackpot < MinimumBonus && game.Player.BonusAttempts == 1)
            {
                game.Player.Jackpot = MinimumBonus;
            }            

            pointsStr = game.Player.Jackpot.ToString();

            // Both strings are centred horizontally: the scaled pixel width is subtracted from the
            // screen width and the rest is halved.
            bonusPosX = (Video.ScreenWidth - Hud.GetTextSizePixels(bonusStr).X * bonusScale) / 2;
            pointsPosX = (Video.ScreenWidth - Hud.GetTextSizePixels(pointsStr).X * bonusScale) / 2;
        }

        public virtual void SetPlayerInitialParameters(Player p)
        {            
        }

        protected virtual void Exit()
        {
            // Restores the saved bomb settings and clears the jackpot, sets BonusAttempts back to
            // 1 so the next bonus starts as a first attempt, then advances the level.
            game.Player.bombSet = bombType;
            game.Player.MaxCluster = maxCluster;

            game.Player.Jackpot = 0;
            game.Player.BonusAttempts = 1;

            game.NextLevel();
        }

        protected virtual void ShowWinning(float dt)
        {
            wait -= dt;

            // make bonus text fall and then hover
            if (bonusFalling)
            {
                // Falls at bonusTargetY / 0.4 pixels per second, so starting from 0 it reaches 200
                // in 0.4 s and is then clamped there.
                bonusPosY += bonusTargetY / 0.4f * dt;

                if (bonusPosY >= bonusTargetY)
                {
                    bonusPosY = bonusTargetY;
                    bonusFalling = false;
                }
            }
            else
            {
                // Hovers 10 pixels either side of the target; the phase grows by 3π per second,
                // which is one and a half swings a second.
                double s = Math.Sin(bonusPhase);
                bonusPosY = bonusTargetY + (float)(s * 10);

                bonusPhase += 3.0 * Math.PI * dt;
            }

            // make bonus text cycle through colors
            colorTime += dt * 2;
            if (colorTime > 1)
                colorTime = 0;

            // colorTime advances 2 per second, so each colour cycle lasts half a second. Green is
            // 0.5 + colorTime for the first half (0.5 up to 1.0), then drops from about 1.5 back
            // to 0.5.
            bonusColor = new Color(1.0f, 0.5f + (colorTime > 0.5f ? 1.0f - (colorTime - 0.5f) * 2 : colorTime), 0);


            if (wait <= 0)
            { 
                Exit();
                return;
            }

            // Keeps the player hopping for the whole win display.
            if (game.Player.OnGround)
                game.Player.Jump();

            // With wait starting at 3.5, the jingle plays about 0.3 s after the win.
            if (wait < 3.2f  && !ginglePlayed)
            {
                game.PlaySound("yep_bonus");
                ginglePlayed = true;
            }
        }

        protected virtual void ShowLoosing(float dt)
        {
            wait -= dt;

            if (wait <= 0)
            {
                // Each failed attempt costs one attempt and halves the jackpot, e.g. 3000 becomes
                // 1500. A jackpot that reaches zero ends the attempts at once. With attempts left
                // the map is reset for another try; otherwise Exit restores the player and moves
                // on.
                game.Player.BonusAttempts--;

                // second bonus attempt
                game.Player.Jackpot /= 2;

                if (game.Player.Jackpot <= 0)
                {
                    game.Player.BonusAttempts = 0;
                }

                if (game.Player.BonusAttempts > 0)
                {
                    game.ResetMap();
                }
                else
                    Exit();
            }

            // After a last-attempt fail (wait 1.96) the sound starts about 0.16 s in; with wait
            // 0.1 it plays on the first call.
            if (wait < 1.8f && !ginglePlayed)
            {
                game.PlaySound("no_bonus");
                ginglePlayed = true;
            }
        }

        /// <summary>
        /// Switches to the Fail phase and locks the player's controls. The longer wait is used only
        /// when this is the last attempt, the same case in which DrawHud shows NO BONUS.
        /// </summary>
        protected virtual void Fail()
        {
            phase = Phase.Fail;
            
            // wait for sound to finish
            if (game.Player.BonusAttempts == 1)
                wait = 1.96f;
            else
                wait = 0.1f;

            game.Player.SetEyesAnimation(game.Player.eyesHalf);
            game.Player.CanMove = false;
            game.Player.CanJump = false;
            game.Player.CanShoot = false;
        }

        /// <summary>
        /// Locks the player, adds the jackpot to the score at once and plays a star burst near the
        /// view point; ShowWinning then runs for 3.5 s before Exit.
        /// </summary>
        protected virtual void Win()
        {
            phase = Phase.Win;
            wait = 3.5f;

            game.Player.CanMove = false;
            game.Player.CanJump = false;
            game.Player.CanShoot = false;

            // add the bonus to player score
            game.Player.Score += game.Player.Jackpot;
            game.Player.Jackpot = 0;

            game.AddEffect(new Explosive.Effects.StarBursts(game, game.Map.GetViewPoint() + new Vector2(0, 5), 15, 25, Explosive.Effects.Stars.Theme.Flash, 2));
        }

        public virtual void CheckConditions(float dt)
        {}

        public virtual void Update(float dt)
        {
            // The result phases are handled before the timeout so that a decided game never fails
            // again. CheckConditions is reached only while the timer is still positive.
            time -= dt;

            if (phase == Phase.Win)
            {
                ShowWinning(dt);
                return;
            }

            if (phase == Phase.Fail)
            {
                ShowLoosing(dt);
                return;
            }

            if (time <= 0)
            {
                Fail();
                return;
            }

            CheckConditions(dt);
        }

        public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }

        public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            if (phase == Phase.Win)
            {
                Hud.DrawText(batch, bonusStr, new Vector2(bonusPosX, bonusPosY), Color.Yellow, bonusScale);
                Hud.DrawText(batch, pointsStr, new Vector2(pointsPosX, bonusPosY + 100), new Color(255, currentG, 20), bonusScale);
                currentG += 8;

                // displays numbers of jackpot, only briefly since the score is immediately added to player score
                if (game.Player.Jackpot > 0)
                {
                    Hud.DrawNumbers(batch, game.Player.Jackpot, new Vector2(800, 400), Color.Yellow);
                }
            }
            else if (phase == Phase.Fail)
            {
                // Shown only on the last attempt; a failure with attempts left shows nothing
                // before the map resets.
                if (game.Player.BonusAttempts == 1)
                    Hud.DrawText(batch, "NO BONUS", new Vector2(800, 600), Color.Red, 2);
            }
            else
            {
                // The timer box follows the exit in world space and is converted to screen and
                // then virtual coordinates.
                var pos = Video.GetVirtualCoords(game.Map.GetScreenCoords(game.Map.exitPosition + TimerOffset));

                // keep the display in view
                if (pos.Y < 35)
                    pos.Y += 260;

                Rectangle r = new Rectangle((int)pos.X - 15, (int)(pos.Y - 5), 80, 80);
                Hud.DrawRoundedQuad(game.GraphicsDevice, r, 20, new Color(0, 40, 80, 150));

                // The ceiling shows 9.2 s as 10. The two-digit 10 is shifted 10 pixels left, and
                // even and odd seconds alternate between yellow and orange.
                int sec = (int)Math.Ceiling(time);
                if (sec == 10)
                    pos.X -= 10;

                Hud.DrawText(batch, sec.ToString(), pos, (sec & 1) == 0 ? new Color(240, 200, 0) : new Color(250, 120, 20), 1.5f);
            }
        }

        public static void Load(ContentManager content)
        {
        }
    }
}
