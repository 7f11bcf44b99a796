/*
 * Appends JSON-encoded game messages to one log file per game id and reads a file back as a single
 * string. The static constructor creates the log directory, ignoring failures. It also starts a
 * background thread that every five minutes deletes files in that directory older than ten days.
 * Writes from all games share one lock, and ShouldLog keeps simulations, spectate clones, OTHER
 * games and the default game type out of the log.
 */
using java.lang;
using platform;
using platform.message;
using platform.message.battle;
using platform.service;
using platform.util;
using battle.update;

namespace battle.util
{
    public class GameLog
    {
        public const int DaysToKeepLogs = 10;
        
        /// <summary>
        /// Production, stage and prod-test modes log to a fixed system directory; every other mode
        /// uses the user's home directory.
        /// </summary>
        private static readonly string path = Config.IsProdMode() || Config.IsStageMode() || Config.IsProdTestMode() ? "/var/log/scrollsd/game_log/"
            : UserHome() + "/game_log/";

        private static readonly object writeLock = new object();

        private class GameLogCleanup
        {
            public void Start()
            {
                new System.Threading.Thread(Run) { IsBackground = true, Name = "game-log-cleanup" }.Start();
            }

            public void Run()
            {
                while (true)
                {
                    Step();
                    try
                    {
                        System.Threading.Thread.Sleep(5 * 60 * 1000);
                    }
                    catch (System.Threading.ThreadInterruptedException)
                    {
                    }
                }
            }

            internal void Step()
            {
                try
                {
                    long now = JavaSystem.CurrentTimeMillis();
                    string[] files = System.IO.Directory.GetFiles(path);
                    foreach (string filePath in files)
                    {
                        // The write time is converted to milliseconds since the Unix epoch to
                        // match CurrentTimeMillis; the limit is 10 × 86,400,000 = 864,000,000 ms.
                        long lastModified = (long)(System.IO.File.GetLastWriteTimeUtc(filePath) - new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).TotalMilliseconds;
                        if (now - lastModified > (long)DaysToKeepLogs * 24L * 60L * 60L * 1000L)
                        {
                            System.IO.File.Delete(filePath);
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // Any error ends this pass early; the next pass runs five minutes later.
                    LogUtil.game.Error("Could not clean up old game log files.", e);
                }
            }
        }

        static GameLog()
        {
            try
            {
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }
            }
            catch (System.Exception)
            {
            }
            new GameLogCleanup().Start();
        }

        private static string UserHome()
        {
            // Falls back to the OS user profile folder when the user.home property is null.
            return JavaSystem.GetProperty("user.home") ?? System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
        }

        public static string Get(long? gameId)
        {
            string logPath = GetFilename(gameId);
            if (!System.IO.File.Exists(logPath))
            {
                bool windows = System.Environment.OSVersion.Platform == System.PlatformID.Win32NT;
                throw new System.IO.FileNotFoundException(logPath + (windows ? " (The system cannot find the file specified)" : " (No such file or directory)"));
            }
            System.Text.StringBuilder result = new System.Text.StringBuilder();
            // Line breaks are dropped when joining, so "a\nb" reads back as "ab"; an empty file
            // raises InvalidOperationException.
            using (System.IO.StringReader reader = new System.IO.StringReader(System.IO.File.ReadAllText(logPath, MessageCenter.OutgoingCharset)))
            {
                string line = reader.ReadLine();
                if (line == null)
                {
                    throw new System.InvalidOperationException("No line found");
                }
                do
                {
                    result.Append(line);
                    string next = reader.ReadLine();
                    line = next;
                }
                while (line != null);
            }
            return result.ToString();
        }

        public static void WriteGameInfo(Game game, GameInfo gameInfo)
        {
            WriteMessage(game, gameInfo);
        }

        public static void WriteGameState(Game game, GameState gameState)
        {
            WriteMessage(game, gameState);
        }

        public static void WriteNewEffects(Game game, EffectsPoster.NewEffects effects)
        {
            WriteMessage(game, effects);
        }

        public static void WriteChatMessage(Game game, Message chatMessage)
        {
            WriteMessage(game, chatMessage);
        }

        private static void WriteMessage(Game game, Message msg)
        {
            if (!ShouldLog(game))
            {
                return;
            }
            // Encoding happens outside the lock; only the file append is serialized.
            string messageString = JsonMessageEncoder.Encode(msg);
            try
            {
                string file = GetFilename(game.GameId());
                lock (writeLock)
                {
                    System.IO.File.AppendAllText(file, messageString, MessageCenter.OutgoingCharset);
                }
            }
            catch (System.IO.IOException e)
            {
                // Only IOExceptions are logged here; other failures reach the caller.
                LogUtil.game.Error("Could not write game log.", e);
            }
        }

        private static string GetFilename(long? gameId)
        {
            return path + "game-" + JString.ValueOf((object)gameId) + ".log";
        }

        public static bool ShouldLog(Game game)
        {
            if (game.IsSimulation())
            {
                return false;
            }
            if (game.IsSpectateClone())
            {
                return false;
            }
            if (game.GetGameType() == Game.GameType.OTHER)
            {
                return false;
            }
            return game.GetGameType() != default(Game.GameType);
        }
    }
}
