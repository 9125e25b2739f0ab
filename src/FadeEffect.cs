/*
 * Covers the screen in a colour using four quads around a central window whose size follows gap,
 * where 0 is fully covered and 1 fully open. Started Closed, gap rises from 0 to 1 over speed
 * seconds; started Open, it falls from 1 to 0. After an optional initialWait, Update moves gap
 * each frame, and the first call that finds gap at its target sets Done and calls OnDone once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class FadeEffect
    {
        public enum State
        {
            Open,
            Closed
        }
        public delegate void OnDoneDelegate();
        public OnDoneDelegate OnDone;
        public float initialWait;
        public Color Color = new Color(80,60,255);
        public bool Done = false;
        float gap;
        float speed;
        State state;
        Game1 game;

        public FadeEffect(Game1 g, State state, float speed)
        {
            game = g;
            this.state = state;
            if(state == State.Closed)
            {
                this.speed = speed;
                gap = 0;
                return;
            }
            this.speed = -speed;
            gap = 1;
        }
        public void Update(float dt)
        {
            // Frame time is capped at 1/60 s so that one long frame cannot skip most of the fade.
            if (dt > 0.016666668f)
                dt = 0.016666668f;
            if (Done)
                return;
            if(gap == 1 && speed > 0 || gap == 0 && speed < 0)
            {
                Done = true;
                if (OnDone != null) {
                    OnDone();
                }
                return;
            }
            if(initialWait > 0)
            {
                initialWait -= dt;
                return;
            }
            gap += dt / speed;
            if (gap > 1) gap = 1;
            if (gap < 0) gap = 0;
        }
        public void Draw(SpriteBatch batch)
        {
			int w = (int)Video.ScreenWidth;
			int h = (int)Video.ScreenHeight;
			// For example, h = 720 and gap 0.5 give y0 = 180 and y1 = 540, leaving the middle half
			// of the height open.
			int y0 = (int)((1 - gap) * h * 0.5f);
			int y1 = (int)(h * 0.5f + gap * h * 0.5f);
			Hud.DrawQuad(game.GraphicsDevice, new Rectangle(0, 0, w, y0), Color); //top
			Hud.DrawQuad(game.GraphicsDevice, new Rectangle(0, y1, w, h), Color); //bottom
			Hud.DrawQuad(game.GraphicsDevice, //left
				new Rectangle(0, y0, (int)((1 - gap) * Video.ScreenWidth * 0.5f), y1 - y0), Color);
			Hud.DrawQuad(game.GraphicsDevice, //right
				new Rectangle((int)(Video.ScreenWidth * 0.5f + gap * Video.ScreenWidth * 0.5f), y0, w, y1 - y0), Color);
        }
    }
}
