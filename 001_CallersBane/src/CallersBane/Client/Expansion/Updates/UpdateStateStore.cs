using System;
using System.Globalization;
using System.IO;

namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// What the updater keeps between launches: a skipped prompt, failure counts per build, which swap
    /// the game started, and the swap's result.
    /// </summary>
    public sealed class UpdateStateStore
    {
        public UpdateStateStore(string dir)
        {
            Dir = dir;
        }

        /// <summary>Where the records live.</summary>
        public string Dir { get; }

        /// <summary>Failures of one build after which automatic attempts of it stop.</summary>
        public const int MaxFailures = 2;

        /// <summary>What the swap writes once it has finished.</summary>
        public string SwapResultFile { get { return Path.Combine(Dir, "swap-result.txt"); } }

        private string SkipFile { get { return Path.Combine(Dir, "skip.txt"); } }
        private string FailuresFile { get { return Path.Combine(Dir, "failures.txt"); } }
        private string SwapStartedFile { get { return Path.Combine(Dir, "swap-started.txt"); } }

        public bool Skipped(int pid, long startTicks)
        {
            // The key is the pid together with the process start time, so a later process that
            // reuses the pid is not counted as skipped.
            return Read(SkipFile) == Run(pid, startTicks);
        }

        public void Skip(int pid, long startTicks)
        {
            Write(SkipFile, Run(pid, startTicks));
        }

        /// <summary>How often this build failed; zero for any other build.</summary>
        public int Failures(string build)
        {
            // Only one build's count is kept; a record for any other build reads as zero.
            string[] fields = (Read(FailuresFile) ?? string.Empty).Split(' ');
            int count;
            // NumberStyles.None rejects signs and whitespace, so a damaged count reads as zero
            // rather than throwing.
            if (fields.Length != 2 || fields[0] != build || !int.TryParse(fields[1], NumberStyles.None,
                    CultureInfo.InvariantCulture, out count))
                return 0;
            return count;
        }

        public void Failed(string build)
        {
            // Recording a new build's failure replaces the old build's count, which starts again
            // at one.
            Write(FailuresFile, build + " " + (Failures(build) + 1).ToString(CultureInfo.InvariantCulture));
        }

        public void ClearFailures()
        {
            Delete(FailuresFile);
        }

        /// <summary>The build id handed to the script that is about to run, for the next launch to report against.</summary>
        public void SwapStarted(string build)
        {
            Write(SwapStartedFile, build);
        }

        /// <summary>The build id a swap was started for, once; the record is removed when taken.</summary>
        public string TakeSwapStarted()
        {
            // Deleted before it is checked, so an invalid record cannot come back at the next
            // launch.
            string fields = Read(SwapStartedFile);
            Delete(SwapStartedFile);
            if (!BuildInfo.IsBuildId(fields))
                return null;
            return fields;
        }

        /// <summary>
        /// The swap's verdict on the latest attempt: "ok" or "failed", the build, and an optional reason.
        /// Taking the result removes it. False when there is none or it cannot be read.
        /// </summary>
        public bool TakeSwapResult(out bool ok, out string build, out string reason)
        {
            ok = false;
            build = null;
            reason = null;
            string line = Read(SwapResultFile);
            if (line == null)
                return false;
            // Deleted even when the line turns out malformed, so a bad result is reported at most
            // once.
            Delete(SwapResultFile);
            // The limit of 3 keeps any spaces inside the reason in the third field.
            string[] fields = line.Split(new char[] { ' ' }, 3);
            if (fields.Length < 2 || (fields[0] != "ok" && fields[0] != "failed") || !BuildInfo.IsBuildId(fields[1]))
                return false;
            ok = fields[0] == "ok";
            build = fields[1];
            // The reason stays null, not empty, when it is absent.
            reason = fields.Length > 2 ? fields[2].Trim() : null;
            return true;
        }

        private static string Run(int pid, long startTicks)
        {
            return pid.ToString(CultureInfo.InvariantCulture) + ' ' + startTicks.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>Absence and an unreadable file are the same answer.</summary>
        private static string Read(string file)
        {
            try
            {
                // The trim drops the newline that Write appends.
                return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>A file that will not write costs only that record.</summary>
        private void Write(string file, string text)
        {
            try
            {
                // Created on every write, so the store works even before its directory exists.
                Directory.CreateDirectory(Dir);
                File.WriteAllText(file, text + "\n");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
            }
        }

        private static void Delete(string file)
        {
            try
            {
                File.Delete(file);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
