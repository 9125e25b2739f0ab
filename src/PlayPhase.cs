/*
 * Runs the in-game phase. Constructing it starts a game with a new Player on the chosen
 * controller, stores the map manager's level string as that player's starting level, and resets
 * the counters. Each Update watches for Escape, F1 or a fresh Start press to open or close a pause
 * menu. Confirming "Leave Game" through the second menu returns to the title phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Media;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Color = Microsoft.Xna.Framework.Color;
using Keys = Microsoft.Xna.Framework.Input.Keys;

namespace Explosive
{
    class PlayPhase: GamePhase
    {
        Menu gameMenu;
        Menu exitMenu;
        Menu cheatsMenu;
        Menu selectLevelMenu;
        Menu selectTierMenu;
        float trialTime;

        public PlayPhase(Game1 g) : base(g) 
        {
            int mwidth = 800;
            // Centres the menu horizontally. For example, with a screen width of 1920 the left
            // edge is (1920 - 800) / 2 = 560.
            var mrect = new Rectangle(((int)Video.ScreenWidth - mwidth) / 2, 400, mwidth, 250);
            gameMenu = new Menu(game, null, mrect, "Main");
            gameMenu.Add("Resume", gameMenu.Esc);
            gameMenu.Add("Leave Game", () => { game.CurrentMenu = exitMenu; });
            // Leaving the menu runs Resume, so backing out of the pause menu also clears pause
            // mode and the highlighted item.
            gameMenu.OnLeave = Resume;

            exitMenu = new Menu(game, gameMenu, new Rectangle(800, 600, 800, 250), "Leave current game?");
            exitMenu.Add("Yes", Leave);
            exitMenu.Add("No", () => { game.CurrentMenu = gameMenu; });

            // This must run before the next line, because that line reads game.Player, which
            // StartGame sets up.
            game.StartGame(null, new Player(game,game.ControllerIndex), true);
            game.Player.startingLevel = game.mapManager.GetLevelString();
            game.ResetCounters();
        }

        void Resume() 
        {
            game.CurrentMenu = null;
            game.PauseMode = false;
            gameMenu.ResetHilitedItem();
        }

        void Leave() 
        {
            game.CurrentMenu = null;
            game.PauseMode = false;
            game.SetGamePhase(new TitlePhase(game));
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            var currPad = Microsoft.Xna.Framework.Input.GamePad.GetState(game.ControllerIndex);
            var prevPad = game.lastGamePadState;

            // Start is compared with the previous pad state, so holding the button triggers only
            // once and does not toggle every frame.
            if (game.KeyPressedOnce(Keys.Escape) ||
                game.KeyPressedOnce(Keys.F1) ||
                (currPad.Buttons.Start == ButtonState.Pressed && prevPad.Buttons.Start == ButtonState.Released))
            {
                if (game.CurrentMenu == null)
                {
                    // The pause menu is not opened while the editor is active or after game over.
                    if (!game.editorActive && !game.GameOver)
                    {
                        game.PauseMode = true;
                        game.CurrentMenu = gameMenu;
                    }
                }
                else
                {
                    // Any of the toggle inputs closes whichever menu is open, including the exit
                    // confirmation.
                    Resume();
                }
            }

            trialTime += dt;
        }

        public override void DrawHud(GraphicsDeviceManager g, SpriteBatch batch)
        {
            base.DrawHud(g, batch);
        }
    }
}
