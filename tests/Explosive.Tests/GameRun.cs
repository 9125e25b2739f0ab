using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Explosive.Tests
{
    /// <summary>
    /// The game as Program.Main makes it (Game1 plus the gamepad stand-in), stepped frame by
    /// frame: each frame pumps SDL's events into MonoGame, as its own run loop does, then runs
    /// one Tick. Keys go in as SDL key events, pad buttons through the stand-in.
    /// </summary>
    public sealed class GameRun : IDisposable
    {
        public readonly Game1 Game;
        public readonly VirtualGamePad Pad;
        readonly MethodInfo pumpEvents;
        readonly object platform;

        /// <summary>
        /// Each run starts with no score file unless keepScores asks for the one an earlier run
        /// of the same test saved. Music is off, as after M, unless music asks for it: in
        /// MonoGame 3.8.3 a song that ends on the streaming thread while this thread stops or
        /// plays one can deadlock both (MonoGame issue 9460), and the placeholder songs are one
        /// second long.
        /// </summary>
        public GameRun(bool paid = false, bool keepScores = false, bool music = false)
        {
            if (!keepScores && Directory.Exists(StorageFolder))
                Directory.Delete(StorageFolder, true);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", StorageFolder);
            Guide.IsTrialMode = !paid;
            Game = new Game1();
            if (!music)
                Game.MusicOn = false;
            Pad = VirtualGamePad.Attach(Game);
            platform = typeof(Game).GetField("Platform", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);
            pumpEvents = platform.GetType().GetMethod("SdlRunLoop", BindingFlags.NonPublic | BindingFlags.Instance);
            Frames(1);
            Game.graphics.SynchronizeWithVerticalRetrace = false;
            Game.graphics.ApplyChanges();
        }

        public object Phase
        {
            get { return typeof(Game1).GetField("gamePhase", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); }
        }

        /// <summary>
        /// Game.Exit asks the SDL platform to stop by counting up its _isExiting, which is what
        /// ends Game.Run's loop; Exiting is raised only after that loop, and this harness steps
        /// frames itself.
        /// </summary>
        public bool ExitRequested
        {
            get { return (int)platform.GetType().GetField("_isExiting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(platform) > 0; }
        }

        public static readonly string StorageFolder = Path.Combine(Path.GetTempPath(), "explosive-tests-" + Environment.ProcessId);

        /// <summary>
        /// Each frame is one fixed 1/60 s step of game time, however long it takes to run: the
        /// game's clock is told that exactly one step is due.
        /// </summary>
        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                pumpEvents.Invoke(platform, null);
                var timer = (Stopwatch)GameField("_gameTimer").GetValue(Game);
                if (timer != null)
                {
                    GameField("_previousTicks").SetValue(Game, timer.Elapsed.Ticks);
                    GameField("_accumulatedElapsedTime").SetValue(Game, Game.TargetElapsedTime);
                }
                if (++frame % DrawEvery != 0)
                    Game.SuppressDraw();
                Game.RunOneFrame();
            }
        }

        // Drawing a 1920x1080 frame in software takes longer than updating it; one in ten is drawn.
        const int DrawEvery = 10;
        int frame;

        static FieldInfo GameField(string name)
        {
            return typeof(Game).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
        }

        /// <summary>Steps until the condition holds; fails after maxFrames.</summary>
        public void Until(Func<bool> condition, int maxFrames, string what)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Frames(1);
            Assert.True(condition(), "never happened: " + what);
        }

        public void Key(Keys key)
        {
            KeyDown(key);
            Frames(2);
            KeyUp(key);
            Frames(2);
        }

        public void KeyDown(Keys key) { PushKey(0x300, key); }
        public void KeyUp(Keys key) { PushKey(0x301, key); }

        public void Press(Buttons buttons)
        {
            Pad.Hold(buttons, true);
            Frames(2);
            Pad.Hold(buttons, false);
            Frames(2);
        }

        public static string Title(Menu menu)
        {
            return (string)typeof(Menu).GetField("title", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        public static System.Collections.Generic.List<string> Items(Menu menu)
        {
            return (System.Collections.Generic.List<string>)typeof(Menu).GetField("items", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(menu);
        }

        /// <summary>Moves the highlight to the named item of the open menu and selects it.</summary>
        public void Choose(string item)
        {
            int index = Items(Game.CurrentMenu).IndexOf(item);
            Assert.True(index >= 0, "no item " + item + " in " + Title(Game.CurrentMenu));
            for (int i = 0; i < 10 && Game.CurrentMenu.HilitedItem < index; i++)
                Key(Keys.Down);
            for (int i = 0; i < 10 && Game.CurrentMenu.HilitedItem > index; i++)
                Key(Keys.Up);
            Assert.Equal(index, Game.CurrentMenu.HilitedItem);
            Key(Keys.Enter);
        }

        /// <summary>
        /// From the title: Main, Play, "Stage n", as a player starts a game; Stage 1's intro
        /// cartoon and help note are skipped with pad B. Opening a stage past the first takes a
        /// player minutes of boss fights, so the unlocked tier is set, after the main menu opened
        /// (the score file loaded then carries its own).
        /// </summary>
        public void StartStage(int stage, int unlockedTier = 1)
        {
            Key(Keys.Enter);
            Game.UnlockedTier = unlockedTier;
            Choose("Play");
            Choose("Stage " + stage);
            if (stage == 1)
            {
                // The cartoon opens behind a 0.3 s fade that takes no input, the help note
                // waits out its unskippable time.
                Frames(20);
                Press(Buttons.B);
                Until(() => Phase is HelpCartoon, 30, "the help note");
                var help = (HelpCartoon)Phase;
                Until(() => help.UnskippableTime <= 0, 90, "the help note taking input");
                Press(Buttons.B);
            }
            Until(() => Phase is PlayPhase, 30, "play");
        }

        /// <summary>
        /// Skips levels with game.NextLevel(), bonus rounds and bosses included, as a player would
        /// take many minutes to finish them.
        /// </summary>
        public void NextLevelUntil(string map)
        {
            for (int i = 0; i < 200 && Game.mapManager.currentMapFile != map; i++)
            {
                Game.NextLevel();
                Frames(1);
            }
            Assert.Equal(map, Game.mapManager.currentMapFile);
        }

        /// <summary>The debug key LeftShift+K takes the last life; steps until the game is over.</summary>
        public void LoseAllLives()
        {
            KeyDown(Keys.LeftShift);
            Key(Keys.K);
            KeyUp(Keys.LeftShift);
            Until(() => Game.GameOver, 600, "game over");
        }

        public void Dispose()
        {
            Guide.IsTrialMode = true;
            // A song that ends while the game is being disposed would restart on the audio thread
            // after its streamer is gone.
            MediaPlayer.Stop();
            Game.Dispose();
        }

        /// <summary>
        /// MonoGame reads the pointer from the X server, so the mouse moves and clicks there,
        /// through XTest, in the game window's pixels (the window fills the screen).
        /// </summary>
        public void MouseTo(Vector2 pixel)
        {
            var bounds = Game.Window.ClientBounds;
            XTestFakeMotionEvent(Display, -1, bounds.X + (int)Math.Round(pixel.X), bounds.Y + (int)Math.Round(pixel.Y), 0);
            XSync(Display, false);
            Frames(2);
        }

        public void MouseButton(bool left, bool down)
        {
            XTestFakeButtonEvent(Display, left ? 1u : 3u, down, 0);
            XSync(Display, false);
            Frames(2);
        }

        static readonly IntPtr Display = XOpenDisplay(null);

        [DllImport("libX11.so.6")]
        static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        static extern int XSync(IntPtr display, bool discard);

        [DllImport("libXtst.so.6")]
        static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, ulong delay);

        [DllImport("libXtst.so.6")]
        static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, ulong delay);

        [StructLayout(LayoutKind.Explicit, Size = 56)]
        struct KeyboardEvent
        {
            [FieldOffset(0)] public uint Type;
            [FieldOffset(12)] public byte State;
            [FieldOffset(20)] public int Sym;
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(ref KeyboardEvent e);

        static void PushKey(uint type, Keys key)
        {
            var e = new KeyboardEvent { Type = type, State = (byte)(type == 0x300 ? 1 : 0), Sym = Sym(key) };
            SDL_PushEvent(ref e);
        }

        // SDL key codes: letters and digits are their lower-case characters, the others fixed.
        static int Sym(Keys key)
        {
            if (key >= Keys.A && key <= Keys.Z) return 'a' + (key - Keys.A);
            if (key >= Keys.D0 && key <= Keys.D9) return '0' + (key - Keys.D0);
            switch (key)
            {
                case Keys.Enter: return 13;
                case Keys.Escape: return 27;
                case Keys.Back: return 8;
                case Keys.Space: return 32;
                case Keys.OemComma: return ',';
                case Keys.OemPeriod: return '.';
                case Keys.Right: return 0x4000004F;
                case Keys.Left: return 0x40000050;
                case Keys.Down: return 0x40000051;
                case Keys.Up: return 0x40000052;
                case Keys.LeftShift: return 0x400000E1;
            }
            throw new ArgumentException("no SDL key code for " + key);
        }
    }
}
