/*
 * Full-screen exit banner that runs as a phase: pressing A quits the game and pressing B opens the
 * marketplace through the Guide. Input handling and every phase change happen inside DrawHud,
 * while Update only keeps the game paused and counts down delayTimer. If the first marketplace
 * attempt throws GamerPrivilegeException, the sign-in guide opens, and the marketplace is retried
 * once that guide closes. A second failure shows a red error screen until the timer runs out and
 * then exits. The game also exits once the marketplace guide closes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace Explosive
{
    class LastOffer : GamePhase
    {
        GamePadState lastState;
        bool goBuy = false;
        bool buying = false;
        static Texture2D banner;
        enum Phase {Normal, GoBuy, Buying, SigningIn, ShowingError, CannotCompleteOperation};
        private Phase phase = Phase.Normal;
        private float delayTimer = 2f;
        
        public LastOffer(Game1 g) : base(g) 
        {
            ShowBasicHud = false;
            // Starts from the pad's current state, so a button already held when the phase is
            // created does not count as a fresh press.
            lastState = GamePad.GetState(game.ControllerIndex);
        }

        public static void Load(ContentManager content)
        {
            banner = content.Load<Texture2D>("Images/Hud/ExitBanner");
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // This is set again on every frame, so the game stays paused for as long as this phase
            // runs.
            game.PauseMode = true;
            if (delayTimer > 0)
                delayTimer -= dt;
        }

        public override void DrawHud(GraphicsDeviceManager g, SpriteBatch batch)
        {
            base.DrawHud(g, batch);
            Viewport vp = g.GraphicsDevice.Viewport;
            if(phase != Phase.CannotCompleteOperation)
                batch.Draw(banner, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);
            GamePadState state = GamePad.GetState(game.ControllerIndex);

            if(phase == Phase.CannotCompleteOperation)
            {
                g.GraphicsDevice.Clear(Color.Red);
                Hud.DrawTextCentered(batch, "Cannot complete operation :(", 1000 / 2, Color.Yellow, 2f);
                if (delayTimer <= 0)
                {
                    game.Exit();
                }
            }

            else if(phase == Phase.Buying)
            {
                if (!Guide.IsVisible)
                    game.Exit();
            }
            else if(phase == Phase.SigningIn)
            {
                if(!Guide.IsVisible)
                {
                    try
                    {
                        Guide.ShowMarketplace(game.ControllerIndex);
                        phase = Phase.Buying;
                    }
                    catch (GamerPrivilegeException)
                    {
                        // The timer is restarted here, so the error screen stays up for 5 seconds
                        // before the game exits.
                        phase = Phase.CannotCompleteOperation;
                        delayTimer = 5f;
                    }
                }
                
            }
            else if(phase == Phase.GoBuy)
            {
                // Waits until B is released and no Guide is open before opening the marketplace.
                if(state.IsButtonUp(Buttons.B) && !Guide.IsVisible)
                {
                    try
                    {
                        Guide.ShowMarketplace(game.ControllerIndex);
                        phase = Phase.Buying;
                    }
                    catch(GamerPrivilegeException)
                    {
                        Guide.ShowSignIn(1, true);
                        phase = Phase.SigningIn;
                    }
                }
            }
            else
            {
                // A button counts only on the frame it goes from up to down, compared with the
                // state saved at the end of the previous call.
                if(state.IsButtonDown(Buttons.B) && lastState.IsButtonUp(Buttons.B))
                {
                    phase = Phase.GoBuy;
                }
                if(state.IsButtonDown(Buttons.A) && lastState.IsButtonUp(Buttons.A))
                {
                    game.Exit();
                }
            }

            lastState = state;
        }
    }
}
