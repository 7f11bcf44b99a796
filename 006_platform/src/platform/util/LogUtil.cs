/*
 * Wraps an SLF4J logger so a message is written only when both the global logging switch in Vars
 * and the logger's level allow it. Each message is prefixed with a tag naming the logger and the
 * server node. Node details are looked up once, lazily, and shared by all instances through static
 * fields. Channel variants add the channel id and, where known, the player's profile, game and a
 * replay key. LogException sorts network and decoding exceptions into dropped, info, warn or error
 * output.
 */
using System;
using io.netty.channel;
using io.netty.handler.codec;
using platform.model.entity;
using platform.model.entity.vars;
using platform.service;
using org.slf4j;
using SocketException = System.Net.Sockets.SocketException;
using JString = java.lang.JString;
using JavaNumbers = java.lang.JavaNumbers;
using StringBuilder = System.Text.StringBuilder;

namespace platform.util {
    using Server = platform.model.entity.Server;
    public class LogUtil {
        /// <summary>
        /// Shared instances; 'http' writes under the logger name "resources".
        /// </summary>
        public static readonly LogUtil game = new LogUtil(LoggerFactory.GetLogger("game"));
        public static readonly LogUtil http = new LogUtil(LoggerFactory.GetLogger("resources"));

        /// <summary>
        /// Filled once by InitNode and shared by all instances.
        /// </summary>
        private static string nodeName;
        private static string ip;
        private static int port;
        private static string node;

        private readonly Logger logger;
        private string desc;

        public LogUtil(Logger logger) { this.logger = logger; }

        private static void InitNode() {
            if (node != null) return; // just to be sure...
            try {
                // If the server lookup or any of its getters throws, the config node id becomes
                // the name and "?" the ip. Port keeps its previous value, 0 if it was never set,
                // giving node "?:0".
                Server server = Server.FindByConfigId();
                nodeName = server.Name();
                ip = server.Ip();
                port = server.port;
            } catch (Exception) {
                nodeName = Config.NodeId();
                ip = "?";
            }
            node = ip + ":" + port;
        }

        private string Desc() {
            // Cached per instance; for the game logger on node N the tag is "(game:3.0.0@N)".
            // Building it also runs InitNode, which BuildChannel relies on for the static node
            // value.
            if (desc == null) {
                InitNode();
                desc = "(" + logger.GetName() + (":3.0.0") + "@" + nodeName + ")";
            }
            return desc;
        }

        public bool IsInfoEnabled() {
            return Vars.LoggingEnabled() && logger.IsInfoEnabled();
        }

        public bool IsWarnEnabled() {
            return Vars.LoggingEnabled() && logger.IsWarnEnabled();
        }

        public bool IsErrorEnabled() {
            return Vars.LoggingEnabled() && logger.IsErrorEnabled();
        }

        public void Info(string msg) {
            if (IsInfoEnabled()) logger.Info(BuildMsg(msg));
        }

        public void Info(string msg, Exception t) {
            if (IsInfoEnabled()) logger.Info(BuildMsg(msg), t);
        }

        public void Warn(string msg) {
            if (IsWarnEnabled()) logger.Warn(BuildMsg(msg));
        }

        public void Warn(string msg, Exception t) {
            if (IsWarnEnabled()) logger.Warn(BuildMsg(msg), t);
        }

        public void Warn(string msg, Channel channel) {
            if (IsWarnEnabled()) logger.Warn(BuildMsg(msg, channel));
        }

        public void Warn(string msg, Exception t, Channel channel) {
            // The exception is passed to SLF4J too, so its stack trace is logged, while the
            // message text shows only the exception's type name.
            if (IsWarnEnabled()) logger.Warn(BuildMsg(msg, t, channel), t);
        }

        public void Error(string msg) {
            if (IsErrorEnabled()) logger.Error(BuildMsg(msg));
        }

        public void Error(string msg, Exception t) {
            if (IsErrorEnabled()) logger.Error(BuildMsg(msg), t);
        }

        public void Error(string msg, Channel channel) {
            if (IsErrorEnabled()) logger.Error(BuildMsg(msg, channel));
        }

        public void Error(string msg, Exception t, Channel channel) {
            if (IsErrorEnabled()) logger.Error(BuildMsg(msg, t, channel), t);
        }

