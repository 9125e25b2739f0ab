/*
 * An IGameMaster whose methods all do nothing, so a phase using it gets no extra rules, drawing,
 * HUD or player setup.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class GameNeutral : IGameMaster
    {
        public GameNeutral(Game1 g)
        {
        }

        public void Update(float dt)
        {
        }

        public void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }

        public void DrawHud(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }

        public void SetPlayerInitialParameters(Player p)
        {
        }
    }
}
