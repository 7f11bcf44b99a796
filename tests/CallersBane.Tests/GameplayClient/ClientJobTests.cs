/*
 * Feeds a full random game's effects, converted to wire form, through ClientEffectQueue, with
 * durations taken from a small timings JSON. Other tests check the Delay effects added around
 * robot summons, reading and extracting art bundles with BundleZip, and meshing animation frames
 * by number. The last test checks that ClientRules.AllowSacrifice agrees with the sacrifice
 * actions the game offers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using CallersBane.Gameplay;
using CallersBane.Gameplay.Client;
using CallersBane.Gameplay.Client.Art;
using CallersBane.Tests.Gameplay;
using Xunit;

namespace CallersBane.Tests.GameplayClient
{
    /// A game's wire effects through the client effect queue and its animation timings,
    /// and an art bundle through BundleZip.
    public class ClientJobTests
    {
        // Summons take 0.5 + 0.25 seconds; only Kinfolk Brave (type 1) has attack timings.
        private const string Timings = @"{
  ""builtin"": {
    ""summon1-front-start"": {""anim"": ""s"", ""frames"": 8, ""fps"": 16, ""seconds"": 0.5},
    ""summon1-loop"": {""anim"": ""l"", ""frames"": 8, ""fps"": 16, ""seconds"": 0.5},
    ""summon1-front-end"": {""anim"": ""e"", ""frames"": 4, ""fps"": 16, ""seconds"": 0.25},
    ""battletexts/yourturn"": {""anim"": ""y"", ""frames"": 16, ""fps"": 32, ""seconds"": 0.5}
  },
  ""cardPlayedAnims"": {},
  ""units"": {
    ""1"": {""name"": ""Kinfolk Brave"", ""art"": ""kb"", ""projectileUnit"": false, ""siege"": false,
      ""fastProjectile"": false, ""preattack"": 0.2, ""action"": null,
      ""attacks"": [{""anim"": ""a"", ""frames"": 10, ""fps"": 20, ""seconds"": 0.5, ""hit"": 0.3, ""projectiles"": []}]}
  }
}";

        [Fact]
        public void AGamesEffectsRunThroughTheQueueWithTheirTimings()
        {
            var queue = new ClientEffectQueue("white", 1, true);
            queue.Duration = AnimationTimings.FromJson(Timings).CreateDuration(queue, "white", ClientMode.Play);
            var started = new List<KeyValuePair<QueuedEffect, float?>>();
            var finished = new List<QueuedEffect>();
            // Each effect is recorded with its duration at the moment it starts.
            queue.Started += e => started.Add(new KeyValuePair<QueuedEffect, float?>(e, queue.Duration(e)));
            queue.Finished += finished.Add;
            int wireEffects = 0;
            // Each posted batch goes to the queue as it arrives, so the queue receives effects in
            // game order.
            Game game = GameJobTests.TextGame(41, GameContent.Cards(false), listener: batch =>
            {
                wireEffects += batch.Count;
                queue.ReceiveNewEffects(batch.Select(e => e.ToWire()));
            });
            GameJobTests.PlayRandomly(game, 41);

            // The host ends each effect that waits for its animation.
            for (int frame = 0; frame < 1000000 && (queue.Current != null || queue.Pending.Count > 0); frame++)
            {
                queue.Update(0.05f);
                // A null duration means the effect waits for its host, so the loop ends it at
                // once; timed effects end through Update.
                if (queue.Current != null && queue.Duration(queue.Current) == null) queue.EffectDone();
            }

            Assert.True(game.IsGameOver);
            Assert.Empty(queue.Pending);
            // Every started effect finished, in the order it started.
            Assert.Equal(started.Select(s => s.Key), finished);
            var added = new[] { "Delay", "Feedback", "BattleText" };
            // Delay, Feedback and BattleText are added by the queue. Every other started effect
            // corresponds one to one with a wire effect.
            Assert.Equal(wireEffects, started.Count(s => !added.Contains(s.Key.Type)));
            // A summon takes the 0.5-second front-start plus the 0.25-second front-end.
            Assert.All(started.Where(s => s.Key.Type == "SummonUnit"), s => Assert.Equal(0.75f, s.Value));
            Assert.Contains(started, s => s.Key.Type.StartsWith("UnitAttack") && s.Value > 0.3f);
            // 16 frames at 32 fps is 0.5 seconds; adding 0.25 gives (16 + 8) / 32 = 0.75.
            Assert.Contains(started, s => s.Key.Type == "BattleText" && s.Value == (16 + 32 * 0.25f) / 32);
        }

        [Fact]
        public void ARobotsSummonWaitsUnlessTheNextEffectIsASummon()
        {
            var queue = new ClientEffectQueue("white", 1, true);
            var data = new Dictionary<string, object>();
            // All five effects share one empty data dictionary, since only the order of types
            // matters.
            queue.ReceiveNewEffects(new[] { "SummonUnit", "StatsUpdate", "SummonUnit", "MoveUnit", "SummonUnit" }
                .Select(type => new Dictionary<string, object> { [type] = data }));
            Assert.Equal(new[] { "SummonUnit", "StatsUpdate", "SummonUnit", "Delay", "MoveUnit", "Delay", "SummonUnit", "Delay" },
                queue.Pending.Select(e => e.Type));
        }

        [Fact]
        public void BundleZipReadsABundleTheTestWrites()
        {
            // Three entries: 300 bytes cycling through 0 to 255 stored uncompressed, 1000 sevens
            // compressed, and the same bytes again under a name that climbs out of the folder.
            byte[] sprites = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            byte[] anims = Enumerable.Repeat((byte)7, 1000).ToArray();
            var stream = new MemoryStream();
            // leaveOpen keeps the stream usable after disposing the archive, which is what writes
            // the central directory.
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                Add(zip, BundleZip.SpritesFile, sprites, CompressionLevel.NoCompression);
                Add(zip, BundleZip.AnimsFile, anims, CompressionLevel.Optimal);
                Add(zip, "../outside.bytes", anims, CompressionLevel.Optimal);
            }
            byte[] bundle = stream.ToArray();

            Dictionary<string, byte[]> files = BundleZip.Read(bundle);
            Assert.Equal(sprites, files[BundleZip.SpritesFile]);
            Assert.Equal(anims, files[BundleZip.AnimsFile]);

            string folder = Path.Combine(Path.GetTempPath(), "bundle-" + Guid.NewGuid().ToString("N"), "unit");
            try
            {
                BundleZip.ExtractTo(bundle, folder);
                Assert.Equal(anims, File.ReadAllBytes(Path.Combine(folder, BundleZip.AnimsFile)));
                Assert.False(File.Exists(Path.Combine(folder, "..", "outside.bytes")));
            }
            finally
            {
                // Deleting the parent removes anything written beside the target as well.
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
            // The last 30 bytes contain the zip's end-of-central-directory record, so the
            // truncated bundle makes Read throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => BundleZip.Read(bundle.Take(bundle.Length - 30).ToArray()));
        }

        [Fact]
        public void BundleZipExtractsABundleWithFolderEntries()
        {
            var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
            {
                // An explicit folder entry with no data; extraction must create the folder and
                // still write the file inside it.
                zip.CreateEntry("sub/");
                Add(zip, "sub/" + BundleZip.AnimsFile, new byte[] { 7 }, CompressionLevel.Optimal);
            }
            string folder = Path.Combine(Path.GetTempPath(), "bundle-" + Guid.NewGuid().ToString("N"));
            try
            {
                BundleZip.ExtractTo(stream.ToArray(), folder);
                Assert.Equal(new byte[] { 7 }, File.ReadAllBytes(Path.Combine(folder, "sub", BundleZip.AnimsFile)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void AClipMeshesEachFrameByItsNumber()
        {
            var anim = new Anim { Name = "idle" };
            anim.Frames.Add(new AnimFrame { Frame = 1, Parts = { new AnimFramePart { A = 1, D = 1 } } });
            var atlas = new Atlas { Width = 1, Height = 1, Items = new List<AtlasItem> { new AtlasItem { W = 1, H = 1, RealW = 1, RealH = 1 } } };
            AnimClip clip = new UnitAnimDescription(atlas, new AnimCollection { Animations = new List<Anim> { anim } }).GetAnimation(0);
            // The clip has a frame numbered 1 only, so frame 0 meshes to nothing and frame 1 to
            // one four-vertex quad.
            Assert.Equal(0, clip.GetMeshForFrame(0).VertexCount);
            Assert.Equal(4, clip.GetMeshForFrame(1).VertexCount);
        }

        [Fact]
        public void TheClientsSacrificeRuleAgreesWithTheGame()
        {
            Game game = GameJobTests.TextGame(42, GameContent.Cards(false));
            int checks = 0;
            GameJobTests.PlayRandomly(game, 42, legal =>
            {
                Player p = game.ActivePlayer;
                // Skips states where no sacrifice can be offered, because each check asks whether
                // the first hand card is offered for sacrifice.
                if (game.PhaseType != GamePhaseType.Main || game.HasSacrificedThisTurn || p.Hand.Count == 0 || game.SiftRules.Count > 0)
                    return;
                int[] output = ResourceTypes.All.Select(t => p.Output[t]).ToArray();
                foreach (SacrificeType t in new[] { SacrificeType.CARDS, SacrificeType.SPECIAL })
                {
                    bool offered = legal.Contains("sac " + p.Hand.Cards[0].Id + " " + t);
                    Assert.Equal(offered, ClientRules.AllowSacrifice(t, p.Hand.Count, 7, output, p.DeckResources));
                    checks++;
                }
            });
            // More than 20 comparisons show that the random game actually reached the checked
            // states.
            Assert.True(checks > 20);
        }

        private static void Add(ZipArchive zip, string name, byte[] data, CompressionLevel level)
        {
            // The entry stream is disposed before the next entry is created, because a ZipArchive
            // in Create mode allows only one open entry at a time.
            using (Stream s = zip.CreateEntry(name, level).Open())
                s.Write(data, 0, data.Length);
        }
    }
}
