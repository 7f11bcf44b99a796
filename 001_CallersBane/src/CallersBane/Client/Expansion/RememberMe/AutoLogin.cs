using System;

namespace CallersBane.Client.Expansion.RememberMe
{
    /// <summary>
    /// Signing in again on a game that was closed, so that the caller is not asked for his name and his
    /// password every time. What is kept on this machine is the hash of the password the sign in sends,
    /// not the password itself.
    /// </summary>
    public sealed class AutoLogin
    {
        public const string TestRunArgument = "-cbtest";
        public const string NoAutoLoginArgument = "-no-autologin";
        public const string DisableVariable = "CALLERSBANE_NO_AUTOLOGIN";

        private readonly IRememberedLoginStore store;
        private readonly bool enabled;
        private RememberedLogin pending;
        private bool formSignIn;

        public AutoLogin(IRememberedLoginStore store, bool enabled)
        {
            this.store = store;
            this.enabled = enabled;
        }

        /// <summary>
        /// Automated runs are left out: signing in by hand is what they are built to exercise.
        /// </summary>
        public static AutoLogin ForThisClient()
            => new AutoLogin(new PlayerPrefsLoginStore(), !IsAutomatedRun(Environment.GetCommandLineArgs(), Environment.GetEnvironmentVariable(DisableVariable)));

        /// <summary>
        /// Any one of a test argument, the no-autologin argument or a non-empty disable variable
        /// turns auto login off.
        /// </summary>
        public static bool IsAutomatedRun(string[] args, string disableVariable)
            => IsTestRun(args) || Array.IndexOf(args, NoAutoLoginArgument) >= 0 || !string.IsNullOrEmpty(disableVariable);

        /// <summary>A test run passes an argument starting with <c>-cbtest</c>.</summary>
        public static bool IsTestRun(string[] args) => Array.Exists(args, a => a.StartsWith(TestRunArgument, StringComparison.Ordinal));

        /// <summary>
        /// The login to offer on a server, if the caller is remembered there — otherwise the form waits
        /// for his name and his password as it always has.
        /// </summary>
        public RememberedLogin For(string server)
        {
            if (!enabled || string.IsNullOrEmpty(server)) return null;
            var login = store.Load();
            // A remembered login is offered only on the server it was kept for, compared without
            // case.
            return login != null && string.Equals(login.Server, server, StringComparison.OrdinalIgnoreCase) ? login : null;
        }

        /// <summary>
        /// The sign in form asking for a connection, and what it was asked to remember. Nothing is kept
        /// yet, because the answer to it may be that the name or the password was not right.
        /// </summary>
        public void SigningIn(string server, string user, string passwordHash, bool remember)
        {
            // Marked so that SignedIn acts only on sign ins from the form, not automatic ones.
            formSignIn = true;
            pending = remember ? new RememberedLogin(server, user, passwordHash) : null;
        }

        /// <summary>
        /// A successful sign in: what the form asked to remember is kept, or what was kept is let go of —
        /// but only for a sign in made from the form.
        /// </summary>
        public void SignedIn()
        {
            if (!enabled || !formSignIn) return;
            // Signing in from the form without asking to be remembered wipes an earlier kept
            // login.
            if (pending != null) store.Save(pending); else store.Clear();
            formSignIn = false;
            pending = null;
        }

        /// <summary>Drops the remembered login.</summary>
        public void Forget() { if (enabled) store.Clear(); }

        /// <summary>What the sign out link at the top of the sign in form does to the name in it.</summary>
        public void SignOut(GlobalSettings.User user) { user.name.value = string.Empty; Forget(); }
    }
}
