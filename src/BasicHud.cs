/*
 * Draws the in-game heads-up display onto a SpriteBatch each frame and animates a pop effect on
 * the jackpot value. The static Load must run before any Draw, because Draw reads the shared
 * textures that Load fills. An instance keeps only the Game1 it reads from and the jackpot
 * animation state. HiliteJackpot arms a timer, Update turns the remaining time into jackpotScale,
 * and Draw uses that scale to place the jackpot text. Everything else Draw shows is read fresh
 * from the game and its Player on each call: score, level, powerup, gem meter, multiplier, lives
 * and health, and the trial-limit and game-over overlays.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
#endregion

namespace Explosive
{
	//*************************************************************************
	public class BasicHud
	{
		private const float MultiplierHiliteMaxTime = 0.4f;
		/// <summary>
		/// Length of the jackpot pop in seconds. The scale rises over the first half (0.2 s) and
		/// falls back over the second half.
		/// </summary>
		private const float JackpotHiliteMaxTime = 0.4f;

		private static Texture2D blueBomb;
		private static Texture2D redBomb;
		private static Texture2D greenBomb;

		private static Texture2D bombIconTexture;
		private static Texture2D headIconTexture;
		private static Texture2D heartIconTexture;
		private static Texture2D emptyHeartIconTexture;
		private static Texture2D bonusMeter;
		private static Texture2D bonusMeterEmpty;

		private Game1 game;
		private float multiplierHiliteTime = 0;
		private float multiplierScale = 1;
		/// <summary>
		/// Seconds left in the jackpot pop. 0 means idle, and Update clamps the value back to 0
		/// when the pop runs out.
		/// </summary>
		private float jackpotHiliteTime = 0;
		/// <summary>
		/// Scale used to draw the jackpot text. It is 1 when idle and peaks at 2 in the middle of a
		/// pop.
		/// </summary>
		private float jackpotScale = 1;

		#region Life Cycle
		//*************************************************************************
		public BasicHud(Game1 g)
		{
			game = g;
		}

		//*************************************************************************
		public static void Load(ContentManager content)
		{
			// heads, hearts, etc.
			bombIconTexture		= content.Load<Texture2D>("Images/Hud/hudBomb");
			headIconTexture		= content.Load<Texture2D>("Images/Hud/Head");
			heartIconTexture		= content.Load<Texture2D>("Images/Hud/Heart");
			emptyHeartIconTexture = content.Load<Texture2D>("Images/Hud/HeartEmpty");

			// the dynamite meter
			bonusMeter			= content.Load<Texture2D>("Images/Hud/BonusMeter");
			bonusMeterEmpty		= content.Load<Texture2D>("Images/Hud/BonusMeterEmpty");

			// bombs
			blueBomb	= content.Load<Texture2D>("Images/Hud/HudBlueBomb");
			redBomb		= content.Load<Texture2D>("Images/Hud/HudRedBomb");
			greenBomb	= content.Load<Texture2D>("Images/Hud/HudGreenBomb");

		}
		#endregion

		//*************************************************************************
		public void HiliteMultiplier()
		{
		}

		//*************************************************************************
		public void HiliteJackpot()
		{
			// Restarts the pop from the beginning even if one is already running, so repeated
			// calls re-trigger it rather than stack.
			jackpotHiliteTime = JackpotHiliteMaxTime;
		}

		//*************************************************************************
		public void Update(float dt)
		{
			// Nothing runs while idle, so jackpotScale stays at 1, the value the last finished pop
			// reset it to.
			if (jackpotHiliteTime > 0)
			{
				jackpotHiliteTime -= dt;
				if (jackpotHiliteTime <= 0)
				{
					// Clamping avoids a negative remainder, and resetting the scale ends the pop
					// at normal size even when dt overshoots the time left.
					jackpotHiliteTime = 0;
					jackpotScale	 = 1;
				}
				else
				{
					float hMax = JackpotHiliteMaxTime / 2;
					float t = 1;

					// Elapsed time since the pop started, counting up from 0 to 0.4.
					float tEl = JackpotHiliteMaxTime - jackpotHiliteTime;

					// t ramps from 0 to 1 over the first 0.2 s and back down over the second. For
					// example, tEl 0.1 gives t 0.5, and tEl 0.3 gives 1 - 0.1/0.2 = 0.5.
					if (tEl < hMax)
					{
						t = tEl / hMax;
					}
					else
					{
						t = 1 - (tEl - hMax) / hMax;
					}

					// Squaring eases the pop: t 0.5 gives scale 1.25, and t 1 at tEl 0.2 gives the
					// peak scale of 2.
					jackpotScale = 1 + t * t;
				}
			}
		}

		#region Drawing
		//*************************************************************************
		private void DrawHudBar(int posY, int hy)
		{
			Hud.DrawQuad(
				game.GraphicsDevice,
				new Rectangle(0, posY, (int)Video.ScreenWidth, 10),
				new Color(0, 0, 130, 20),
				new Color(0, 0, 130, 80));
			Hud.DrawQuad(
				game.GraphicsDevice,
				new Rectangle(0, posY+10, (int)Video.ScreenWidth, hy-20),
				new Color(0, 0, 130, 80));
			Hud.DrawQuad(
				game.GraphicsDevice,
				new Rectangle(0, posY+hy-10, (int)Video.ScreenWidth, 10),
				new Color(0, 0, 130, 80),
				new Color(0, 0, 130, 20));
		}

		//*************************************************************************
		public void Draw(SpriteBatch batch)
		{
			// The pause label appears only when PauseMode comes together with UserPause or
			// GameActivePause.
			if (game.PauseMode)
			{
                // the ACTUAL pause icon.
                if (game.UserPause || game.GameActivePause)
				{
                    Hud.DrawText(batch, "PAUSE", new Vector2(800, 600), Color.Red, 2.5f);
                }
            }

            if (game.RecordingDemo)
			{
				Hud.DrawText(batch, "Recoding", new Vector2(800, 600), Color.Red, 1.0f);
			}

			// Shared y position for the top row: the score, the level text, the lives head and the
			// hearts.
			float posY = 50;
			Player player = game.Player;

			Hud.DrawText(batch, player.Score.ToString(), new Vector2(800, posY), Color.Yellow, 1.2f);

			string jackpotString = player.Jackpot.ToString();

			// scale the jackpot
			if (jackpotScale > 1)
			{
				// The draw position moves left and up by half of the measured text size times
				// (scale - 1). At peak scale 2, that is half the full measured size.
				Vector2 size = Hud.GetTextSizePixels(jackpotString);
				size *= (jackpotScale - 1);
				Hud.DrawText(batch, jackpotString, new Vector2(1200 - size.X*0.5f, 990 - size.Y*0.5f), Color.White, jackpotScale);
			}
			else
			{
				// Outside a pop, the jackpot is drawn yellow at the default scale; during a pop it
				// is drawn white at jackpotScale.
				Hud.DrawText(batch, jackpotString, new Vector2(1200, 990), Color.Yellow);
			}

            #region Powerup icons.

            // draw the bonus icons.
            Texture2D t;
            int x;
            float proportion;


            // Only a bomb set other than the plain Bomb gets an icon. Blue is the fallback for any
            // type that is not red or green.
            if (player.bombSet != Player.BombType.Bomb)
            {

                t = blueBomb;

                if (game.Player.bombSet == Player.BombType.RedBomb)
                {
                    t = redBomb;
                }
                else if (game.Player.bombSet == Player.BombType.GreenBomb)
                {
                    t = greenBomb;
                }

                x = 750;

                // The icon size pulses between 0.85 and 1.15 over a 2-second period of
                // PowerupTime. The position shifts by half the change in width and height.
                proportion = (float)Math.Sin(player.PowerupTime * Math.PI) * 0.15f;

                bool drawIt = true;

                // When PowerupTime is under 3, the pulse stops and the icon blinks.
                // (int)(PowerupTime*4) changes parity every 0.25 s: 2.7 gives 10 (drawn) and 2.9
                // gives 11 (hidden).
                if (player.PowerupTime < 3)
                {
                    drawIt = (((int)(player.PowerupTime * 4)) & 1) == 0;
                    proportion = 0;
                }

                if (drawIt)
                {
                    Hud.DrawSprite(
                                batch,
                                t,
                                new Vector2(x - t.Width * proportion * 0.5f, 990 - t.Height * proportion * 0.5f),
                                Color.White,
                                1 + proportion);
                }

            }

            #endregion

            string levelString = game.mapManager.GetLevelString();

			// The level text starts 450 px in from the right edge, so it is anchored by its left
			// side.
			Hud.DrawText(batch, levelString, new Vector2(Video.ScreenWidth - 450, posY), Color.Orange);

			// the dynamite meter
			Color col;
			// The gem meter starts at x 100, with its bottom 50 px above the screen's bottom edge.
			Vector2 pos = new Vector2(100, Video.ScreenHeight - bonusMeter.Height - 50);

			// There are always 30 segments. Indices below GemPointsBlue use the full texture
			// tinted blue; the rest use the empty texture in white. So GemPointsBlue 12 fills
			// segments 0 to 11, and 30 or more fills all of them.
			for (int n = 0; n < 30; n++)
			{
				if (n >= player.GemPointsBlue)
				{
					col = Color.White;
				}
				else
				{
					col = Color.Blue;
				}

				Hud.DrawSprite(batch, n < player.GemPointsBlue ? bonusMeter : bonusMeterEmpty, pos, col);
				// Segments are spaced by the texture width plus 2 px. After the loop, pos sits
				// just past the last segment, which is where the multiplier text goes.
				pos.X += bonusMeter.Width + 2;
			}

            // multiplier
			if (player.ScoreMultiplier < 3)
			{
                // Below 3, the label is taken from one slot higher in scoreMultiplierString:
                // ScoreMultiplier 0 shows x1, 1 shows x2 and 2 shows x3. From 3 up, the formatted
                // MultiplierJackpot is shown instead.
                pos.Y -= 10;
				Hud.DrawText(batch, scoreMultiplierString[player.ScoreMultiplier + 1], pos, Color.Yellow);
			}
			else
			{
                pos.Y -= 10;
                Hud.DrawText(batch, Utils.FormatNumberString(player.MultiplierJackpot), pos, Color.Yellow);
			}

			// draw the lives and hearts
			x = 100;

			// Lives block: the head icon sits at x 100 and the life count 80 px to its right.
			Hud.DrawSprite(batch, headIconTexture, new Vector2(x, posY - 5), Color.White);
			Hud.DrawText(batch, player.Lives.ToString(), new Vector2(x + 80, posY + 5), Color.Yellow);

			// Hearts start 120 px right of the head, and their y is shifted from the top row by
			// half the head's height.
			pos = new Vector2(x + 120, posY - headIconTexture.Height / 2 + 26);

			// There is one slot per maxHealth, filled for each index below health, so health 2 of
			// 4 shows two full hearts and then two empty ones.
			for (int n = 0; n < player.maxHealth; n++)
			{
				Hud.DrawSprite(batch, n < player.health ? heartIconTexture : emptyHeartIconTexture, pos, Color.White);
				pos.X += heartIconTexture.Width;
			}

			// Trial-limit overlay: a translucent rounded panel centred horizontally. Each line is
			// centred by subtracting its width at scale 1.2 from the screen width and halving the
			// result, followed by the A and B button prompts.
			if (game.TrialLimitReached)
			{
				Hud.DrawRoundedQuad(
					game.GraphicsDevice,
					new Rectangle((int)(Video.ScreenWidth/2-400), 350, 800, 500),
					80,
					new Color(80, 150, 150, 200));


				Color textCol = new Color(255, 255, 100);
				Color buttCol = new Color(255, 100, 0);

				string text = "Trial Limit Reached";
				Hud.DrawText(batch, text, new Vector2((Video.ScreenWidth - Hud.GetTextSize(text, 1.2f).X)*0.5f, 450), textCol, 1.2f);

				text = "Please Unlock The Game";
				Hud.DrawText(batch, text, new Vector2((Video.ScreenWidth - Hud.GetTextSize(text, 1.2f).X)*0.5f, 500), textCol, 1.2f);

				text = "To Continue And Fight";
				Hud.DrawText(batch, text, new Vector2((Video.ScreenWidth - Hud.GetTextSize(text, 1.2f).X)*0.5f, 550), textCol, 1.2f);

				text = "The First BOSS!!";
				Hud.DrawText(batch, text, new Vector2((Video.ScreenWidth - Hud.GetTextSize(text, 1.2f).X)*0.5f, 600), textCol, 1.2f);

				Hud.DrawSprite(batch, game.ButtonATexture, new Vector2(610 , 700), Color.White);
				Hud.DrawText(batch, "Unlock Game", new Vector2(670, 700), buttCol);

				Hud.DrawSprite(batch, game.ButtonBTexture, new Vector2(1020, 700), Color.White);
				Hud.DrawText(batch, "Main Menu", new Vector2(1080, 700), Color.White);
			}

			// GameOver thingy
			if (game.GameOver)
			{

				// draw continue text
				Hud.DrawRoundedQuad(
					game.GraphicsDevice,
					new Rectangle((int)(Video.ScreenWidth / 2 - 400), 350, 800, 500),
					80,
					new Color(80, 150, 60, 100));

				string s = "GAME OVER";
				// GAME OVER switches between white and yellow whenever the integer part of
				// GameOverTime changes parity, which is once per second.
				Color color = ((int)game.GameOverTime & 1) != 0 ? Color.White : Color.Yellow;
				Hud.DrawText(batch, s, new Vector2(680, 400), color, 2);

				// Guide.IsTrialMode is the XNA GamerServices trial flag. In trial mode no continue
				// is offered, and PleaseSignInMessage chooses between the no-continue text and a
				// sign-in request.
				if (Guide.IsTrialMode)
				{

					Color textCol = new Color(100, 100, 255);
					
					if (!game.PleaseSignInMessage)
					{

						Color marketCol = new Color(255, 100, 100);
						
						s = "Continue Not Available";
						Hud.DrawText(batch, s, new Vector2((Video.ScreenWidth - Hud.GetTextSize(s, 1.2f).X) * 0.5f, 500), marketCol, 1.2f);

						s = "In Trial Mode";
						Hud.DrawText(batch, s, new Vector2((Video.ScreenWidth - Hud.GetTextSize(s, 1.2f).X) * 0.5f, 550), marketCol, 1.2f);
					}
					else
					{
						Color marketCol = Color.Orange;

						s = "Please Sign In With";
						Hud.DrawText(batch, s, new Vector2((Video.ScreenWidth - Hud.GetTextSize(s, 1.2f).X) * 0.5f, 500), marketCol, 1.2f);

						s = "An Xbox Live Profile";
						Hud.DrawText(batch, s, new Vector2((Video.ScreenWidth - Hud.GetTextSize(s, 1.2f).X) * 0.5f, 550), marketCol, 1.2f);
					}

					Hud.DrawSprite(batch, game.ButtonATexture, new Vector2(610, 700), Color.White);
					Hud.DrawText(batch, "Unlock Game", new Vector2(670, 700), new Color(255, 100, 0));

					Hud.DrawSprite(batch, game.ButtonBTexture, new Vector2(1020, 700), Color.White);
					Hud.DrawText(batch, "Main Menu", new Vector2(1080, 700), textCol);

				}
				else
				{
					// draw text
					s = "Continue?";
					Hud.DrawText(batch, s, new Vector2((Video.ScreenWidth - Hud.GetTextSize(s, 1.2f).X) * 0.5f, 500), Color.Yellow, 1.2f);

					// draw time count
					Color timeCol;

					// The countdown blinks faster near the end: above 3 s the colour flips every
					// 0.5 s, and at 3 s or less every 0.25 s.
					if (game.GameOverTime > 3)
					{
						timeCol = ((int)(game.GameOverTime * 2) & 1) != 0 ? Color.Red : Color.Orange;
					}
					else
					{
						timeCol = ((int)(game.GameOverTime * 4) & 1) != 0 ? Color.Red : Color.Orange;
					}

					// Math.Ceiling shows the whole seconds still running; for example, 2.3
					// displays as 3.
					s = Math.Ceiling(game.GameOverTime).ToString();
					Hud.DrawText(batch, s, new Vector2((Video.ScreenWidth - Hud.GetTextSize(s, 2.5f).X) * 0.5f, 550), timeCol, 2.5f);

					Hud.DrawSprite(batch, game.ButtonATexture, new Vector2(700, 700), Color.White);
					Hud.DrawText(batch, "YES", new Vector2(750, 700), Color.Yellow);

					Hud.DrawSprite(batch, game.ButtonBTexture, new Vector2(1100, 700), Color.White);
					Hud.DrawText(batch, "NO", new Vector2(1150, 700), Color.Yellow);

				}
			}
		}
		#endregion

		/// <summary>
		/// Read in Draw at index ScoreMultiplier + 1, and only for multipliers below 3.
		/// </summary>
		static string[] scoreMultiplierString = { "", "x1", "x2", "x3" };
	}
}
