using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// What the game hands the swap script before it quits: the build it is about to become, the
    /// process to wait for, where the state files go and how the game is to be relaunched.
    /// </summary>
    public sealed class SwapRequest
    {
        /// <summary>
        /// Throws ArgumentException on the first entry that is not a bare name, before any state is
        /// written; relaunch arguments that are not plain are dropped silently rather than
        /// rejected.
        /// </summary>
        public SwapRequest(InstallLocation install, string build, IList<string> entries, string[] relaunchArguments,
            string stateDir, int processId, bool launch, bool background = false, int tries = 30,
            int startWait = 60)
        {
            Install = install;
            // An id names a directory beside the entry at the end of a rename: only an id, never a path.
            Build = BuildInfo.Id(build);
            // Every entry is checked before the list is copied, so a rejected request never holds
            // a partial list.
            foreach (string entry in entries)
            {
                if (!IsEntryName(entry))
                    throw new ArgumentException("not a build entry the swap can move: " + entry);
            }
            // A copy, so later changes to the caller's list cannot reach the script.
            Entries = new List<string>(entries).AsReadOnly();
            // Only plain tokens are handed to the relaunch.
            RelaunchArguments = Array.FindAll(relaunchArguments, UpdateSettings.IsPlain);
            StateDir = stateDir;
            ProcessId = processId;
            Launch = launch;
            Background = background;
            Tries = tries;
            StartWait = startWait;
        }

        /// <summary>Where the game lives.</summary>
        public InstallLocation Install { get; }
        /// <summary>The id of the build being installed.</summary>
        public string Build { get; }
        /// <summary>The top-level entries of the build the swap moves.</summary>
        public IReadOnlyList<string> Entries { get; }
        /// <summary>
        /// Already filtered through UpdateSettings.IsPlain, so each one can be written on its own
        /// line and handed over without quoting.
        /// </summary>
        public string[] RelaunchArguments { get; }
        /// <summary>
        /// Holds the script, log, result and argument files; it must not lie inside the install the
        /// swap replaces.
        /// </summary>
        public string StateDir { get; }
        /// <summary>The running game; the swap waits for it before moving a thing.</summary>
        public int ProcessId { get; }
        /// <summary>True to start the game again after the swap.</summary>
        public bool Launch { get; }
        /// <summary>True when the relaunched game is to start in the background.</summary>
        public bool Background { get; }
        /// <summary>How many times the swap tries before it gives up.</summary>
        public int Tries { get; }
        /// <summary>Seconds the swap waits for the relaunched game to start.</summary>
        public int StartWait { get; }

        /// <summary>Where the script is written; it moves the game, so it does not run where the game lives.</summary>
        public string ScriptFile { get { return Path.Combine(StateDir, "swap.sh"); } }
        /// <summary>What it wrote and output about how the move went.</summary>
        public string LogFile { get { return Path.Combine(StateDir, "swap.log"); } }
        /// <summary>The record of how the swap ended.</summary>
        public string ResultFile { get { return Path.Combine(StateDir, "swap-result.txt"); } }
        /// <summary>The relaunch arguments, one per line, verbatim.</summary>
        public string ArgumentsFile { get { return Path.Combine(StateDir, "relaunch-args.txt"); } }

        /// <summary>What one <c>mv</c> may be given: a bare name, the shape every built-in entry has ("x.app", "x_Data").</summary>
        public static bool IsEntryName(string s)
        {
            // Rejects empty names and surrounding whitespace; a space inside the name is still
            // allowed.
            if (string.IsNullOrEmpty(s) || s.Trim() != s)
                return false;
            foreach (char c in s)
            {
                if ((c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && (c < '0' || c > '9') && " ._-".IndexOf(c) < 0)
                    return false;
            }
            // "." and ".." pass the character test, so they are refused here; either would make a
            // move act on a directory rather than an entry.
            return s != "." && s != "..";
        }

        /// <summary>The system directory, as the OS reports it.</summary>
        public static string System32 { get { return System.Environment.GetFolderPath(System.Environment.SpecialFolder.System); } }

        /// <summary>The names the launcher puts in the swap's environment, so its arguments needn't be quoted.</summary>
        public IDictionary<string, string> Environment()
        {
            Dictionary<string, string> env = new Dictionary<string, string>();
            env.Add("CB_SWAP_PID", ProcessId.ToString(CultureInfo.InvariantCulture));
            env.Add("CB_SWAP_APP", Install.Root);
            env.Add("CB_SWAP_NEW", Install.NewDir);
            env.Add("CB_SWAP_OLD", Install.OldDir);
            env.Add("CB_SWAP_BUILD", Build);
            env.Add("CB_SWAP_RESULT", ResultFile);
            env.Add("CB_SWAP_LOG", LogFile);
            env.Add("CB_SWAP_ARGS", ArgumentsFile);
            // Three values: "none" when not relaunching, otherwise "background" or "yes".
            env.Add("CB_SWAP_LAUNCH", !Launch ? "none" : Background ? "background" : "yes");
            env.Add("CB_SWAP_START_WAIT", StartWait.ToString(CultureInfo.InvariantCulture));
            return env;
        }

        /// <summary>Writes the files the swap reads.</summary>
        public void Write()
        {
            // Created first, since every file below is written into it.
            Directory.CreateDirectory(StateDir);
            // An old result would be mistaken for this swap's outcome by the next launch.
            if (File.Exists(ResultFile))
                File.Delete(ResultFile);
            // Only the mac swap reads these files; on Windows the request travels as command-line
            // arguments.
            if (Install.Mac)
            {
                File.WriteAllText(ScriptFile, MacSwapScript.Text(), new UTF8Encoding(false));
                // One argument per line, verbatim.
                File.WriteAllText(ArgumentsFile,
                    RelaunchArguments.Length == 0 ? string.Empty : string.Join("\n", RelaunchArguments) + "\n",
                    new UTF8Encoding(false));
            }
        }

        /// <summary>
        /// Starts the swap without blocking, since the game exits immediately after to let it replace
        /// files while they are closed.
        /// </summary>
        public void Start(IUpdateSystem system)
        {
            // The path is wrapped in double quotes for the shell, so a quote or backslash inside
            // it would change what the shell runs; such a path throws instead.
            if (Install.Mac)
            {
                // Handed over whole, to a shell.
                if (ScriptFile.IndexOf('"') >= 0 || ScriptFile.IndexOf('\\') >= 0)
                    throw new IOException("the swap script's path holds a character it cannot be started with: " + ScriptFile);
                system.StartDetached("/bin/sh", "\"" + ScriptFile + "\"", Environment());
            }
            else
            {
                // An empty environment is passed; the Windows script takes everything it needs
                // from its arguments.
                system.StartDetached("cmd.exe", WindowsSwapScript.Arguments(this, System32),
                    new Dictionary<string, string>());
            }
        }
    }
}
