using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Storage;

//
// Stories cartoon viewer gamephase.
// Inherit and load in content however you want; just add your frames to the frames[] list.
// Set everything you need for custom bg and text in subclass constructor.
//

namespace Explosive
{
    /// <summary>
    /// Stories cartoon viewer gamephase.
    /// </summary>
    public class CartoonViewer : GamePhase
    {
        public class Frame
        {
            public Texture2D image;
            public float delay;
            public Vector2 startPosition;
            public Vector2 endPosition;
            public Frame(Texture2D img, float time, Vector2 startPos, Vector2 endPos)
            {
                image = img;
                delay = time;
                startPosition = startPos;
                endPosition = endPos;
            }
        }

        private bool _begin = true;		        // if update() is the first
        protected static Texture2D bgTexture;	// background

        private Color bgColor = new Color(0, 0, 60, 80);

        private FadeEffect fade;

        /// <summary>
        /// Frames slide in at 6000 pixels per second, so a 1400 pixel trip takes under a quarter of
        /// a second.
        /// </summary>
        private float frameSpeed = 6000.0f;
        public float UnskippableTime = 0;
        protected List<Frame> frames = new List<Frame>();
        private Vector2 currentPos;

        // Указывает, верно ли текущая позиция спрайта верна для отрисовки.
        private bool addingFrame;

        // Номер выведенного фрейма
        private int currentFrame;

        private Rectangle rect;

        // Время показа текущего кадра
        private float frameTime = 0.0f;

        // Индикатор конца приколюхи.
        public bool Done = false;

        // определяет, рисовать ли подсказки управления
        public bool ShowCommands = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="g"></param>
        public CartoonViewer(Game1 g)
            : base(g)
        {
            // The phase starts behind a closed fade that opens over 0.3 seconds; no input is read
            // until it finishes.
            fade = new FadeEffect(game, FadeEffect.State.Closed, 0.3f);
        }

        /// <summary>
        /// Update method.
        /// </summary>
        /// <param name="dt"></param>
        public override void Update(float dt)
        {
            if (_begin)
            {
                _begin = false;
                // Requires at least one frame; the first one is shown at its resting place with no
                // slide.
                currentPos = frames[0].endPosition;
            }

            // fade-out
            if (!fade.Done)
            {
                fade.Update(dt);
                return;
            }

            // стоп - меняе кадры
            if (!Done)
            {
                frameTime += dt;
                if (frameTime >= frames[currentFrame].delay)
                    NextFrame();

                // если неотменяемое время закончилось...
                if (UnskippableTime <= 0)
                {

                    // Input is ignored until UnskippableTime has run down to zero.
                    if (game.KeyPressedOnce(Keys.OemComma) || game.KeyPressedOnce(Keys.OemPeriod) || game.ButtonPressedOnce(Buttons.A))
                        NextFrame();
                    if (game.ButtonPressedOnce(Buttons.B) || game.KeyPressedOnce(Keys.Enter) || game.KeyPressedOnce(Keys.Escape) || game.KeyPressedOnce(Keys.Back))
                        Terminate();
                }
                else
                    UnskippableTime -= dt;

                if (addingFrame)
                {
                    Frame cframe = frames[currentFrame];
                    Vector2 delta = Utils.SafeNormalize(cframe.endPosition - cframe.startPosition) * dt * frameSpeed;
                    // The step is clamped to the remaining distance so the frame lands exactly on
                    // its end position.
                    if (delta.Length() >= Vector2.Distance(currentPos, cframe.endPosition))
                    {
                        currentPos = cframe.endPosition;
                        addingFrame = false;
                    }
                    else
                    {
                        currentPos += delta;
                    }
                }
            }
            // Terminate replaces the fade with a closing one, so OnCartoonEnd runs only after the
            // screen has faded out.
            if (Done && fade.Done)
                OnCartoonEnd();

        }

        /// <summary>
        /// Вызыается после окончания последнего кадра анимации, по сути это переключение фазы.
        /// </summary>
        public virtual void OnCartoonEnd()
        {
 
        }

