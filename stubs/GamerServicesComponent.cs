// Stand-in for the games console's gamer services component, which MonoGame does not have.
// It also holds the stand-in gamepad, since this machine has none: one SDL virtual game
// controller (PlayerIndex.One), whose Start button is held while Enter is held on the keyboard.
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        private const string SdlLibrary = "libSDL2-2.0.so.0";
        private const int StartButton = 6;
        private const int LeftTriggerAxis = 4;
        private const int RightTriggerAxis = 5;

        [StructLayout(LayoutKind.Sequential)]
        private struct VirtualJoystickDesc
        {
            public ushort version;
            public ushort type;
            public ushort naxes;
            public ushort nbuttons;
            public ushort nhats;
            public ushort vendor_id;
            public ushort product_id;
            public ushort padding;
            public uint button_mask;
            public uint axis_mask;
            public IntPtr name;
            public IntPtr userdata;
            public IntPtr Update;
            public IntPtr SetPlayerIndex;
            public IntPtr Rumble;
            public IntPtr RumbleTriggers;
            public IntPtr SetLED;
            public IntPtr SendEffect;
        }

        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickAttachVirtualEx(ref VirtualJoystickDesc desc);

        [DllImport(SdlLibrary)]
        private static extern IntPtr SDL_JoystickOpen(int deviceIndex);

        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);

        [DllImport(SdlLibrary)]
        private static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        private IntPtr pad;
        private bool startHeld;

        public GamerServicesComponent(Game game) : base(game)
        {
            StorageDevice.TitleName = game.GetType().Assembly.GetName().Name;
        }

        public override void Initialize()
        {
            VirtualJoystickDesc desc = new VirtualJoystickDesc();
            desc.version = 1;
            desc.type = 1;
            desc.naxes = 6;
            desc.nbuttons = 15;
            desc.name = Marshal.StringToHGlobalAnsi("Stand-in Gamepad");
            int deviceIndex = SDL_JoystickAttachVirtualEx(ref desc);
            // A negative index means SDL could not attach the pad; pad then stays zero and Update
            // sends nothing.
            if (deviceIndex >= 0)
            {
                pad = SDL_JoystickOpen(deviceIndex);
                // A trigger axis at rest sits at the bottom of its range.
                SDL_JoystickSetVirtualAxis(pad, LeftTriggerAxis, short.MinValue);
                SDL_JoystickSetVirtualAxis(pad, RightTriggerAxis, short.MinValue);
            }
            else
            {
                Console.WriteLine("The stand-in gamepad could not be attached.");
            }
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            bool enterHeld = Keyboard.GetState().IsKeyDown(Keys.Enter);
            // Only changes are sent, so Start goes down and up with Enter.
            if (pad != IntPtr.Zero && enterHeld != startHeld)
            {
                SDL_JoystickSetVirtualButton(pad, StartButton, (byte)(enterHeld ? 1 : 0));
                startHeld = enterHeld;
            }
            StorageDevice.Poll();
            base.Update(gameTime);
        }

        protected override void Dispose(bool disposing)
        {
            SignedInGamer.SignOutAll();
            base.Dispose(disposing);
        }
    }
}
