using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using CallersBane.Client.Expansion.RememberMe;
using UnityEngine;

namespace CallersBane.Client.Expansion.ReleaseServer
{
    /// <summary>What is known of the game as it was shipped.</summary>
    public static class ReleasePlayer
    {
        /// <summary>
        /// Computed once for the session. Both this and Pin depend on build_info.txt in the data
        /// folder.
        /// </summary>
        private static readonly Lazy<string> ShownVersion = new Lazy<string>(() => File.Exists(Path.Combine(Unity6PlayerFiles.DataFolder(Application.streamingAssetsPath), "build_info.txt"))
            ? Application.version : SharedConstants.getGameVersion().ToString());

        /// <summary>The server that ships with this build, if the shipped list names one by keyword.</summary>
        public static ServerPin Pin(string shippedList)
        {
            string[] args = Environment.GetCommandLineArgs();
            // A test run is never treated as a release.
            bool released = !Application.isEditor && !AutoLogin.IsTestRun(args)
                && File.Exists(Path.Combine(Unity6PlayerFiles.DataFolder(Application.streamingAssetsPath), "build_info.txt"));
            // The no-autologin argument keeps the pin but stops it connecting at start.
            return ServerPin.From(shippedList, released, Array.IndexOf(args, AutoLogin.NoAutoLoginArgument) < 0);
        }

        /// <summary>The release's own version on a build that ships build info, the game version otherwise.</summary>
        public static string Version() => ShownVersion.Value;
    }

    /// <summary>
    /// The server a release of the game ships pinned to, if it ships one. Under a pin the list shown is
    /// that server's alone.
    /// </summary>
    public sealed class ServerPin
    {
        /// <summary>The word a shipped server list names the release's own server by.</summary>
        public const string Keyword = "release";

        private readonly LoginServer server;

        private ServerPin(LoginServer server, bool connectsAtStart)
        {
            this.server = server;
            // Without a server there is nothing to connect to, whatever was asked.
            ConnectsAtStart = server != null && connectsAtStart;
        }

        public bool Pinned => server != null;
        public string Name => server?.name;
        public IpPort Address => server?.address;

        /// <summary>Whether the launcher goes straight to signing in rather than being handed a server list to choose from.</summary>
        public bool ConnectsAtStart { get; }

        public static ServerPin From(string shippedList, bool releasePlayer, bool connectsAtStart)
        {
            if (!releasePlayer) return new ServerPin(null, false);
            // The first server the list names by the keyword; with none, name is null and nothing
            // matches, so no pin.
            string name = LoginServer.listValues(shippedList, Keyword).FirstOrDefault();
            return new ServerPin(LoginServer.serverListFromString(shippedList ?? string.Empty).FirstOrDefault(s => s.name == name), connectsAtStart);
        }

        /// <summary>What a list is narrowed to under a pin — the list given when there is no pin to answer to.</summary>
        internal List<LoginServer> Servers(List<LoginServer> list) => Pinned ? new List<LoginServer> { server } : list;
    }
}
