/*
 * Drives the title screen. It builds a set of menus whose items either switch game.CurrentMenu or
 * start a game, and it keeps recorded demos looping in the background. The screen has three modes:
 * the score table, the credits, and a "Press A" wait that picks the controlling pad. Update
 * handles switches between trial and full version, purchase retries after sign-in, the input for
 * each mode, and the timers that Draw reads for the title pulse, the blinking and the score rows
 * appearing one at a time. Load must have run before Draw, because the title texture is static.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Explosive
{
    class TitlePhase : GamePhase
    {
        /// <summary>
        /// Starts in the Closed state and is updated and drawn every frame, whatever the mode.
        /// </summary>
        FadeEffect fade;
        /// <summary>
        /// Seconds between revealing score rows. At 0.05, twenty rows appear per second, so a full
        /// 20-row page fills in one second.
        /// </summary>
        const float ScoreTimerLimit = 0.05f;
        const float BlinkTime = 2.0f; //[seconds]
        bool wasTrial;
        /// <summary>
        /// Set by ShowScores and ShowCredits. Update and Draw test showingScores first, so it takes
        /// precedence.
        /// </summary>
        bool showingScores, showingCredits;
        float scoreTimer;
        /// <summary>
        /// Keeps growing while the table is shown. DrawEntries clamps it to the page size.
        /// </summary>
        int currentScoreIndex;
        float blinkTimer;
        /// <summary>
        /// Set when the marketplace call failed and sign-in was shown instead. Update retries once
        /// the Guide is no longer visible.
        /// </summary>
        bool buyRequestPending;

        Menu mainMenu;
        Menu exitMenu;
        Menu extraMenu;
        Menu selectPhaseMenu;
        Menu errorMenu;
        Menu thankyouMenu;

        /// <summary>
        /// Sets both StartingTier and TierCount to the chosen stage. Stage 1 goes through
        /// IntroCartoon first, and every other stage goes straight to PlayPhase.
        /// </summary>
        void StartGame(int tier) 
        {
            game.mapManager.StartingTier = tier;
            game.mapManager.TierCount = tier;

            if (tier == 1) 
                game.SetGamePhase(new IntroCartoon(game));
            else
                game.SetGamePhase(new PlayPhase(game));
        }

        /// <summary>
        /// True until a pad or key claims control. Leaving the main menu sets it back to true,
        /// which returns to the "Press A" prompt.
        /// </summary>
        bool waitingController = true;

        public TitlePhase(Game1 g)
            : base(g)
        {
            fade = new FadeEffect(game, FadeEffect.State.Closed, 0.8f);
            int mwidth = 800;
            var mrect = new Rectangle(((int)Video.ScreenWidth - mwidth) / 2, 400, mwidth, 400);
            mainMenu = new Menu(game, null, mrect, "Main");
            mainMenu.Add("Play", () => { game.CurrentMenu = selectPhaseMenu; });

            // Item order matters: "Play" is index 0 and this entry is index 1, which Update later
            // overwrites when the trial ends.
            if (Guide.IsTrialMode)
            {
                mainMenu.Add("Unlock Full Game", OfferBuy);
                wasTrial = true;
            }
            else
            {
                mainMenu.Add("Hi Scores", ()=>ShowScores());
            }
            mainMenu.Add("Credits", ()=>ShowCredits());
            mainMenu.Add("Exit", ()=>game.CurrentMenu = exitMenu);
            mainMenu.OnLeave = ()=>{waitingController = true;};

            exitMenu = new Menu(game, mainMenu, new Rectangle(800, 600, 800, 250), "Exit Game?");
            exitMenu.Add("Yes", () => { this.ExitGame(); });
            exitMenu.Add("No", () => { game.CurrentMenu = mainMenu; });

            extraMenu = new Menu(game, mainMenu, mrect, "Extras");
            extraMenu.Add("Rally");
            extraMenu.Add("Bonus Challenge");
            extraMenu.Add("Select Level");
            extraMenu.Add("Play Bonus Round");
            // A lock index of 0 marks every extras item from the first one on, and none of these
            // items has an action.
            extraMenu.LockedItemsStartIndex = 0;

            // Items 0 to 4 map to tiers 1 to 5. Their lock index is recomputed every Update.
            selectPhaseMenu = new Menu(game, mainMenu, mrect, "Select Stage");
            selectPhaseMenu.Add("Stage 1", ()=>StartGame(1));
            selectPhaseMenu.Add("Stage 2", ()=>StartGame(2));
            selectPhaseMenu.Add("Stage 3", ()=>StartGame(3));
            selectPhaseMenu.Add("Stage 4", ()=>StartGame(4));
            selectPhaseMenu.Add("Stage 5", ()=>StartGame(5));


            errorMenu = new Menu(game, mainMenu, new Rectangle(800, 600, 800, 250), "Cannot Complete operation");
            errorMenu.BackGroundColor = new Color(255, 0, 0, 180);
            errorMenu.Add("Retry", OfferBuy);
            errorMenu.Add("Back To Main Menu", ()=>game.CurrentMenu = mainMenu);

            thankyouMenu = new Menu(game, mainMenu, new Rectangle(700, 400, 800, 250), "Thank You!");
            thankyouMenu.BackGroundColor = new Color(0, 0, 255, 200);
            thankyouMenu.Add("Continue", ()=>game.CurrentMenu = mainMenu);

            // Opens with no menu, so the screen begins in the waiting-for-controller mode.
            game.CurrentMenu = null;
            waitingController = true;

            // Resets the demo source before Update starts picking demos from it.
            RecordeDemos.Reset();
            if (game.GameSong != null)
                game.PlaySong(game.GameSong);
        }

        /// <summary>
        /// If the marketplace throws GamerPrivilegeException, it shows sign-in and leaves the retry
        /// to Update through buyRequestPending.
        /// </summary>
        void OfferBuy()
        {
            try 
            { 
                Guide.ShowMarketplace(game.ControllerIndex);
                game.CurrentMenu = mainMenu;
            }
            catch (GamerPrivilegeException) 
            {
                Guide.ShowSignIn(1, true);
                buyRequestPending = true;
            }
        }

        /// <summary>
        /// In trial mode, exiting goes to the LastOffer phase instead of closing the game.
        /// </summary>
        void ExitGame()
        {
            if (Guide.IsTrialMode)
                game.SetGamePhase(new LastOffer(game));
            else
                game.Exit();
        }

        /// <summary>
        /// Resetting the index and timer makes the rows animate in again from the top each time the
        /// table is opened.
        /// </summary>
        void ShowScores()
        {
            game.CurrentMenu = null;
            showingScores = true;
            currentScoreIndex = 0;
            scoreTimer = 0.0f;
        }

        void ShowCredits()
        {
            game.CurrentMenu = null;
            showingCredits = true;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            fade.Update(dt);

            // Recomputed every frame, so a purchase or a newly unlocked tier takes effect at once.
            // In trial mode the value is 1, which leaves only item 0 (Stage 1) before the lock
            // index.
            selectPhaseMenu.LockedItemsStartIndex = Guide.IsTrialMode ? 1 : game.UnlockedTier;

            // Detects a switch from trial to full version during the session, so the swap happens
            // only once.
            if (wasTrial && !Guide.IsTrialMode) 
            {
                wasTrial = false;
                // Replace the "buy" entry with the "high scores" item only after full version purchase
                mainMenu.SetItem(1, "Hi Scores", ()=>ShowScores());
            }

            // Waits until the sign-in overlay has closed. If the marketplace still throws,
            // errorMenu is shown, and its Retry item calls OfferBuy again.
            if (buyRequestPending && !Guide.IsVisible)
            {
                buyRequestPending = false;
                try
                {
                    Guide.ShowMarketplace(game.ControllerIndex);
                    game.CurrentMenu = mainMenu;
                }
                catch (GamerPrivilegeException) 
                {
                    game.CurrentMenu = errorMenu;
                }
            }

            // start a new demo when last one finished
            if(game.currentDemo == null || game.currentDemo.Ended)
            {
                // Whenever there is no demo or the current one has ended, the next recorded demo
                // starts, so demos play back to back.
                game.currentDemo = new Demo(game, RecordeDemos.GetNextDemo());
                game.currentDemo.Play();
            }

            if (showingScores)
            {
                // B on the pad, the keyboard B key or Escape closes the table and reopens the main
                // menu.
                if (game.ButtonPressedOnce(Buttons.B) || 
                    game.KeyPressedOnce(game.KeyboardBButton) || 
                    game.KeyPressedOnce(Keys.Escape))
                {
                    game.CurrentMenu = mainMenu;
                    showingScores = false;
                }

                // Example: with 0.01 left over and a frame of 0.12, the timer reaches 0.13, the
                // loop adds two rows and 0.03 carries over.
                scoreTimer += dt;
                while (scoreTimer >= ScoreTimerLimit) 
                {
                    // Subtract instead of resetting so leftover time carries over; a long frame
                    // adds a row for each tick it spans.
                    scoreTimer -= ScoreTimerLimit;
                    currentScoreIndex++;
                }
            }
            else if (showingCredits)
            {
                // Unlike the score table, credits can also be closed with the keyboard A key.
                if (game.ButtonPressedOnce(Buttons.B) || 
                    game.KeyPressedOnce(game.KeyboardAButton) ||
                    game.KeyPressedOnce(game.KeyboardBButton) ||
                    game.KeyPressedOnce(Keys.Escape))
                {
                    game.CurrentMenu = mainMenu;
                    showingCredits = false;
                }
            }
            else if (waitingController)
            {
                // Takes the first pad, in PlayerIndex order, that shows Start or A pressed. Only
                // the current state is read, so a button already held also counts.
                foreach(PlayerIndex ix in Enum.GetValues(typeof(PlayerIndex)))
                {
                    var pad = GamePad.GetState(ix);
                    if(pad.Buttons.Start == ButtonState.Pressed || pad.Buttons.A == ButtonState.Pressed)
                    {
                        game.ControllerIndex = ix;
                        game.CurrentMenu = mainMenu;
                        waitingController = false;
                        break;
                    }
                }
                // Checked after the pads in the same branch, so a keyboard press in the same frame
                // overrides the pad and sets PlayerIndex.One.
                if(game.KeyPressedOnce(game.KeyboardAButton) || 
                    game.KeyPressedOnce(Microsoft.Xna.Framework.Input.Keys.Enter))
                {
                    game.ControllerIndex = PlayerIndex.One;
                    game.CurrentMenu = mainMenu;
                    waitingController = false;
                }
            }

            // Draw scales the title by 1 + 0.2·sin(titleAngle). At 2 radians per second the pulse
            // runs between 0.8 and 1.2 with a period of π seconds.
            titleAngle += 2.0f * dt;

            // Wraps into [0, 2). Draw shows the prompt only while the timer is above 1, which is
            // the second half of each cycle.
            blinkTimer += dt;
            if (blinkTimer >= BlinkTime)
                blinkTimer -= BlinkTime;
        }

        /// <summary>
        /// Stops and clears the background demo, the replay flag and the menu before the next phase
        /// takes over.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            if (game.currentDemo != null)
            {
                game.currentDemo.Stop();
                game.currentDemo = null;
            }
            game.ReplayingDemo = false;
            game.CurrentMenu = null;
        }

        void DrawTrialMessage(SpriteBatch batch)
        {
            float y = 350.0f;
            var c = new Color(255, 220, 180);
            Hud.DrawText(batch,
                "Please, unlock the Game", 
                new Vector2(550, y),
                c,
                1.5f);
            y += 80.0f;

            Hud.DrawText(batch,
                "To save and load Hi Scores", 
                new Vector2(480, y),
                c,
                1.5f);
        }

        /// <summary>
        /// Draws rows 0 through min(currentScoreIndex, EntriesPerPage - 1). For example, an index
        /// of 5 draws six rows. The newest row shrinks from scale 1.5 to 1.0 as scoreTimer runs up
        /// to the limit. Once the index passes 19, the clamp keeps 20 rows and no row is enlarged.
        /// </summary>
        void DrawEntries(SpriteBatch batch, float x, float y, int rh, int EntriesPerPage)
        {
            int last = 
                currentScoreIndex < (EntriesPerPage - 1) ? 
                currentScoreIndex : 
                (EntriesPerPage - 1);
            for (int i = 0; i <= last; i++)
            {
                var color = Color.Yellow;
                // Even rows are green and odd rows yellow, matching the stripes DrawScoreTable
                // tints on odd rows.
                if ((i & 1) == 0)
                    color = new Color(100, 255, 0);
                float scale = 1.0f;
                if (i == currentScoreIndex)
                {
                    color = Color.White;
                    scale = 1.0f + 0.5f * (1.0f - scoreTimer / ScoreTimerLimit);
                }
                // The row at the score table's lastIndex overrides the other colours and fades
                // from red (bv 0) to white (bv 255) over each blink cycle.
                if (i == game.scoreTable.lastIndex)
                {
                    int bv = (int)((blinkTimer / BlinkTime) * 255);
                    color = new Color(255, bv, bv);
                }
                // The rank is right-aligned at x + 100 and drawn even for slots that have no
                // entry.
                string srank = (i+1).ToString();
                Hud.DrawText(batch,
                        srank,
                        new Vector2(x + 100 - Hud.GetTextSize(srank, scale).X, y),
                        color, 
                        scale);
                if(game.scoreTable.Entries.Count > i)
                {
                    var e = game.scoreTable.Entries[i];
                    string s = e.name;
                    Vector2 size = Hud.GetTextSize(s, scale);
                    // A name wider than 480 at normal scale is drawn at 0.7 scale and 5 lower. The
                    // scale check keeps the row that is still popping in at full size.
                    if (scale <= 1.0f && size.X > 480)
                    {
                        Hud.DrawText(batch, s, new Vector2(320, y+5), color, scale*0.7f);
                    }
                    else
                    {
                        Hud.DrawText(batch, s, new Vector2(320, y), color, scale);
                    }

                    s = e.score.ToString();
                    // The score is right-aligned at 1100, and the end level below is centred on
                    // 1350.
                    Hud.DrawText(batch, s, new Vector2(1100 - Hud.GetTextSize(s, scale).X, y), color, scale);

                    s = e.endLevel;
                    var p = new Vector2(1350 - Hud.GetTextSize(s, scale).X/2, y);
                    Hud.DrawText(batch, s, p, color, scale);

                    // A start level other than "1-1" appears in smaller text in parentheses,
                    // placed 10 units left of the end level.
                    if (e.startLevel != "1-1") 
                    {
                        s = "(" + e.startLevel + ") ";
                        float scale2 = scale*0.7f;
                        Hud.DrawText(batch, s, new Vector2(p.X - Hud.GetTextSize(s, scale2).X-10, y+5), color, scale2);
                    }

                    s = e.date.ToShortDateString();
                    Hud.DrawText(batch, s, new Vector2(1500, y), color, scale*0.8f);
                }
                y += rh;
            }
        }

        /// <summary>
        /// Draws a header band, a 900-high body and a tinted stripe on every odd row of the page.
        /// In trial mode it draws the unlock message instead of the entries. The BACK hint sits
        /// below the last row, at tableStartY + 20 × 42 = tableStartY + 840.
        /// </summary>
        void DrawScoreTable(GraphicsDevice dev, SpriteBatch batch)
        {
            int y = 60;
            batch.Begin();

            int width = 1600;
            int x = 150;
            Hud.DrawRoundedQuad(dev,
                new Rectangle(x - 5, y - 5, width + 10, 60),
                20,
                new Color(50, 50, 50, 220));
            Hud.DrawRoundedQuad( dev,
                new Rectangle(x, y, width, 50),
                20,
                new Color(110, 120, 110, 230));
            Hud.DrawText(batch, "Rank", new Vector2(180, y), Color.Yellow);
            Hud.DrawText(batch, "Name", new Vector2(320, y), Color.Yellow);
            Hud.DrawText(batch, "Score", new Vector2(900, y), Color.Yellow);
            Hud.DrawText(batch, "Level", new Vector2(1280, y), Color.Yellow);
            Hud.DrawText(batch, "Date", new Vector2(1550, y), Color.Yellow);

            Color c = new Color(80, 50, 50, 230);
            Color selc = new Color(80, 80, 200, 100);

            y += 60;
            Hud.DrawRoundedQuad(dev,
                new Rectangle(150, y, width, 900),
                20,
                c);
            int EntriesPerPage = 20;
            int rh = 42;
            int tableStartY = y;
            for (int i = 0; i < EntriesPerPage; i++)
            {
                if ((i & 1) != 0)
                    Hud.DrawQuad(dev, new Rectangle(x, y + i * rh, width, rh), selc);
            }

            if (Guide.IsTrialMode)
            {
                DrawTrialMessage(batch);
            }
            else
            {
                DrawEntries(batch, x, y, rh, EntriesPerPage); 
            }

            Hud.DrawSprite(batch,
                game.ButtonBTexture,
                new Vector2(400, tableStartY + EntriesPerPage * rh),
                Color.White);
            Hud.DrawText(batch, "BACK", new Vector2(450, tableStartY + EntriesPerPage * rh), Color.Yellow);

            batch.End();
        }

        /// <summary>
        /// Lays out the credits at fixed positions, with y advancing after each line, inside a
        /// panel 300 narrower than the screen.
        /// </summary>
        void DrawCredits(GraphicsDevice dev, SpriteBatch batch)
        {
            batch.Begin();
            int width = (int)Video.ScreenWidth - 300;
            Hud.DrawRoundedQuad(dev,
                new Rectangle(150, 100, width, 900),
                20,
                new Color(40, 40, 150, 160));

            float y = 120.0f;
            float scale = 0.8f;
            Hud.DrawSprite(batch, titleTex, new Vector2((Video.ScreenWidth - titleTex.Width*scale)/ 2, y), Color.White, scale);

            y += 150;
            Hud.DrawText(batch, "(c) 2012 Dravitor", new Vector2(770, y), Color.White);

            y += 80;
            Hud.DrawText(batch, "Pogramming and Level Design", new Vector2(200, y), Color.Orange);
            y += 40;
            Hud.DrawText(batch, "Alex Rivers", new Vector2(250, y), Color.LightGray);

            y += 60;
            Hud.DrawText(batch, "Graphics", new Vector2(200, y), Color.Orange);
            y += 40;
            Hud.DrawText(batch, "Alex Rivers", new Vector2(250, y), Color.LightGray);
            y += 40;
            Hud.DrawText(batch, "Sam Rivers", new Vector2(250, y), Color.LightGray);

            y += 100;
            Hud.DrawText(batch, "Music", new Vector2(200, y), Color.Orange);
            y += 40;
            Hud.DrawText(batch, "Free Royalty Free Music by DanoSongs.com", new Vector2(250, y), Color.LightGray);

            y += 100;
            Hud.DrawText(batch, "Font", new Vector2(200, y), Color.Orange);
            y += 40;
            Hud.DrawText(batch, "akaDylan by akaType", new Vector2(250, y), Color.LightGray);

            y += 120;
            Hud.DrawSprite(batch, game.ButtonBTexture, new Vector2(400, y), Color.White);
            Hud.DrawText(batch, "BACK", new Vector2(450, y), Color.Yellow);

            batch.End();
        }

        /// <summary>
        /// Draws the fade last, over whichever mode is showing.
        /// </summary>
        public override void Draw(GraphicsDeviceManager g, SpriteBatch batch)
        {
            base.Draw(g, batch);

            if (showingScores)
            {
                DrawScoreTable(g.GraphicsDevice, batch);
            }
            else if (showingCredits)
            {
                DrawCredits(g.GraphicsDevice, batch);
            }
            else
            {
                // "Press A" prompt
                if(waitingController && blinkTimer > 1)
                {
                    int x=850, y=850;
                    batch.Begin();
                    Hud.DrawRoundedQuad(g.GraphicsDevice,
                        new Rectangle(x-20, y-15, 235, 80),
                        20,
                        new Color(60, 60, 80, 180));

                    Hud.DrawText(batch, "Press", 
                        new Vector2(x, y),
                        Color.Yellow);
                    Hud.DrawSprite(batch, game.ButtonATexture, 
                        new Vector2(x+150, y),
                        Color.White);
                    batch.End();
                }

                batch.Begin();

                float scale = (float)(1.0 + System.Math.Sin(titleAngle) * 0.2);
                Hud.DrawSprite(batch, titleTex, new Vector2((Video.ScreenWidth - titleTex.Width*scale)/ 2, 200), Color.White, scale);

                int cx = 720, cy = game.CurrentMenu == null ? 420 : 860;
                Hud.DrawRoundedQuad(g.GraphicsDevice,
                    new Rectangle(cx-30, cy-15, 530, 70),
                    20,
                    new Color(60, 60, 80, 150));

                Hud.DrawText(batch, "(c) 2012 Dravitor", new Vector2((cx + 70), cy), Color.LightYellow, 0.9f);
                batch.End();
            }

            // Draw the fade effect in the main window
            fade.Draw(batch);
        }

        /// <summary>
        /// Static, so Load must fill it once before any TitlePhase draws. Both the title pulse and
        /// the credits use it.
        /// </summary>
        static Texture2D titleTex;
        float titleAngle=0;

        public static void Load(ContentManager content)
        {
            titleTex = content.Load<Texture2D>("Images/Hud/Cataboom");
        }
    }
}
