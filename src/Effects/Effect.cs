/*
 * Base for short-lived visual effects that hold a game reference and a centre, with empty Update,
 * Draw and OnRemove hooks for subclasses to override.
 */
using Explosive;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Explosive.Effects
{
    public class Effect
    {
        public enum DrawLayer
        {
            BeforeScene,
            AfterSprites,
            AfterScene
        }
        protected Game1 game;
        public Vector2 Centre;
        /// <summary>
        /// Defaults to AfterScene; SmokePuff switches to AfterSprites.
        /// </summary>
        public Effect.DrawLayer Layer = Effect.DrawLayer.AfterScene;
        public Effect(Game1 g)
        {
            this.game = g;
        }
        public virtual void Update(float dt)
        {
        }
        public virtual void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }
        public virtual void OnRemove()
        {
        }
    }
}
