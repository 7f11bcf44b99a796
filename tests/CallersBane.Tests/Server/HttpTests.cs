/*
 * Checks the shared server's HTTP port: card art and animation bundles, JSON API routes, the
 * message timings page and the refusals. Get blocks on the async call so the tests stay
 * synchronous, and Api parses any reply body as JSON. One test compares API answers with what the
 * game protocol gives signed-in clients, using Ask imported statically from ProfileFriendsTests.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using Xunit;
using static CallersBane.Tests.Server.ProfileFriendsTests;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: its HTTP resource port (game port + 1).</summary>
    [Collection("Server")]
    public class HttpTests
    {
        private readonly ServerProcess server;
        private readonly HttpClient http = new HttpClient();

        public HttpTests(ServerProcess server) => this.server = server;

        private HttpResponseMessage Get(string path) => http.GetAsync("http://127.0.0.1:" + server.HttpPort + path).Result;

        /// <summary>
        /// Parses the body whatever the status code, so that error replies can still be read for
        /// their "error" field.
        /// </summary>
        private JsonNode Api(string route) => JsonNode.Parse(Get("/api/" + route).Content.ReadAsStringAsync().Result);

        [Fact]
        public void ServesTheCardArtOfTheSeed()
        {
            var image = Get("/img/1");
            Assert.Equal("image/png", image.Content.Headers.ContentType.MediaType);
            // The first four bytes of the PNG signature show that the body really is an image and
            // not just labelled as one.
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, image.Content.ReadAsByteArrayAsync().Result.Take(4));

            var bundle = Get("/anim/1");
            Assert.Equal("application/zip", bundle.Content.Headers.ContentType.MediaType);
            Assert.Equal("attachment; filename=1.zip", bundle.Content.Headers.ContentDisposition.ToString());
            using var zip = new ZipArchive(new MemoryStream(bundle.Content.ReadAsByteArrayAsync().Result));
            // Entry names are sorted before the comparison, so the order inside the zip does not
            // matter.
            Assert.Equal(new[] { "anims.bytes", "sprites.png", "spritespos.bytes" }, zip.Entries.Select(e => e.Name).OrderBy(n => n));
        }

        [Fact]
        public void ServesTheApiAndTheMessageTimings()
        {
            var stats = JsonNode.Parse(Get("/api/server/stats").Content.ReadAsStringAsync().Result);
            Assert.True((long)stats["uptime"] > 0);
            Assert.NotNull(stats["activeUsers"]);
            var scrolls = JsonNode.Parse(Get("/api/server/scrollstatsall").Content.ReadAsStringAsync().Result);
            Assert.True((int)scrolls["growth"]["Rarity 0"]["total"] > 0);
            // The info route returns the name as a JSON string literal, with the quotes included.
            Assert.Equal("\"Someone\"", Get("/api/player/Someone/info").Content.ReadAsStringAsync().Result);
            // Each route names something that does not exist and must still give a JSON body with
            // an "error" field.
            foreach (string wrong in new[] { "card/999", "player/Nobody/decks", "internal/Nobody/Someone" })
                Assert.NotNull(Api(wrong)["error"]);

            using (var client = server.SignInNew("timed"))
            using (var other = server.SignInNew("timed"))
            {
                // A Ping round trip ensures the timings page read at the end has a Ping entry.
                client.Send("Ping");
                client.WaitFor("Ping");
                // A card type and a player's decks as the messages give them; a game of two players started as a challenge accepted.
                Assert.True(JsonNode.DeepEquals(Ask(client, "CardTypes")["cardTypes"].AsArray().Single(t => (int)t["id"] == 1), Api("card/1")));
                Assert.True(JsonNode.DeepEquals(Ask(client, "DeckList")["decks"], Api("player/" + client.Name + "/decks")));
                // The internal route starts a challenge between the two named players; the second
                // is then redirected and joins an unranked multiplayer game.
                Assert.NotNull(Api("internal/" + client.Name + "/" + other.Name)["started"]);
                other.WaitFor("BattleRedirect");
                other.Send("JoinBattle");
                Assert.Equal("MP_UNRANKED", other.WaitFor("GameInfo")["gameType"].ToString());
            }
            Assert.Contains("Ping: ", Get("/performance/messages").Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void RefusesOtherMethodsPathsAndArtThatNoPublicCardUses()
        {
            // Only GET is served: a POST to a valid image path gets 405, not 404.
            Assert.Equal(HttpStatusCode.MethodNotAllowed, http.PostAsync("http://127.0.0.1:" + server.HttpPort + "/img/1", new StringContent("")).Result.StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get("/index.html").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get("/api/no/such/route").StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, Get("/performance/other").StatusCode);
            // Image 2 is refused with 404, the same status as a path that does not exist.
            Assert.Equal(HttpStatusCode.NotFound, Get("/img/2").StatusCode);
        }
    }
}
