using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CootieBug.Tests
{
    /// <summary>
    /// Runs a real Game1 as Program.Main does, in a process of its own (MonoGame cannot start a
    /// second game in one process), with a test script in lockstep: the script runs between two
    /// frames while the game waits, and Frames(n) lets the game run n frames. Keys reach the game
    /// as real SDL key events.
    /// </summary>
    public sealed class GameSession : GameComponent
    {
        private const string ChildFlag = "--game-test";
        private static readonly TimeSpan FrameTimeout = TimeSpan.FromSeconds(30);
        private static bool isChild;
        private readonly SemaphoreSlim gameTurn = new SemaphoreSlim(0);
        private readonly SemaphoreSlim scriptTurn = new SemaphoreSlim(0);
        private readonly Action<GameSession> script;
        private Thread thread;
        private volatile bool scriptDone;
        private Exception failure;

        public Game1 Game1 { get; }
        public int Frame { get; private set; }

        private GameSession(Game1 game, Action<GameSession> script) : base(game)
        {
            Game1 = game;
            this.script = script;
        }

        /// <summary>
        /// The storage stand-in's folder; each game process gets a new, empty data folder.
        /// </summary>
        public static string StorageFolder
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CootieBug"); }
        }

        /// <summary>
        /// From a test method: runs that same method again in a new process, where this call
        /// starts the game and runs the script; the test fails with the process's output.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Play(Action<GameSession> script)
        {
            if (isChild)
            {
                PlayHere(script);
                return;
            }
            MethodBase test = new StackFrame(1).GetMethod();
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(GameSession).Assembly.Location);
            start.ArgumentList.Add(ChildFlag);
            start.ArgumentList.Add(test.DeclaringType.FullName);
            start.ArgumentList.Add(test.Name);
            start.Environment["XDG_DATA_HOME"] = Directory.CreateTempSubdirectory("cootiebug-").FullName;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using Process process = Process.Start(start);
            var output = process.StandardOutput.ReadToEndAsync();
            var errors = process.StandardError.ReadToEndAsync();
            if (!process.WaitForExit(TimeSpan.FromMinutes(3)))
                process.Kill(true);
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, test.Name + " failed in its game process:\n" + output.Result + errors.Result);
        }

        /// <summary>
        /// The game process: runs the named test method, whose Play call starts the game.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 3 || args[0] != ChildFlag)
                return 2;
            isChild = true;
            try
            {
                Type type = typeof(GameSession).Assembly.GetType(args[1]);
                type.GetMethod(args[2]).Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }

        private static void PlayHere(Action<GameSession> script)
        {
            using Game1 game = new Game1();
            GameSession session = new GameSession(game, script);
            game.Components.Add(session);
            game.Run();
            session.thread.Join(FrameTimeout);
            if (session.failure != null)
                ExceptionDispatchInfo.Throw(session.failure);
            Assert.True(session.scriptDone, "the game ended before the script did");
        }

        public override void Update(GameTime gameTime)
        {
            Frame++;
            if (thread == null)
            {
                Game.Exiting += (sender, args) => { Exited = true; scriptTurn.Release(); };
                thread = new Thread(RunScript);
                thread.Start();
            }
            if (!scriptDone)
            {
                scriptTurn.Release();
                if (!gameTurn.Wait(FrameTimeout))
                    throw new TimeoutException("the test script did not hand back the frame");
            }
            if (scriptDone)
                Game.Exit();
            base.Update(gameTime);
        }

        private void RunScript()
        {
            try
            {
                scriptTurn.Wait();
                script(this);
            }
            catch (Exception e)
            {
                failure = e;
            }
            scriptDone = true;
            gameTurn.Release();
        }

        /// <summary>
        /// Whether the game has begun to exit.
        /// </summary>
        public volatile bool Exited;

        /// <summary>
        /// Lets the game run n more frames, or fewer if it exits.
        /// </summary>
        public void Frames(int n = 1)
        {
            for (int i = 0; i < n && !Exited; i++)
            {
                gameTurn.Release();
                if (!scriptTurn.Wait(FrameTimeout))
                    throw new TimeoutException("the game stopped running frames");
            }
        }

        /// <summary>
        /// Runs frames until the condition holds, at most the given seconds of game time.
        /// </summary>
        public void Until(Func<bool> condition, double seconds = 5)
        {
            for (int i = 0; !condition(); i++)
            {
                Assert.True(i < seconds * 60, "timed out waiting");
                Frames();
            }
        }

        /// <summary>
        /// A key pressed as a player presses it: down until the game has seen it for the given
        /// frames, then up. The game reads SDL's events once per tick, which can hold several
        /// frames, so each change is waited for.
        /// </summary>
        public void Press(Keys key, int frames = 1)
        {
            Push(0x300, key);
            Until(() => Keyboard.GetState().IsKeyDown(key), 1);
            Frames(frames - 1);
            Push(0x301, key);
            Until(() => Keyboard.GetState().IsKeyUp(key), 1);
        }

        /// <summary>
        /// Enter on the start screen stands for the pad's Start: sign-in, storage, then the menu.
        /// </summary>
        public void Join()
        {
            Press(Keys.Enter);
            Until(() => Game1.State == Game1.MENU_STATE);
        }

        /// <summary>
        /// From the menu: Play, then A on the intro and on the contract.
        /// </summary>
        public void TakeClient()
        {
            Press(Keys.Space);
            Assert.Equal(Game1.INTRO_STATE, Game1.State);
            Press(Keys.A);
            Assert.Equal(Game1.CONTRACT_STATE, Game1.State);
            Press(Keys.A);
            Assert.Equal(Game1.CUSTOMER_STATE, Game1.State);
        }

        /// <summary>
        /// Jabs with Space and waits until the swab is back and ready.
        /// </summary>
        public void Jab()
        {
            Press(Keys.Space);
            Until(() => !Get<bool>("isAttacking"), 3);
        }

        public T Get<T>(string field) { return Field<T>(Game1, field); }

        public void Set(string field, object value)
        {
            typeof(Game1).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Game1, value);
        }

        /// <summary>
        /// Reads an object's private field, where nothing public shows it.
        /// </summary>
        public static T Field<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern int SDL_PushEvent(byte[] sdlEvent);

        [DllImport("libSDL2-2.0.so.0")]
        private static extern uint SDL_GetWindowID(IntPtr window);

        /// <summary>
        /// Queues a real SDL key event (0x300 down, 0x301 up); the game reads it next frame.
        /// </summary>
        private static void Push(uint type, Keys key)
        {
            int sym;
            switch (key)
            {
                case Keys.Enter: sym = 13; break;
                case Keys.Escape: sym = 27; break;
                case Keys.Space: sym = 32; break;
                case Keys.Right: sym = 0x4000004F; break;
                case Keys.Left: sym = 0x40000050; break;
                case Keys.Down: sym = 0x40000051; break;
                case Keys.Up: sym = 0x40000052; break;
                default: sym = 'a' + (key - Keys.A); break;
            }
            byte[] e = new byte[56];
            BitConverter.GetBytes(type).CopyTo(e, 0);
            BitConverter.GetBytes(sym).CopyTo(e, 20);
            PushEvent(e);
        }

        /// <summary>
        /// Queues the window's focus being lost (13) or gained (12).
        /// </summary>
        public void Focus(bool gained)
        {
            byte[] e = new byte[56];
            BitConverter.GetBytes(0x200u).CopyTo(e, 0);
            BitConverter.GetBytes(SDL_GetWindowID(Game1.Window.Handle)).CopyTo(e, 8);
            e[12] = (byte)(gained ? 12 : 13);
            PushEvent(e);
            Until(() => Game1.IsActive == gained, 1);
        }

        private static void PushEvent(byte[] e)
        {
            Assert.Equal(1, SDL_PushEvent(e));
        }
    }
}
