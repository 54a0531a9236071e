// Stand-in for the console's Microsoft.Xna.Framework.GamerServices (sign-in, Guide, message
// boxes, marketplace, trial), which MonoGame does not have: one local gamer is signed in on
// controller one, the game is always in trial (unpaid) unless a test sets it otherwise, a
// message box writes its title and text to the console and closes dismissed, and the
// marketplace changes nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Audio;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        private static bool _isTrialMode = true;

        public static bool IsTrialMode
        {
            get { return _isTrialMode; }
        }

        /// <summary>
        /// For tests only: the stand-in has no purchase, so nothing else ends the trial.
        /// </summary>
        internal static void SetTrialModeForTest(bool trial)
        {
            _isTrialMode = trial;
        }

        /// <summary>
        /// No system overlay is ever shown: message boxes close at once.
        /// </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Writes the box to the console and closes it dismissed: the callback runs at once and
        /// EndShowMessageBox answers no button.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine("[Message box] " + title + ": " + text);
            MessageBoxResult result = new MessageBoxResult(state);
            if (callback != null)
                callback(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return null;
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("[Marketplace] not available here");
        }

        /// <summary>
        /// Signs the local gamer in on controller one.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignedInGamers.SignIn(PlayerIndex.One);
        }

        private class MessageBoxResult : IAsyncResult
        {
            private object _state;

            public MessageBoxResult(object state)
            {
                _state = state;
            }

            public object AsyncState { get { return _state; } }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag;
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public readonly PlayerIndex PlayerIndex;

        public SignedInGamer(PlayerIndex playerIndex, string gamertag)
        {
            PlayerIndex = playerIndex;
            Gamertag = gamertag;
        }

        public bool IsSignedInToLive
        {
            get { return true; }
        }

        /// <summary>
        /// The default microphone is the signed-in gamer's headset.
        /// </summary>
        public bool IsHeadset(Microphone microphone)
        {
            return microphone != null && microphone == Microphone.Default;
        }

        internal static void RaiseSignedOut(SignedInGamer gamer)
        {
            if (SignedOut != null)
                SignedOut(null, new SignedOutEventArgs(gamer));
        }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public readonly SignedInGamer Gamer;

        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }
    }

    /// <summary>
    /// The gamers by controller. The gamertag comes from the GAMERTAG environment setting, else
    /// the user name.
    /// </summary>
    public class SignedInGamerCollection
    {
        private SignedInGamer[] _gamers = new SignedInGamer[4];

        public SignedInGamerCollection()
        {
            SignIn(PlayerIndex.One);
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return _gamers[(int)index]; }
        }

        internal void SignIn(PlayerIndex index)
        {
            if (_gamers[(int)index] == null)
                _gamers[(int)index] = new SignedInGamer(index, Environment.GetEnvironmentVariable("GAMERTAG") ?? Environment.UserName);
        }

        /// <summary>
        /// For tests: signs the gamer out and raises SignedInGamer.SignedOut.
        /// </summary>
        internal void SignOut(PlayerIndex index)
        {
            SignedInGamer gamer = _gamers[(int)index];
            _gamers[(int)index] = null;
            if (gamer != null)
                SignedInGamer.RaiseSignedOut(gamer);
        }
    }
}