        /// <summary>
        /// Draw method.
        /// </summary>
        /// <param name="gfx"></param>
        /// <param name="batch"></param>
        public override void Draw(GraphicsDeviceManager gfx, SpriteBatch batch)
        {
            batch.Begin();
            

            // Рисуем фон.
            Viewport vp = gfx.GraphicsDevice.Viewport;
            batch.Draw(bgTexture, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);

            // Рисуем все выведенные фреймы, кроме текущего, серыми.
            for (int i = 0; i < currentFrame; i++)
                Hud.DrawSprite(batch, frames[i].image, frames[i].endPosition, Color.Gray);

            // Текущий фрейм рисуем цветным, т.к. он новый.
            Hud.DrawSprite(batch, frames[currentFrame].image, currentPos, Color.White);

            // нижняя подпись - следующий кадр запуска игры и пропуск мультяшки
            if (ShowCommands)
            {
                Hud.DrawSprite(batch, game.ButtonATexture, new Vector2(540, 900), Color.White);
                Hud.DrawText(batch, "Next", new Vector2(600, 900), Color.Green);
                Hud.DrawSprite(batch, game.ButtonBTexture, new Vector2(940, 900), Color.White);
                Hud.DrawText(batch, "Skip", new Vector2(1000, 900), Color.Green);
            }
            batch.End();
            // The fade is drawn while opening and after Done, so the closing fade stays on screen
            // once finished.
            if (!fade.Done || Done)
                fade.Draw(batch);
        }

        /// <summary>
        /// Draw Hud method.
        /// </summary>
        /// <param name="gfx"></param>
        /// <param name="batch"></param>
        public override void DrawHud(GraphicsDeviceManager gfx, SpriteBatch batch)
        {
            // no hud :D
        }

        private void NextFrame()
        {
            if (Done)
                return;
            // Advancing past the last frame ends the cartoon instead of indexing beyond the list.
            if (currentFrame == frames.Count - 1)
            {
                Terminate();
                return;
            }
            currentFrame++;
            currentPos = frames[currentFrame].startPosition;
            addingFrame = true;
            frameTime = 0;
        }

        private void Terminate()
        {
            fade = new FadeEffect(game, FadeEffect.State.Open, 0.3f);
            Done = true;
        }

        /// <summary>
        /// Set the background texture.
        /// </summary>
        public static Texture2D BackgroundTexture
        {
            set { bgTexture = value; }
        }
    }


    /// <summary>
    /// Frames for intro HD animation.
    /// </summary>
    class IntroCartoon : CartoonViewer
    {
        static private string[] frameFile = {
            "Images\\Cartoon\\1",
            "Images\\Cartoon\\2",
            "Images\\Cartoon\\3",
            "Images\\Cartoon\\4",
            "Images\\Cartoon\\5",
            "Images\\Cartoon\\6"
										  };

        /// <summary>
        /// Filled once by Load; it must run before any IntroCartoon is built, and a second Load
        /// would append duplicate textures.
        /// </summary>
        static private List<Texture2D> frameTex = new List<Texture2D>();

        public IntroCartoon(Game1 g)
            : base(g)
        {
            frames.Add(new Frame(
                frameTex[0],
                6.0f,                               // время показа кадра в секундах
                new Vector2(-1000, -1000),          // начальная позиция спрайта
                new Vector2(300, 200)));            // координаты левого верхнего угла спрайта

            frames.Add(new Frame(
                frameTex[1],
                5.0f,
                new Vector2(0, -1000),
                new Vector2(350, 220)));

            frames.Add(new Frame(
                frameTex[2],
                4.0f,
                new Vector2(1000, 100),
                new Vector2(280, 190)));

            frames.Add(new Frame(
                frameTex[3],
                4.0f,
                new Vector2(-1000, -1000),
                new Vector2(300, 200)));

            frames.Add(new Frame(
                frameTex[4],
                3.0f,
                new Vector2(1000, 500),
                new Vector2(300, 200)));

            frames.Add(new Frame(
                frameTex[5],
                8.0f,
                new Vector2(400, 2000),
                new Vector2(300, 200)));
        }

        public override void OnEnter()
        {
            game.ClearAllObjects();
            game.ReplayingDemo = false;
        }

        public override void OnCartoonEnd()
        {
            base.OnCartoonEnd();
            game.SetGamePhase(new HelpCartoon(game));
        }

        public static void Load(ContentManager content)
        {
            foreach (string s in frameFile)
                frameTex.Add(content.Load<Texture2D>(s));
            CartoonViewer.BackgroundTexture = content.Load<Texture2D>("Images\\Cartoon\\BG");
        }
    }

}
