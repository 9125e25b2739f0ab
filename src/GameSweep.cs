/*
 * Runs a level whose goal is reaching the exit. It places a LevelExit at the map's exit point.
 * When the player stands within 0.5 units of it, it locks objects, plays a fade-out and then moves
 * to the next level. The fade is drawn in the HUD only while it exists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class GameSweep : IGameMaster
    {
        const float LevelTime = 3 * 60;
        float timer;

        FadeEffect fade;
        bool leaving;

        Game1 game;
        bool canLeave;

        public GameSweep(Game1 g)
        {
            game = g;
            canLeave = true;

            timer = LevelTime;
            
            game.AddObject(new LevelExit(game, game.Map.exitPosition));
        }
        
        public void SetPlayerInitialParameters(Player p)
        {
            timer = LevelTime;
        }

        public void Update(float dt)
        {
            if (leaving)
            {
                fade.Update(dt);

                // Objects are unlocked before NextLevel is called. Clearing fade stops DrawHud
                // from drawing it.
                if (fade.Done)
                {
                    fade = null;
                    leaving = false;

                    game.LockObjects = false;
                    game.mapManager.NextLevel();
                }
            }
            else if (canLeave == true &&
                     game.Player.TriggersCollisions &&
                     Vector2.Distance(game.Map.exitPosition, game.Player.Centre) < 0.5f)
            {
                game.LockObjects = true;
                leaving = true;
                fade = new FadeEffect(game, FadeEffect.State.Open, 0.25f);
                game.PlaySound("fadeout");
            }
        }

        public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }

        public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            if (fade != null)
                fade.Draw(batch);
        }
    }
}
