/*
 * Base class for game phases: it keeps the Game1 passed in for subclasses and offers empty virtual
 * hooks for the per-frame update, world drawing, HUD drawing, and entering or leaving, which
 * subclasses override as needed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class GamePhase
    {
        protected Game1 game;
        public bool ShowBasicHud = true;

        public GamePhase(Game1 g)
        {
            game = g;
        }

        public virtual void Update(float dt)
        {
        }

        public virtual void Draw(GraphicsDeviceManager g, SpriteBatch batch)
        {
        }

        public virtual void DrawHud(GraphicsDeviceManager g, SpriteBatch batch)
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }
    }
}
