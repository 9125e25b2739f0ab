/*
 * Base for a level backdrop: keeps the owning game, uses Name as its save-file string unless
 * overridden, and has Update and Draw hooks that do nothing by default.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Explosive.Backdrops
{
	public class Backdrop
    {
        public string Name = "void";
        public bool NeedsClear = false;

        protected Game1 game;


        public Backdrop(Game1 g)
        {
            game = g;
        }

        public virtual void Update(float dt)
        {
        }

        public virtual void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
        }

        public virtual string SaveFileString { get { return Name; } }

    }
}
