/*
 * Tests trading, the marketplace and the store against one shared server process, each test
 * signing in fresh players over the protocol. Latest sends a request and keeps the last matching
 * reply, and Gold, Library and the store reads are built on it. Rewards turns achievements
 * unlocked during a step into gold, so each gold check is the expected change plus those rewards.
 * Scrolls for trades and offers come from BuyCard, because starter scrolls are refused as
 * untradable. One test starts a server of its own so that it can lower a marketplace limit through
 * a fixture file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace CallersBane.Tests.Server
{
    /// <summary>The server: trade between players, the marketplace and the store, over its TCP protocol.</summary>
    [Collection("Server")]
    public class TradeMarketplaceStoreTests
    {
        /// <summary>
        /// Supplied by the xUnit "Server" collection fixture, so every test in that collection
        /// shares this one process and none of them run in parallel.
        /// </summary>
        private readonly ServerProcess server;

        public TradeMarketplaceStoreTests(ServerProcess server) => this.server = server;

        private static string Info(JsonObject m) => m["msg"] + ":" + m["info"];

        /// <summary>
        /// Reads the profile id from the ProfileInfo message, so it is called right after sign-in.
        /// </summary>
        private static int Id(GameClient c) => (int)c.WaitFor("ProfileInfo")["profile"]["id"];

        /// <summary>The answer to a request that is answered with its own message: the last one that comes, so
        /// none posted earlier under that name is taken for it.</summary>
        private static JsonObject Latest(GameClient c, string msg, object fields = null, System.Func<JsonObject, bool> match = null)
        {
            // The first matching reply may take up to 15 s; after that, each further match is
            // waited for only 500 ms. The loop stops at the first 500 ms gap, and the last message
            // seen is returned, or null if none came at all.
            c.Send(msg, fields);
            JsonObject last = null;
            for (JsonObject m; (m = c.WaitFor(x => x["msg"]?.ToString() == msg && (match == null || match(x)), last == null ? 15000 : 500)) != null;) last = m;
            return last;
        }

        private static int Gold(GameClient c) => (int)Latest(c, "ProfileDataInfo")["profileData"]["gold"];

        /// <summary>
        /// The filter on profileId makes sure that only a view of this profile's own library is
        /// read.
        /// </summary>
        private static List<long> Library(GameClient c, int id) =>
            Latest(c, "LibraryView", null, m => (int)m["profileId"] == id)["cards"].AsArray().Select(x => (long)x["id"]).ToList();

        /// <summary>Gold that the achievements unlocked since the last call gave (the AchievementTypes list of sign-in tells how much).</summary>
        private static int Rewards(GameClient c, Dictionary<int, int> types)
        {
            // The types are loaded once, on the first call with an empty dictionary, from the
            // AchievementTypes list sent at sign-in. Later calls reuse the same dictionary.
            if (types.Count == 0)
                foreach (var t in c.WaitFor("AchievementTypes")["achievementTypes"].AsArray()) types[(int)t["id"]] = (int)t["goldReward"];
            int sum = 0;
            // Drains the unlocks already queued, without waiting. A first call made only for its
            // side effect therefore discards earlier unlocks, so later sums cover just the steps
            // in between.
            for (JsonObject m; (m = c.WaitFor("AchievementUnlocked", 0)) != null;) sum += types[(int)m["typeId"]];
            return sum;
        }

        /// <summary>A tradable scroll bought in the store (item 1 of the seed: a random scroll).</summary>
        private static JsonObject BuyCard(GameClient c)
        {
            c.Send("BuyStoreItem", new { itemId = 1 });
            // Only the first card of the response is used; it is tradable, unlike the starter
            // scrolls.
            return c.WaitFor("BuyStoreItemResponse")["cards"][0].AsObject();
        }

        [Fact]
        public void ATradeOfCardsAndGoldCompletesWhenBothAccept()
        {
            using var a = server.SignInNew("trader");
            using var b = server.SignInNew("trader");
            int aId = Id(a), bId = Id(b);
            long aCard = (long)BuyCard(a)["id"], bCard = (long)BuyCard(b)["id"];
            // The baselines are taken after the purchases, so the price of the bought scroll is
            // not counted in the final checks.
            int aGold = Gold(a), bGold = Gold(b);
            var types = new Dictionary<int, int>();
            // Return values are ignored: these calls load the reward table and clear unlocks that
            // came from sign-in and buying.
            Rewards(a, types); Rewards(b, types);

            Assert.Equal("Ok", a.Request("TradeInvite", new { profileId = bId })["msg"].ToString());
            Assert.Equal(aId, (int)b.WaitFor("TradeInviteForward")["inviter"]["id"]);
            b.Send("TradeAccept", new { profileId = aId });
            // The inviter learns that the invite was accepted through a TradeResponse, not through
            // the answer to TradeInvite.
            Assert.Equal("ACCEPT", a.WaitFor("TradeResponse")["status"].ToString());

            Assert.Equal("Ok", a.Request("TradeAddCards", new { cardIds = new[] { aCard } })["msg"].ToString());
            Assert.Equal("Ok", b.Request("TradeAddCards", new { cardIds = new[] { bCard } })["msg"].ToString());
            // The card is removed and then added again, which checks that removal works and that
            // the card can be re-added.
            Assert.Equal("Ok", a.Request("TradeRemoveCard", new { cardId = aCard })["msg"].ToString());
            Assert.Equal("Ok", a.Request("TradeAddCards", new { cardIds = new[] { aCard } })["msg"].ToString());
            // The gold is set after the last card change, and each change restarts the acceptance
            // cooldown.
            Assert.Equal("Ok", a.Request("TradeSetGold", new { gold = 50 })["msg"].ToString());
            // The extra 200 ms beyond the five seconds gives a margin before the first accept.
            Thread.Sleep(5200); // no side may accept within 5 s of a change
            Assert.Equal("Ok", a.Request("TradeAcceptBargain")["msg"].ToString());
            // The accept is withdrawn and then given again, to show it can be undone before the
            // other side accepts.
            Assert.Equal("Ok", a.Request("TradeUnacceptBargain")["msg"].ToString());
            Assert.Equal("Ok", a.Request("TradeAcceptBargain")["msg"].ToString());
            // The swap happens only once both sides have accepted.
            Assert.Equal("Ok", b.Request("TradeAcceptBargain")["msg"].ToString());
            Assert.Equal("Trade completed.", a.WaitFor(m => m["msg"].ToString() == "RoomChatMessage" && m["text"].ToString() == "Trade completed.")["text"].ToString());

            var aCards = Library(a, aId);
            var bCards = Library(b, bId);
            Assert.Contains(bCard, aCards);
            Assert.DoesNotContain(aCard, aCards);
            Assert.Contains(aCard, bCards);
            // For example, 1000 gold minus the 50 offered, plus any achievement gold, gives 950
            // when no achievement was unlocked.
            Assert.Equal(aGold - 50 + Rewards(a, types), Gold(a));
            Assert.Equal(bGold + 50 + Rewards(b, types), Gold(b));
        }

        [Fact]
        public void TradeInvitesAndOffersAreRefusedWhereTheRulesSay()
        {
            using var a = server.SignInNew("trader");
            using var b = server.SignInNew("trader");
            using var c = server.SignInNew("trader");
            int aId = Id(a), bId = Id(b), cId = Id(c);
            // The first library scroll before any purchase is a starter scroll, which is used
            // below as the untradable case.
            long starter = Library(a, aId)[0];

            // Once c has turned trades off, an invite to c is refused with its own message.
            Assert.Equal("Ok", c.Request("SetAcceptTrades", new { acceptTrades = false })["msg"].ToString());
            Assert.Equal("Fail:profile doesn't accept trades", Info(a.Request("TradeInvite", new { profileId = cId })));
            Assert.Equal("Fail:You can't trade with yourself.", Info(a.Request("TradeInvite", new { profileId = aId })));

            // A declined invite is told to the inviter only.
            a.Request("TradeInvite", new { profileId = bId });
            b.Send("TradeDecline", new { profileId = aId });
            Assert.Equal("DECLINE", a.WaitFor("TradeResponse")["status"].ToString());

            // A declined invite does not block a new invite to the same player.
            a.Request("TradeInvite", new { profileId = bId });
            b.Send("TradeAccept", new { profileId = aId });
            Assert.Equal("ACCEPT", a.WaitFor("TradeResponse")["status"].ToString());
            Assert.Equal("Fail:One or more of the card are not tradable.", Info(a.Request("TradeAddCards", new { cardIds = new[] { starter } })));
            // Offering one more gold than the player holds is the smallest amount that is refused.
            Assert.Equal("Fail:You don't have that much gold.", Info(a.Request("TradeSetGold", new { gold = Gold(a) + 1 })));
            Assert.Equal("Ok", a.Request("TradeSetGold", new { gold = 1 })["msg"].ToString());
            // The other side is refused because a's gold change has just started the cooldown.
            Assert.Equal("Fail:You can't accept while cooldown is active.", Info(b.Request("TradeAcceptBargain")));

            Assert.Equal("Ok", b.Request("TradeCancel")["msg"].ToString());
            Assert.Equal("CANCEL_BARGAIN", a.WaitFor(m => m["msg"].ToString() == "TradeResponse" && m["status"].ToString() == "CANCEL_BARGAIN")?["status"].ToString());
            // After the cancel no trade exists, so setting gold fails with this message.
            Assert.Equal("Fail:Trying to set gold in a non existing trade.", Info(a.Request("TradeSetGold", new { gold = 1 })));
        }

        [Fact]
        public void AnOfferIsBoughtByAnotherPlayerAndTheSellerClaimsTheGoldLessTheFee()
        {
            using var seller = server.SignInNew("seller");
            using var buyer = server.SignInNew("buyer");
            int sellerId = Id(seller), buyerId = Id(buyer);
            var card = BuyCard(seller);
            long cardId = (long)card["id"];
            int type = (int)card["typeId"];

            seller.Send("MarketplaceCreateOfferInfo", new { cardTypeId = type, cardLevel = 0 });
            // A price is suggested for this card type before any offer is made.
            Assert.True((int)seller.WaitFor("MarketplaceCreateOfferInfo")["suggestedPrice"] > 0);
            Assert.Equal("Ok", seller.Request("MarketplaceCreateOffer", new { cardId, price = 200 })["msg"].ToString());
            // Putting a scroll on offer takes it out of the seller's library.
            Assert.DoesNotContain(cardId, Library(seller, sellerId));
            // Single asserts that this fresh seller has exactly one offer.
            var offer = Latest(seller, "MarketplaceOffersView")["offers"].AsArray().Single().AsObject();
            Assert.Equal(200, (int)offer["price"]);

            // Other players' offers may be on sale too: the cheapest of the type is found.
            Assert.Contains(Latest(buyer, "MarketplaceAvailableOffersListView")["available"].AsArray(), t => (int)t["type"] == type && (int)t["price"] <= 200);
            // The search returns the cheapest offer of the type, so its price can be at most our
            // 200, even when other players have cheaper offers.
            Assert.True((int)Latest(buyer, "MarketplaceOffersSearchView", new { cardTypeId = type })["offer"]["price"] <= 200);

            var types = new Dictionary<int, int>();
            Rewards(buyer, types);
            int buyerGold = Gold(buyer);
            Assert.Equal("Ok", buyer.Request("MarketplaceMakeDeal", new { offerId = (long)offer["offerId"] })["msg"].ToString());
            Assert.Contains(cardId, Library(buyer, buyerId));
            // The buyer pays the full price of 200, with achievement gold added on top.
            Assert.Equal(buyerGold - 200 + Rewards(buyer, types), Gold(buyer));
            Assert.NotNull(seller.WaitFor(m => m["msg"].ToString() == "Message" && m["type"].ToString() == "SOLD_MARKET_SCROLLS"));

            // The sale stays unclaimed until MarketplaceClaim is sent, and the fee of 20 is 10% of
            // the 200 price.
            var sold = Latest(seller, "MarketplaceSoldListView")["sold"].AsArray().Single();
            Assert.Equal((200, 20, false), ((int)sold["sellPrice"], (int)sold["fee"], (bool)sold["claimed"])); // gold_transfer_fee 0.1
            int sellerGold = Gold(seller);
            Rewards(seller, types);
            Assert.Equal("Ok", seller.Request("MarketplaceClaim", new { transactionId = (long)sold["transactionId"] })["msg"].ToString());
            // The seller receives 200 − 20 = 180 gold, plus any achievement gold from the claim.
            Assert.Equal(sellerGold + 180 + Rewards(seller, types), Gold(seller));
            // A transaction can be claimed only once.
            Assert.Equal("Fail:The transaction has already been claimed.", Info(seller.Request("MarketplaceClaim", new { transactionId = (long)sold["transactionId"] })));

            // A cancelled offer gives the scroll back.
            long other = (long)BuyCard(seller)["id"];
            seller.Request("MarketplaceCreateOffer", new { cardId = other, price = 300 });
            long offerId = (long)Latest(seller, "MarketplaceOffersView")["offers"][0]["offerId"];
            // Only the seller may cancel an offer, so the buyer's attempt is refused.
            Assert.Equal("Fail:Profile is not seller.", Info(buyer.Request("MarketplaceCancelOffer", new { offerId })));
            Assert.Equal("Ok", seller.Request("MarketplaceCancelOffer", new { offerId })["msg"].ToString());
            // Cancelling returns the scroll to the seller's library.
            Assert.Contains(other, Library(seller, sellerId));
        }

        [Fact]
        public void OffersAndDealsAreRefusedWhereTheValidatorsSay()
        {
            using var seller = server.SignInNew("seller");
            using var buyer = server.SignInNew("buyer");
            long starter = Library(seller, Id(seller))[0];
            long cardId = (long)BuyCard(seller)["id"];

            Assert.Equal("Fail:This scroll is not tradeable.", Info(seller.Request("MarketplaceCreateOffer", new { cardId = starter, price = 100 })));
            // The buyer tries to offer the seller's scroll, which tests the ownership rule
            // separately from the tradability rule.
            Assert.Equal("Fail:You do not own the scroll that you're trying to sell.", Info(buyer.Request("MarketplaceCreateOffer", new { cardId, price = 100 })));
            // 50000 is used as a price above the allowed maximum.
            Assert.Equal("Fail:The price of your offer is too high.", Info(seller.Request("MarketplaceCreateOffer", new { cardId, price = 50000 })));
            // Pricing the offer one gold above the buyer's balance makes the later purchase fail
            // for lack of gold alone.
            Assert.Equal("Ok", seller.Request("MarketplaceCreateOffer", new { cardId, price = Gold(buyer) + 1 })["msg"].ToString());
            long offerId = (long)Latest(seller, "MarketplaceOffersView")["offers"][0]["offerId"];
            Assert.Equal("Fail:You can't buy your own scroll.", Info(seller.Request("MarketplaceMakeDeal", new { offerId })));
            Assert.Equal("Fail:You do not have enough gold to buy this scroll.", Info(buyer.Request("MarketplaceMakeDeal", new { offerId })));
        }

        [Fact]
        public void TheOfferLimitPerProfileRefusesOneMore()
        {
            // A unique temporary directory keeps this server's files apart from the shared
            // server's files.
            string dir = Path.Combine(Path.GetTempPath(), "cb-server-" + System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string limit = Path.Combine(dir, "limit.sql");
            File.WriteAllText(limit, "INSERT INTO `vars` (`key`,`value`) VALUES ('marketplace_offers_per_profile','1');\n");
            // The comma-separated fixture list includes a second file that sets
            // marketplace_offers_per_profile to 1, and the refusal below echoes that value.
            var own = ServerProcess.Start(dir, "-Ddb.fixtures=" + Path.Combine(dir, "fixtures.sql") + "," + limit);
            try
            {
                using var seller = own.SignInNew("seller");
                long first = (long)BuyCard(seller)["id"], second = (long)BuyCard(seller)["id"];
                Assert.Equal("Ok", seller.Request("MarketplaceCreateOffer", new { cardId = first, price = 100 })["msg"].ToString());
                // With the limit at 1, the second offer is refused while the first is still
                // active.
                Assert.Equal("Fail:You cannot have more than 1 offers active at a time.", Info(seller.Request("MarketplaceCreateOffer", new { cardId = second, price = 100 })));
            }
            finally
            {
                // The server is disposed before its directory is deleted, because it was started
                // on that directory. The finally block makes sure both happen even when an
                // assertion fails.
                own.Dispose();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StoreItemsAreListedAndOneIsBoughtWithGold()
        {
            using var c = server.SignInNew("shopper");
            var types = new Dictionary<int, int>();
            Rewards(c, types);
            var items = Latest(c, "GetStoreItems")["items"].AsArray();
            Assert.Contains(items, i => i["itemType"].ToString() == "CARD_FACE_DOWN" && (int)i["costGold"] == 100);
            // Entrance-fee items are not among the items listed to this player.
            Assert.DoesNotContain(items, i => i["itemType"].ToString() == "LIMITED_ENTRANCE_FEE");
            // The scrolls shown are offered to this player alone.
            var faceUp = items.First(i => i["itemType"].ToString() == "CARD_FACE_UP" && (int)i["costGold"] <= 500);
            long itemId = (long)faceUp["itemId"];

            int gold = Gold(c);
            c.Send("BuyStoreItem", new { itemId });
            var bought = c.WaitFor("BuyStoreItemResponse")["cards"].AsArray().Single();
            Assert.Equal((int)faceUp["cardTypeId"], (int)bought["typeId"]);
            Assert.True((bool)bought["tradable"]);
            // The gold drops by exactly the listed cost, adjusted for any achievement gold.
            Assert.Equal(gold - (int)faceUp["costGold"] + Rewards(c, types), Gold(c));
            // After the purchase the same item is still listed, now marked as purchased, and a
            // second purchase of it is refused.
            Assert.True((bool)Latest(c, "GetStoreItems")["items"].AsArray().Single(i => (long)i["itemId"] == itemId)["isPurchased"]);
            Assert.Equal("Fail:The item has already been purchased.", Info(c.Request("BuyStoreItem", new { itemId })));

            using var other = server.SignInNew("shopper");
            // Another player cannot buy an item that is offered personally to the first player.
            Assert.Equal("Fail:You can only buy personal items directed to you.", Info(other.Request("BuyStoreItem", new { itemId })));
        }

        [Fact]
        public void TooLittleGoldIsRefusedAndNothingIsRecorded()
        {
            using var c = server.SignInNew("shopper");
            int gold = Gold(c);
            var deck = Latest(c, "GetStoreItems")["items"].AsArray().Single(i => i["itemType"].ToString() == "DECK");
            // The check depends on a fresh player having less gold than the deck costs.
            Assert.True((int)deck["costGold"] > gold);
            Assert.Equal("Fail:Not enough gold to purchase this item.", Info(c.Request("BuyStoreItem", new { itemId = (long)deck["itemId"] })));
            // The refused purchase leaves the player's gold unchanged.
            Assert.Equal(gold, Gold(c));
            // The purchase row is rolled back with the failed payment: the deck is still for sale to him.
            Assert.False((bool)Latest(c, "GetStoreItems")["items"].AsArray().Single(i => i["itemType"].ToString() == "DECK")["isPurchased"]);
            // 999999 is used as an item id that no listing carries.
            Assert.Equal("Fail:The item doesn't exist.", Info(c.Request("BuyStoreItem", new { itemId = 999999 })));
        }
    }
}
