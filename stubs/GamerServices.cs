// Stand-in for the games console's gamer services (Guide, signed-in gamers, profiles), which
// MonoGame does not have. On this machine the OS user is the one gamer; message boxes go to the
// console and close at once; the game is always in trial mode and the marketplace buys nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public class GuideAlreadyVisibleException : Exception
    {
        public GuideAlreadyVisibleException(string message) : base(message)
        {
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Nothing is ever drawn over the game here.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// No purchase can be made on this machine, so the game stays unpaid.
        /// </summary>
        public static bool IsTrialMode
        {
            get { return true; }
        }

        /// <summary>
        /// Signs the machine's user in at PlayerIndex.One, the stand-in pad's, and raises
        /// SignedInGamer.SignedIn.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (SignedInGamer.SignedInGamers[PlayerIndex.One] == null)
                SignedInGamer.SignIn(new SignedInGamer(Environment.UserName, PlayerIndex.One));
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return CompletedResult.Complete((int?)focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return CompletedResult.End<int?>(result);
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: nothing can be bought on this machine.");
        }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent
        {
            get { return true; }
        }
    }

    public class GamerProfile
    {
        /// <summary>
        /// A blank placeholder picture kept beside this file.
        /// </summary>
        public Stream GetGamerPicture()
        {
            return typeof(GamerProfile).Assembly.GetManifestResourceStream("gamerpicture.png");
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        internal SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// The gamers signed in at each player index; null where nobody is.
    /// </summary>
    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            internal set { gamers[(int)index] = value; }
        }
    }

    public class SignedInGamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
#pragma warning disable CS0067
        public static event EventHandler<SignedOutEventArgs> SignedOut;
#pragma warning restore CS0067

        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        internal SignedInGamer(string gamertag, PlayerIndex playerIndex)
        {
            Gamertag = gamertag;
            PlayerIndex = playerIndex;
            Privileges = new GamerPrivileges();
        }

        public string Gamertag { get; private set; }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamerPrivileges Privileges { get; private set; }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return CompletedResult.Complete(new GamerProfile(), callback, state);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return CompletedResult.End<GamerProfile>(result);
        }

        internal static void SignIn(SignedInGamer gamer)
        {
            SignedInGamers[gamer.PlayerIndex] = gamer;
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs(gamer));
        }

        /// <summary>
        /// Everyone is signed out when the services end with the game. Nothing on this machine
        /// signs a gamer out while the game runs, so SignedOut is never raised here.
        /// </summary>
        internal static void SignOutAll()
        {
            for (int i = 0; i < 4; i++)
                SignedInGamers[(PlayerIndex)i] = null;
        }
    }
}
