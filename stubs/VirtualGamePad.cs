// Stand-in for an Xbox controller, which these machines lack: a virtual game controller on SDL
// (the library MonoGame DesktopGL already loads), which MonoGame reports as a connected GamePad.
// Every frame its buttons follow keys that play itself does not read: Left/Right arrows = D-pad
// left/right, Z = A, X = B. Tests may also hold its buttons directly.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    public class VirtualGamePad : GameComponent
    {
        const string Sdl = "libSDL2-2.0.so.0";
        const int GameControllerType = 1;

        // SDL's game controller button order, which its virtual controllers map one to one.
        static readonly Buttons[] order = {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        readonly IntPtr joystick;
        Buttons held;

        VirtualGamePad(Game game, IntPtr joystick)
            : base(game)
        {
            this.joystick = joystick;
        }

        /// <summary>
        /// Call after the Game is constructed (SDL is up) and before Run, so MonoGame sees the
        /// controller arrive.
        /// </summary>
        public static VirtualGamePad Attach(Game game)
        {
            int index = SDL_JoystickAttachVirtual(GameControllerType, 6, order.Length, 0);
            var pad = new VirtualGamePad(game, SDL_JoystickOpen(index));
            game.Components.Add(pad);
            return pad;
        }

        public void Hold(Buttons buttons, bool down)
        {
            held = down ? held | buttons : held & ~buttons;
            Apply(Keyboard.GetState());
        }

        public override void Update(GameTime gameTime)
        {
            Apply(Keyboard.GetState());
        }

        void Apply(KeyboardState keys)
        {
            Buttons down = held;
            if (keys.IsKeyDown(Keys.Left)) down |= Buttons.DPadLeft;
            if (keys.IsKeyDown(Keys.Right)) down |= Buttons.DPadRight;
            if (keys.IsKeyDown(Keys.Z)) down |= Buttons.A;
            if (keys.IsKeyDown(Keys.X)) down |= Buttons.B;

            for (int i = 0; i < order.Length; i++)
                SDL_JoystickSetVirtualButton(joystick, i, (byte)((down & order[i]) != 0 ? 1 : 0));
        }
    }
}
