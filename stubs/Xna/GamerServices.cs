// Stand-in for the XNA Framework 3.1 Gamer Services (no console, sign-in service or marketplace
// here): the game is unpaid, nobody is signed in, the marketplace can't be reached, and a message
// box waits for the host's number line. Only a test's own call signs a gamer in or sets trial mode
// off.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Microsoft.Xna.Framework.GamerServices {
    public enum GamerPresenceMode {
        AtMenu,
        Level,
        Paused,
        GameOver,
        WonTheGame
    }

    public enum MessageBoxIcon {
        Alert
    }

    public class GamerPresence {
        public GamerPresenceMode PresenceMode { get; set; }
        public int PresenceValue { get; set; }
    }

    public class SignedInGamer {
        private static List<SignedInGamer> signedInGamers = new List<SignedInGamer>();

        public static ReadOnlyCollection<SignedInGamer> SignedInGamers {
            get {
                return signedInGamers.AsReadOnly();
            }
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public string Gamertag { get; private set; }
        public GamerPresence Presence { get; private set; }

        internal static SignedInGamer SignIn(PlayerIndex playerIndex, string gamertag) {
            SignedInGamer gamer = new SignedInGamer();
            gamer.PlayerIndex = playerIndex;
            gamer.Gamertag = gamertag;
            gamer.Presence = new GamerPresence();
            signedInGamers.Add(gamer);
            return gamer;
        }

        internal static void SignOutAll() {
            signedInGamers.Clear();
        }
    }

    internal class MessageBoxResult : IAsyncResult {
        public object AsyncState { get; set; }
        public WaitHandle AsyncWaitHandle { get { return null; } }
        public bool CompletedSynchronously { get { return false; } }
        public bool IsCompleted { get; set; }
        public AsyncCallback Callback;
        public string Title;
        public int? Choice;
    }

    public static class Guide {
        private static bool guideOpen;

        /// <summary>
        /// The message box shown and not yet answered, or null.
        /// </summary>
        internal static MessageBoxResult messageBox;

        public static bool IsTrialMode { get; internal set; }

        public static bool IsVisible {
            get {
                return guideOpen || messageBox != null;
            }
        }

        internal static void Reset() {
            guideOpen = false;
            messageBox = null;
            IsTrialMode = true;
        }

        internal static void ToggleGuide() {
            guideOpen = !guideOpen;
        }

        public static void ShowMarketplace(PlayerIndex player) {
            throw new InvalidOperationException("The marketplace can't be reached from here.");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
                                                       int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state) {
            messageBox = new MessageBoxResult { AsyncState = state, Callback = callback, Title = title };
            if (Game.Echo) {
                Console.WriteLine(title);
                Console.WriteLine(text);
                Console.WriteLine(String.Join(Environment.NewLine, buttons.Select((b, i) => i + ": " + b)));
            }
            return messageBox;
        }

        /// <summary>
        /// Closes the open message box with the chosen button, then runs its callback.
        /// </summary>
        internal static void Answer(int choice) {
            MessageBoxResult result = messageBox;
            if (result == null) {
                return;
            }
            messageBox = null;
            result.Choice = choice;
            result.IsCompleted = true;
            if (result.Callback != null) {
                result.Callback(result);
            }
        }

        public static int? EndShowMessageBox(IAsyncResult result) {
            return ((MessageBoxResult)result).Choice;
        }
    }
}