        public void LogException(string msg, Exception t, Channel c) {
            if (t is DataFormatException && t.Message.Contains("Reconnect")) return; // The player tried to reconnect.

            if (t is ObjectDisposedException) {
                // The server is shutting down, this is not much to worry about.
                Info(msg, t);
            } else if (t is System.IO.IOException || t is SocketException) {
                // A null message becomes empty so the Contains checks below can run.
                string ioMsg = t.Message ?? "";
                // Reset or aborted connections are dropped without logging. Broken pipes go to
                // info, timeouts to warn with channel details, and any other I/O failure to error.
                if (IsReset(t) ||
                    ioMsg.Contains("An existing connection was forcibly closed by the remote host") ||
                    ioMsg.Contains("An established connection was aborted by the software in your host machine")) {
                    // Connection reset or aborted, we don't need to collect all these.
                } else if (ioMsg.Contains("Broken pipe")) {
                    Info(msg, t); // This can happen when a game is abandoned, don't need to collect it.
                } else if (ioMsg.Contains("Connection timed out")) {
                    Warn(msg, t, c);
                } else {
                    Error(msg, t, c);
                }
            } else if (t is DecoderException) {
                Warn(msg, t, c);
            } else {
                Error(msg, t, c);
            }
        }

        private static bool IsReset(Exception t) {
            // Checks the exception itself and then only its direct inner exception, so a socket
            // error wrapped two levels deep is not treated as a reset.
            SocketException se =
                t as SocketException ??
                t.InnerException as SocketException;
            return se != null &&
                (se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset ||
                 se.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionAborted);
        }

        private string BuildMsg(string msg) {
            StringBuilder sb = new StringBuilder();
            BuildBasic(msg, sb);
            return sb.ToString();
        }

        private string BuildMsg(string msg, Channel channel) {
            StringBuilder sb = new StringBuilder();
            BuildBasic(msg, sb);
            BuildChannel(channel, sb);
            return sb.ToString();
        }

        private string BuildMsg(string msg, Exception t, Channel channel) {
            StringBuilder sb = new StringBuilder();
            // Uses the exception form of the prefix, "<tag> [<exception type>] msg", instead of
            // the plain "<tag> msg".
            BuildException(msg, t, sb);
            BuildChannel(channel, sb);
            return sb.ToString();
        }

        private void BuildException(string msg, Exception t, StringBuilder sb) {
            sb.Append(Desc());
            sb.Append(" [");
            sb.Append(t.GetType().Name);
            sb.Append("] ");
            sb.Append(msg);
        }

        private void BuildBasic(string msg, StringBuilder sb) {
            sb.Append(Desc());
            sb.Append(" ");
            sb.Append(msg);
        }

        private void BuildChannel(Channel c, StringBuilder sb) {
            // The newline is added even without a channel, so every channel-variant message ends
            // with one.
            sb.Append("\n");
            // From here, output stops at the first missing piece: no channel, no profile, or no
            // game.
            if (c == null) return;
            // "Channel: 1a2b"
            sb.Append("Channel: ");
            sb.Append(JavaNumbers.ToHexString((int) c.Id));
            sb.Append("\n");
            Profile profile = UserRegistry.ProfileFor(c);
            if (profile == null) return;
            // "Profile: name [id]"
            sb.Append("Profile: ");
            sb.Append(profile.name);
            sb.Append(" [");
            sb.Append(JString.ValueOf(profile.Id()));
            sb.Append("]");
            sb.Append("\n");
            battle.Game game = GameRegistry.GameFor(profile);
            if (game == null) return;
            // "Game: 998798 FIVE_MINUTE"
            sb.Append("Game: ");
            sb.Append(game.GameId());
            sb.Append(" ");
            sb.Append(JString.ValueOf(game.type));
            sb.Append("\n");
            // "Replay: 998798-white@ip:port"
            sb.Append("Replay: ");
            sb.Append(game.GameId());
            // The replay key records which side the profile plays: white if it equals the white
            // player's profile, black otherwise. The node address set by InitNode follows it.
            if (game.WhitePlayer().profile.Equals(profile)) {
                sb.Append("-white@");
                sb.Append(node);
                sb.Append("\n");
            } else {
                sb.Append("-black@");
                sb.Append(node);
                sb.Append("\n");
            }
        }
    }
}
