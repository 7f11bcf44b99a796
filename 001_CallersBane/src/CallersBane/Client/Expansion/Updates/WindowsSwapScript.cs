/*
 * Builds the argument line that makes cmd.exe carry out the Windows swap in a single command. The
 * command waits for the game process to exit, moves each top-level entry of the install into the
 * old folder, and moves the staged entries into place. If any move fails, it puts everything back
 * and records the failure. It writes its outcome to the request's result and log files. With
 * Launch set, it starts the new build, and if the result file is still there after the wait, it
 * restores and restarts the previous build. Every path and name passes through Quote or Plain,
 * which reject characters that would break the command, and the finished line is checked against
 * MaxLength.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// The Windows half of <see cref="SwapRequest"/>: the whole swap is one cmd command line,
    /// which is what lets the process that started it exit first.
    /// </summary>
    public static class WindowsSwapScript
    {
        /// <summary>The longest command line cmd accepts.</summary>
        public const int MaxLength = 8191;

        /// <summary>Everything that makes this an update, using <c>system32</c>'s commands rather than whatever PATH means right now.</summary>
        public static string Arguments(SwapRequest request, string system32)
        {
            InstallLocation install = request.Install;
            string build = request.Build;
            // Invariant culture keeps the numbers as plain ASCII digits inside the command.
            string pid = request.ProcessId.ToString(CultureInfo.InvariantCulture);
            string tries = request.Tries.ToString(CultureInfo.InvariantCulture);
            string logFile = Quote(request.LogFile);
            string resultFile = Quote(request.ResultFile);
            // ping takes the place of a sleep command, which Windows does not ship.
            string tick = Quote(system32 + "\\PING.EXE") + " -n 2 127.0.0.1 >nul";
            // Each of these is "dir\%~e", where %~e is the for-loop's current entry with its
            // quotes removed. They only mean something inside the loops below.
            string entry = EntryIn(install.Root);
            string entryNew = EntryIn(install.NewDir);
            string entryOld = EntryIn(install.OldDir);
            string entries = EntryList(request, false);
            // Restoring walks the entries in reverse order.
            string reversed = EntryList(request, true);

            StringBuilder relaunch = new StringBuilder();
            foreach (string argument in request.RelaunchArguments)
            {
                // Each relaunch argument must pass IsPlain before it is wrapped in quotes.
                // Otherwise the call throws ArgumentException.
                if (!UpdateSettings.IsPlain(argument))
                    throw new ArgumentException("not an argument the swap can pass on: " + argument);
                relaunch.Append(" \"").Append(argument).Append('"');
            }

            // start takes its first quoted argument as the window title, so "" leaves the title
            // empty. /D sets the working folder, and /MIN is added for a background relaunch.
            string startGame = "(start \"\"" + (request.Background ? " /MIN" : string.Empty) + " /D " + Quote(install.Root) + " " + Quote(install.Root + "\\" + Plain(install.ExeName)) + relaunch + ")";
            // The game's process, by its id and its image name together.
            string alive = "(" + Quote(system32 + "\\tasklist.exe") + " /NH /FI \"PID eq " + pid + "\" /FI \"IMAGENAME eq " + Plain(install.ExeName) + "\" 2>nul | " + Quote(system32 + "\\find.exe") + " \"" + pid + "\" >nul)";
            // Every move is tried a few times, a second apart, against a transient hold on a path.
            string park = "(for %e in (" + entries + ") do @((for /L %t in (1,1," + tries + ") do @if not defined CB_SWAP_FAILED if exist " + entry + " (move /y " + entry + " " + entryOld + " >nul 2>&1 || " + tick + ")) & (if exist " + entry + " set \"CB_SWAP_FAILED=1\")))";
            string place = "(for %e in (" + entries + ") do @((for /L %t in (1,1," + tries + ") do @if not defined CB_SWAP_FAILED if exist " + entryNew + " (move /y " + entryNew + " " + entry + " >nul 2>&1 || " + tick + ")) & (if exist " + entryNew + " set \"CB_SWAP_FAILED=1\")))";
            // A staged entry is sent back to the new folder only if that slot is free, and then
            // the parked entry returns to the install.
            string restoreAll = "(for %e in (" + reversed + ") do @((if not exist " + entryNew + " if exist " + entry + " move /y " + entry + " " + entryNew + " >nul 2>&1) & (if exist " + entryOld + " move /y " + entryOld + " " + entry + " >nul 2>&1)))";
            // Unlike alive, this matches any process with the game's image name, however it was
            // started.
            string running = "(" + Quote(system32 + "\\tasklist.exe") + " /NH /FI \"IMAGENAME eq " + Plain(install.ExeName) + "\" 2>nul | " + Quote(system32 + "\\find.exe") + " /I \"" + Plain(install.ExeName) + "\" >nul)";
            string newName, oldName;
            // When both staging folders lie inside the install, the restore switches into the
            // install folder and uses paths relative to it. Otherwise it uses restoreAll with
            // absolute paths.
            string restore = !Inside(install, out newName, out oldName)
                ? restoreAll
                : "(cd /d " + Quote(install.Root) + " && (for %e in (" + reversed + ") do @((if not exist \"" + newName + "\\%~e\" if exist \"%~e\" move /y \"%~e\" \"" + newName + "\\%~e\" >nul 2>&1) & (if exist \"" + oldName + "\\%~e\" move /y \"" + oldName + "\\%~e\" \"%~e\" >nul 2>&1))))";
            // After the launch: a result the new build never picked up means it did not start,
            // so the previous build is put back and started instead.
            string watch = " & (if defined CB_SWAP_DONE ((for /L %s in (1,1," + request.StartWait.ToString(CultureInfo.InvariantCulture) + ") do @if exist " + resultFile + " (" + tick + ")) & (if exist " + resultFile + " (" + running + " || ((>>" + logFile + " echo build " + build + " did not start: the previous build is back) & " + restore + " & (>" + resultFile + " echo failed " + build + " did not start) & " + startGame + ")))))";
            string startIt = request.Launch ? " & " + startGame + watch : string.Empty;
            string oldFolder = Quote(install.OldDir);
            // The old folder is emptied and recreated before parking. Only a clean swap writes ok
            // and sets CB_SWAP_DONE, which the watch step depends on.
            string swap = "((if exist " + oldFolder + " rd /s /q " + oldFolder + ") & (md " + oldFolder + ") & " + park + " & " + place + " & (if defined CB_SWAP_FAILED ((>>" + logFile + " echo a move failed: moving the installed build back) & " + restoreAll + " & (>" + resultFile + " echo failed " + build + " could not move the build's files)) else ((>" + resultFile + " echo ok " + build + ") & (>>" + logFile + " echo ok " + build + ") & (set \"CB_SWAP_DONE=1\"))))";
            // The flags are cleared first, so values inherited from the environment cannot skip a
            // step. The wait loop checks up to 120 times. The ver >nul keeps a failing ping from
            // counting as the game having quit, so CB_SWAP_QUIT is set only when alive fails.
            string script = "(set \"CB_SWAP_QUIT=\") & (set \"CB_SWAP_FAILED=\") & (set \"CB_SWAP_DONE=\") & (>>" + logFile + " echo swap: build " + build + ", waiting for process " + pid + ") & (for /L %w in (1,1,120) do @if not defined CB_SWAP_QUIT (" + alive + " && (" + tick + " || ver >nul) || set \"CB_SWAP_QUIT=1\")) & (if not defined CB_SWAP_QUIT ((>" + resultFile + " echo failed " + build + " the game did not quit) & (>>" + logFile + " echo the game did not quit)) else ((if not exist " + Quote(install.NewDir + "\\" + Plain(install.ExeName)) + " (>" + resultFile + " echo failed " + build + " no staged build) else " + swap + ")" + startIt + "))";
            if (script.Length > MaxLength)
                throw new IOException("the game's folder has too long a path for the update to be put in place: " + install.Root);
            // /d skips AutoRun commands, /q turns echo off and /v:off disables delayed expansion.
            // With /s /c, cmd strips only the outer pair of quotes and runs the rest as written.
            return "/d /q /v:off /s /c \"" + script + "\"";
        }

        /// <summary>Whether the staging folders lie inside the install, with their paths relative to it.</summary>
        private static bool Inside(InstallLocation install, out string newDir, out string oldDir)
        {
            // The trailing separator stops a sibling such as C:\Game2 from counting as inside
            // C:\Game.
            string root = install.Root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            bool inside = install.NewDir.StartsWith(root, StringComparison.OrdinalIgnoreCase) && install.OldDir.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            // Quote runs only for its checks, and its quotes are trimmed off again.
            newDir = inside ? Quote(install.NewDir.Substring(root.Length)).Trim('"') : null;
            oldDir = inside ? Quote(install.OldDir.Substring(root.Length)).Trim('"') : null;
            return inside;
        }

        private static string Quote(string path)
        {
            // cmd would expand a % as a variable, and a quote would end the quoting early.
            if (path.IndexOf('%') >= 0 || path.IndexOf('"') >= 0)
                throw new IOException("the update cannot be put in place from a path that holds a % or a quote: " + path);
            return "\"" + path + "\"";
        }

        private static string EntryIn(string dir)
        {
            // For example, C:\G becomes "C:\G\%~e", so the loop entry is appended inside the same
            // quotes.
            return Quote(dir).TrimEnd('"') + "\\%~e\"";
        }

        private static string Plain(string name)
        {
            if (!SwapRequest.IsEntryName(name))
                throw new IOException("not a name the swap can look for: " + name);
            return name;
        }

        private static string EntryList(SwapRequest request, bool reversed)
        {
            StringBuilder list = new StringBuilder();
            int count = request.Entries.Count;
            for (int i = 0; i < count; i++)
                list.Append(i == 0 ? "\"" : " \"").Append(Plain(request.Entries[reversed ? count - 1 - i : i])).Append('"');
            return list.ToString();
        }
    }
}
