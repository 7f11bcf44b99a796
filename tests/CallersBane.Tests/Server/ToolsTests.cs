/*
 * Runs the server's tools on small inputs each test builds in its own temporary work folder, then
 * checks the exit code, the printed output and the rows left in the store. Store tools run as
 * child processes of the server program with -Dtool and a db.dir under work, and Rows opens that
 * folder afterwards to read a table. Tools with their own Main are called in process. The work
 * folder is created per test instance and deleted on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using CallersBane.Server.Store;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>
    /// The server: its tools, each on a small input the test makes. Tools that work on the
    /// store run as the README starts them (the program with -Dtool=class, on a db.dir); the others
    /// are their own Main, which the README starts with -p:StartupObject.
    /// </summary>
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance, since xUnit creates a new instance for each test.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "cb-tools-" + Guid.NewGuid().ToString("N"));

        public ToolsTests() => Directory.CreateDirectory(work);

        /// <summary>
        /// Deletion failures are ignored, so cleanup never fails a test.
        /// </summary>
        public void Dispose() { try { Directory.Delete(work, true); } catch (IOException) { } }

        /// <summary>Runs the server program once in workDir with the given settings; its exit code and output.</summary>
        internal static (int code, string output) Run(string workDir, params string[] settings)
        {
            // Starts the same program the server tests run, with only the given settings.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
            };
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(global::CallersBane.Server.Host.ServerHost).Assembly.Location);
            foreach (string setting in settings) start.ArgumentList.Add(setting);
            using var process = Process.Start(start);
            // Stderr is drained in the background while stdout is read to the end, so neither full
            // pipe can block the child.
            var err = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // Stderr is appended after stdout, so output searches see both streams.
            return (process.ExitCode, output + err.Result);
        }

        /// <summary>
        /// A store tool on work/db, built from the seed when first opened.
        /// </summary>
        private (int code, string output) Tool(string tool) =>
            Run(work, "-Ddb.dir=" + Path.Combine(work, "db"), "-Ddb.dump=" + ServerProcess.SeedDir(), "-Dtool=" + tool);

        /// <summary>The rows of a table of the store that a tool left in work/db, as column name to value.</summary>
        internal static List<Dictionary<string, object>> Rows(string dbDir, string table)
        {
            // Opened after the tool has exited, on the same data folder and seed.
            using var db = Database.Open(new DatabaseOptions { DataDir = dbDir, DumpPath = ServerProcess.SeedDir() });
            var schema = db.Table(table).Schema;
            // Each row becomes a map from column name to the value at that column's ordinal.
            return db.Table(table).SnapshotRows().Select(row => schema.Columns.ToDictionary(c => c.Name, c => row[c.Ordinal])).ToList();
        }

        private static string Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// A sprite atlas and an animation in text form, shared by the graphics tests.
        /// </summary>
        private const string Atlas = "{\"width\":2,\"height\":2,\"atlas\":[[\"1\",0,0,2,2,2,2]]}";
        private const string Anims = "[{\"anim\":{\"name\":\"stride\",\"fps\":12},\"frames\":[[0,\"1\",0,[1,0,0,1,0,0]],[1,\"1\",0,[1,0,0,1,3,0]]],\"locators\":[]}]";

        [Fact]
        public void ImportGraphicsStoresACardsArtFromTheFolderItNamesAndSkipsItWhenUnchanged()
        {
            // Arbitrary bytes; the stored image must equal them exactly.
            byte[] png = new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 1, 2, 3 };
            string card = Path.Combine(work, "art", "platform", "model", "entity", "assets", "Beast Rat");
            Directory.CreateDirectory(card);
            File.WriteAllBytes(Path.Combine(card, "cardimage.png"), png);
            // The bundle holds the atlas, animation and sprite sheet as text entries.
            using (var zip = ZipFile.Open(Path.Combine(card, "bundle.zip"), ZipArchiveMode.Create))
                foreach (var (name, text) in new[] { ("sprites.pos", Atlas), ("anims.data", Anims), ("sprites.png", "png") })
                    using (var entry = new StreamWriter(zip.CreateEntry(name).Open())) entry.Write(text);
            string[] settings = { "-Ddb.dir=" + Path.Combine(work, "db"), "-Ddb.dump=" + ServerProcess.SeedDir(),
                "-Dtool=platform.model.entity.ImportGraphics", "-Dgraphics.import.root=" + Path.Combine(work, "art") };

            var (code, output) = Run(work, settings);
            Assert.Equal(0, code);
            Assert.Contains("Saving new card image for Beast Rat", output);
            Assert.Contains("Saving new animation bundle for Beast Rat", output);
            var rat = Rows(Path.Combine(work, "db"), "card_types").Single(r => (string)r["name"] == "Beast Rat");
            // The card row points at its stored image and bundle by id.
            var image = Rows(Path.Combine(work, "db"), "images").Single(r => Equals(r["id"], rat["card_image_id"]));
            Assert.Equal(png, ((Blob)image["data"]).Get());
            var bundle = Rows(Path.Combine(work, "db"), "animation_bundles").Single(r => Equals(r["id"], rat["animation_bundle_id"]));
            // The stored bundle carries the binary animation, anims.bytes.
            using (var stored = new ZipArchive(new MemoryStream(((Blob)bundle["data"]).Get())))
                Assert.Contains("anims.bytes", stored.Entries.Select(e => e.Name));

            (code, output) = Run(work, settings);
            // A second run over unchanged files saves nothing for the card.
            Assert.DoesNotContain("for Beast Rat", output);
        }

        [Fact]
        public void ConvertJsonFilesProtoFilesWritesTheBinaryFormsBesideTheTextFiles()
        {
            Write(Path.Combine(work, "spritesPos.txt"), Atlas);
            Write(Path.Combine(work, "anims.data"), Anims);
            // Called in process with the folder as its only argument.
            asset.animation.serialization.cmd.Convert_JsonFilesProtoFiles.Main(new[] { work });
            // The binary atlas is expected under a lower-case name.
            Assert.True(new FileInfo(Path.Combine(work, "spritespos.bytes")).Length > 0);
            byte[] anims = File.ReadAllBytes(Path.Combine(work, "anims.bytes"));
            Assert.Contains("stride", Encoding.UTF8.GetString(anims));
        }

        [Fact]
        public void RatingServicePrintsTheRatingsAfterSampleGames()
        {
            var captured = new StringWriter();
            var console = Console.Out;
            Console.SetOut(captured);
            // Main prints to Console; the writer is restored in finally, even if Main throws.
            try { platform.service.RatingService.Main(new string[0]); }
            finally { Console.SetOut(console); }
            // Equal ratings: the winner gains what the loser loses.
            Assert.Contains("1000.0,1000.0 --> 1016,984", captured.ToString());
        }

        [Fact]
        public void TowerGeneratorPrintsARandomTowerFromTheStoresCards()
        {
            var (code, output) = Tool("platform.service.tower.TowerGenerator");
            Assert.Equal(0, code);
            Assert.Contains("Seed: ", output);
            // The output is only checked for its labels, as the tower is random.
            Assert.Contains("dailySeed(", output);
            Assert.Contains("Valid: ", output);
        }

        [Fact]
        public void GiftCodeGeneratorSavesAndListsItsCodes()
        {
            var (code, output) = Tool("scripts.GiftCodeGenerator");
            Assert.Equal(0, code);
            Assert.Contains("Committing 249999", output);
            // Relative to the working directory, which Run sets to work.
            string[] codes = File.ReadAllLines(Path.Combine(work, "standalone-src-scripts", "scripts", "giftcodes", "HB-2.2.txt"));
            Assert.Equal(250000, codes.Length);
            // Three groups of four, each letter then digit 2 to 9, twice.
            Assert.Matches("^[A-Z][2-9][A-Z][2-9]-[A-Z][2-9][A-Z][2-9]-[A-Z][2-9][A-Z][2-9]$", codes[0]);
            var rows = Rows(Path.Combine(work, "db"), "gift_codes");
            // Codes are drawn at random with no uniqueness check: a rare repeat is saved onto its earlier row.
            Assert.Equal(codes.Distinct().Count(), rows.Count);
            // Rows carry the description HB-2.
            Assert.Equal("HB-2", rows.Single(r => (string)r["code"] == codes[0])["description"]);
        }

        [Fact]
        public void ImportAvatarTypesReadsTheSetFoldersAndStopsAtAnUnknownPart()
        {
            // On Windows, Path.Combine returns a rooted second path as is; elsewhere the whole
            // string becomes one folder name under work.
            string sets = Path.Combine(work, @"C:\Users\devuser\Desktop\sets");
            Write(Path.Combine(sets, "MALE_1", "m_head_1.png"), "");
            Write(Path.Combine(sets, "MALE_1", "m_head_9.png"), "");
            // Only the ROBOTS folder is expected to stay unread.
            Write(Path.Combine(sets, "ROBOTS", "r_head_1.png"), "");
            var (code, output) = Tool("scripts.ImportAvatarTypes");
            Assert.Equal(0, code);
            Assert.Contains("Skipping m_head_1.png", output);
            Assert.Contains("Adding part m_head_9.png", output);
            Assert.DoesNotContain("ROBOTS", output);

            Write(Path.Combine(sets, "FEMALE_1", "f_tail_1.png"), "");
            // A part name the tool does not know is reported in its output.
            Assert.Contains("Unknown avatar part type f_tail_1.png", Tool("scripts.ImportAvatarTypes").output);
        }

        [Fact]
        public void ImportBadWordsAddsTheWordsOfEachList()
        {
            // A blank line and surrounding punctuation in the list must not become words.
            Write(Path.Combine(work, "standalone-src-scripts", "scripts", "wordlists", "en.txt"), "Grumblefuzz\n\n!snorklewort!\n");
            Assert.Equal(0, Tool("scripts.ImportBadWords").code);
            var words = Rows(Path.Combine(work, "db"), "bad_words").Select(r => (string)r["word"]).ToList();
            Assert.Contains("grumblefuzz", words);
            // Words are stored lower-cased and without the surrounding punctuation.
            Assert.Contains("snorklewort", words);
        }
    }
}
