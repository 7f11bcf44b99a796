/*
 * Runs the store: turns store entities into client messages, handles purchases and unlocks, buys
 * cards back for gold, and refills each profile's personal offers. A purchase goes BuyStoreItem,
 * then the payment step, then UnlockStoreItem, which hands five empty result lists to UnlockItem.
 * UnlockItem dispatches on item type and recurses into bundles, filling those lists for the
 * response. EnsurePersonalStoreItems loads a profile's personal items once and passes that list to
 * three refill steps. Each step deletes expired offers and adds new ones until a per-kind quota is
 * met.
 */
using battle.util;

using java.lang;
using java.util;

using platform.model.entity;
using platform.model.entity.avatar;
using platform.model.entity.card;
using platform.model.entity.deck;
using platform.model.entity.idol;
using platform.model.entity.store;
using platform.model.entity.vars;
using platform.service.achievement;
using platform.util;

namespace platform.service.store
{
	
	public class StoreService
	{
		public enum PayType
		{
			Gold, Free
		}

		// Gold values of cards when sold
		public static readonly int[] CARD_SELLBACK_GOLD = new int[]{25, 50, 100, 1000, 1000, 1000};
		/// <summary>
		/// Indexed by card rarity to price personal face-up card offers; a rarity 1 card is offered
		/// at 500 gold.
		/// </summary>
		private static readonly int[] CARD_PRICE_GOLD = new int[]{100, 500, 1000, 1000, 1000, 1000};
		
		public static void Init()
		{
			// Each call starts a fresh StoreIdolsThread.
			new StoreIdolsThread().Start();
		}
		
		
		/// <summary>
		/// LIMITED_ENTRANCE_FEE items are left out. Each known type gets its own message class, and
		/// any other type falls back to the plain StoreItem message.
		/// </summary>
		public static System.Collections.Generic.List<platform.message.store.StoreItem> GetStoreItems(System.Collections.Generic.List<StoreItemEntity> entities, Profile profile)
		{
			System.Collections.Generic.List<platform.message.store.StoreItem> items = new System.Collections.Generic.List<platform.message.store.StoreItem>();
            foreach (StoreItemEntity item in entities)
			{
				if (item.GetItemType() == StoreItemEntity.ItemType.LIMITED_ENTRANCE_FEE)
				{
					continue;
				}
				if (item.GetItemType() == StoreItemEntity.ItemType.CARD_FACE_UP)
				{
					items.Add(new message.store.FaceUpCardItem(item, IsPurchased(item, profile)));
				}
				else
				{
					if (item.GetItemType() == StoreItemEntity.ItemType.DECK)
					{
						DeckEntity deck = DeckCache.GetDeck(item.RefId());
						items.Add(new message.store.DeckItem(item, deck.Name(), deck.description, deck.GetCardTypeIds(), IsPurchased(item, profile)));
					}
					else
					{
						if (item.GetItemType() == StoreItemEntity.ItemType.IDOL)
						{
							// For idols, ownership comes from the profile's idol unlocks rather
							// than a purchase record, so an idol unlocked by other means also
							// shows as owned.
							items.Add(new message.store.IdolItem(item, IdolUnlockEntity.HasUnlocked(profile, System.Convert.ToInt16(item.RefId()))));
						}
						else
						{
							if (item.GetItemType() == StoreItemEntity.ItemType.AVATAR_OUTFIT)
							{
								AvatarOutfitEntity outfit = AvatarOutfitEntity.Find(System.Convert.ToInt32(item.RefId()));
                                
								items.Add(new message.store.AvatarOutfitItem(item, outfit, IsPurchased(item, profile)));
							}
							else
							{
								if (item.GetItemType() == StoreItemEntity.ItemType.AVATAR)
								{
									AvatarTypeEntity part = AvatarTypeEntity.Find(System.Convert.ToInt32(item.RefId()));
									items.Add(new message.store.AvatarPartItem(item, part, IsPurchased(item, profile)));
								}
								else
								{
									if (item.GetItemType() == StoreItemEntity.ItemType.BUNDLE)
									{
										System.Collections.Generic.List<platform.model.entity.store.StoreItemEntity> itemsInBundle = BundleEntity.ToStoreItems(item.RefId());
										// Bundle contents go through this same method, so fee
										// items inside a bundle are also left out and nested items
										// get their own owned flags.
										message.store.BundleItem bundle = new message.store.BundleItem(item, StoreService.GetStoreItems(itemsInBundle, profile), IsPurchased(item, profile));
										items.Add(bundle);
									}
									else
									{
										items.Add(new message.store.StoreItem(item));
									}
								}
							}
						}
					}
				}				
			}
			
			return items;
		}
		
		private static bool IsPurchased(StoreItemEntity item, Profile profile)
		{
			// True when a purchase record exists for this profile and the item's id.
			bool isPurchased = StoreItemPurchaseEntity.IsPurchased(profile, System.Convert.ToInt64(item.Id()));
			return isPurchased;
		}
		
		/// <summary>
		/// Checks run in a fixed order: the item must exist, a single-purchase item must not
		/// already be bought, and a non-public item must belong to the buyer.
		/// </summary>
		public static platform.message.Message BuyStoreItem(Profile buyer, long itemId, PayType payType)
		{
			StoreItemEntity item = StoreItemEntity.FindItem(System.Convert.ToInt64(itemId));
			if (item == null)
			{
				throw new util.IllegalActionException("The item doesn't exist.");
			}
			if (!item.CanPurchaseMoreThanOnce())
			{
				if (StoreItemPurchaseEntity.IsPurchased(buyer, System.Convert.ToInt64(item.Id())))
				{
					throw new util.IllegalActionException("The item has already been purchased.");
				}
			}
			if (!item.IsPublic())
			{
				if (item.ProfileId() != buyer.Id())
				{
					throw new util.IllegalActionException("You can only buy personal items directed to you.");
				}
			}
			// The purchase record is saved first, so it already exists when gold is taken and the
			// item is unlocked.
			StoreItemPurchaseEntity purchase = new StoreItemPurchaseEntity(buyer, System.Convert.ToInt64(item.Id()));
			purchase = purchase.Save();
			// With PayType.Free the item's gold cost is ignored entirely.
			if (payType != PayType.Free)
			{
				_payForItem(buyer, item, purchase);
			}
			return UnlockStoreItem(buyer, item);
		}

		/// <summary>
		/// Unlocks without checking or recording any purchase; BuyStoreItem is the path that does
		/// both.
		/// </summary>
		public static message.store.BuyStoreItemResponse UnlockStoreItem(Profile buyer, StoreItemEntity item)
		{
			System.Collections.Generic.List<Card> purchasedCards = new System.Collections.Generic.List<Card>();
			System.Collections.Generic.List<DeckInfo> purchasedDecks = new System.Collections.Generic.List<DeckInfo>();
			System.Collections.Generic.List<AvatarOutfitEntity> purchasedOutfits = new System.Collections.Generic.List<AvatarOutfitEntity>();
			System.Collections.Generic.List<int> purchasedAvatarParts = new System.Collections.Generic.List<int>();
			System.Collections.Generic.List<short> purchasedIdols = new System.Collections.Generic.List<short>();
			UnlockItem(item, buyer, purchasedCards, purchasedDecks, purchasedOutfits, purchasedAvatarParts, purchasedIdols);
            
			return new message.store.BuyStoreItemResponse(purchasedCards, purchasedDecks, purchasedOutfits, purchasedAvatarParts, purchasedIdols);
		}

		/// <summary>
		/// Each branch returns once its type is handled, and a type that matches no branch unlocks
		/// nothing. Results are appended to the shared lists, which lets bundle recursion gather
		/// everything into one response.
		/// </summary>
		private static void UnlockItem(StoreItemEntity item, Profile buyer, System.Collections.Generic.List<Card> purchasedCards, System.Collections.Generic.List<DeckInfo> purchasedDecks, System.Collections.Generic.List<AvatarOutfitEntity> purchasedOutfits, System.Collections.Generic.List<int> purchasedAvatarParts, System.Collections.Generic.List<short> purchasedIdols)
		{
			StoreItemEntity.ItemType type = item.GetItemType();
            
			if (type == StoreItemEntity.ItemType.CARD_FACE_UP)
			{
				CardType cardType = CardType.Find(System.Convert.ToInt16(item.RefId()));
				if (cardType == null)
				{
					throw new util.IllegalStateException("Could not find card type when buying a card. CardType: " + System.Convert.ToString(item.RefId()));
				}
				// Gives exactly one card of the type named by the item's reference id.
				purchasedCards.AddRange(CardCreationUtil.GiveCardsAndSave(1, buyer, cardType, true));
				Achievements.BuyFaceUp.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_FACE_DOWN)
			{
				// Face-down cards ignore the reference id and draw a random card type instead.
				CardType cardType = message.store.RandomCardUtil.GetRandomCardType();
				purchasedCards.AddRange(CardCreationUtil.GiveCardsAndSave(1, buyer, cardType, true, true));
				Achievements.BuyFaceDown.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_PACK)
			{
				purchasedCards.AddRange(CardCreationUtil.GiveCardPack(buyer));
				Achievements.BuyScrollPack.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_PACK_NEW)
			{
				purchasedCards.AddRange(CardCreationUtil.GiveCardPackNew(buyer));
				Achievements.BuyScrollPack.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_DECAY)
			{
				// The four resource items differ only in the resource the random card type is
				// drawn from; all of them unlock the same achievement.
				CardType cardType = message.store.RandomCardUtil.GetRandomCardType(CallersBane.Gameplay.ResourceType.DECAY);
				purchasedCards.AddRange(CardCreationUtil.GiveCardsAndSave(1, buyer, cardType, true, true));
				Achievements.BuyResourceScroll.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_ENERGY)
			{
				CardType cardType = message.store.RandomCardUtil.GetRandomCardType(CallersBane.Gameplay.ResourceType.ENERGY);
				purchasedCards.AddRange(CardCreationUtil.GiveCardsAndSave(1, buyer, cardType, true, true));
                Achievements.BuyResourceScroll.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_GROWTH)
			{
				CardType cardType = message.store.RandomCardUtil.GetRandomCardType(CallersBane.Gameplay.ResourceType.GROWTH);
				purchasedCards.AddRange(CardCreationUtil.GiveCardsAndSave(1, buyer, cardType, true, true));
				Achievements.BuyResourceScroll.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.CARD_ORDER)
			{
				CardType cardType = message.store.RandomCardUtil.GetRandomCardType(CallersBane.Gameplay.ResourceType.ORDER);
				purchasedCards.AddRange(CardCreationUtil.GiveCardsAndSave(1, buyer, cardType, true, true));
                Achievements.BuyResourceScroll.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.DECK)
			{
				// Demo profiles are refused here, and the bundle and avatar branches check the
				// same thing.
				if (buyer.IsDemo())
				{
					throw new util.IllegalActionException("You need to purchase the full game to use this feature.");
				}
				DeckEntity deck = DeckEntity.FindDeck(item.RefId());
				if (deck == null)
				{
					throw new util.IllegalStateException("Could not find deck when bought. DeckId: " + System.Convert.ToString(item.RefId()));
				}
				DeckEntity created = DeckCreationUtil.GiveDeck(buyer, deck, true);
				// The deck info returned is looked up by the name of the newly created deck.
				purchasedDecks.Add(DeckEntity.FindDeckInfoFor(buyer, created.Name()));
				return;
			}
			if (type == StoreItemEntity.ItemType.IDOL)
			{
			    IdolTypeEntity idol = UnlockIdol(buyer, System.Convert.ToInt16(item.RefId()));
				// The idol is reported even if the buyer already had it, since UnlockIdol returns
				// it either way.
				purchasedIdols.Add(idol.Id().Value);
				Achievements.BuyIdol.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.AVATAR_OUTFIT)
			{
				if (buyer.IsDemo())
				{
					throw new util.IllegalActionException("You need to purchase the full game to use this feature.");
				}
				AvatarOutfitEntity outfit = UnlockAvatarOutfit(buyer, item.RefId());
				purchasedOutfits.Add(outfit);
				Achievements.BuyAvatar.Unlock(buyer);
				return;
			}
			if (type == StoreItemEntity.ItemType.BUNDLE)
			{
				if (buyer.IsDemo())
				{
					throw new util.IllegalActionException("You need to purchase the full game to use this feature.");
				}
				// Every item in the bundle is unlocked through this same method into the same
				// lists, so a bundle's cards, decks, idols and avatar pieces all appear in one
				// response.
				System.Collections.Generic.List<platform.model.entity.store.StoreItemEntity> items = BundleEntity.ToStoreItems(item.RefId());
				
                foreach(platform.model.entity.store.StoreItemEntity storeItem in items)
                {
                    UnlockItem(storeItem, buyer, purchasedCards, purchasedDecks, purchasedOutfits, purchasedAvatarParts, purchasedIdols);
                }
                
				return;
			}
			if (type == StoreItemEntity.ItemType.AVATAR)
			{
				if (buyer.IsDemo())
				{
					throw new util.IllegalActionException("You need to purchase the full game to use this feature.");
				}
				int avatarTypeId = System.Convert.ToInt32(item.RefId());
				
				// The part is reported only when it is newly unlocked, but the achievement is
				// granted either way.
				bool unlocked = UnlockAvatarPart(buyer, avatarTypeId);
				
                if (unlocked)
				{
					purchasedAvatarParts.Add(avatarTypeId);
				}
				Achievements.BuyAvatar.Unlock(buyer);
			}
		}

		/// <summary>
		/// Throws when the idol type does not exist; otherwise it unlocks the idol only if it is
		/// not already unlocked.
		/// </summary>
		private static IdolTypeEntity UnlockIdol(Profile profile, System.Nullable<short> refId)
		{
			IdolTypeEntity idol = IdolTypeEntity.Find(refId);
			if (idol == null)
			{
				throw new util.IllegalStateException("Could not find idol type when purchasing: " + System.Convert.ToString(refId));
			}
			if (!IdolUnlockEntity.HasUnlocked(profile, refId))
			{
				IdolUnlockEntity.Unlock(profile, idol);
			}
			return idol;
		}

		/// <summary>
		/// Every avatar part of the outfit is unlocked; parts already owned are skipped inside
		/// UnlockAvatarPart.
		/// </summary>
		private static AvatarOutfitEntity UnlockAvatarOutfit(Profile profile, System.Nullable<long> refId)
		{
			AvatarOutfitEntity outfit = AvatarOutfitEntity.Find(System.Convert.ToInt32(refId));
			if (outfit == null)
			{
				throw new util.IllegalStateException("Could not find avatar outfit when bought: " + System.Convert.ToString(refId));
			}

            foreach (int avatarTypeId in outfit.GetAvatarTypeEntityIds())
			{
				UnlockAvatarPart(profile, avatarTypeId);
			}
			return outfit;
		}

		/// <summary>
		/// Returns true only when this call made the unlock, and false when the profile already had
		/// the part.
		/// </summary>
		private static bool UnlockAvatarPart(Profile profile, int avatarTypeId)
		{
			AvatarTypeEntity part = AvatarTypeEntity.Find(avatarTypeId);
			if (part == null)
			{
				throw new util.IllegalStateException("Could not find avatar part: " + avatarTypeId);
			}
			if (AvatarUnlockEntity.HasUnlocked(profile, part))
			{
				return false;
			}
			AvatarUnlockEntity.Unlock(profile, part);
			return true;
		}

		/// <summary>
		/// Gold is credited card by card, so a non-tradable card throws after the cards before it
		/// have already been paid for.
		/// </summary>
		public static void SellCards(Profile seller, System.Collections.Generic.List<long> cardIds)
		{
			System.Collections.Generic.List<Card> cards = Card.FindCardsByOwner(cardIds, seller);
			if (cards == null)
			{
				throw new util.IllegalActionException("Profile does not own any of the cards");
			}
            foreach (Card card in cards)
            {
                if (!card.tradable)
                {
                    throw new util.IllegalActionException("Card not tradeable");
                }
                // The base price for the rarity is tripled once per card level: a rarity 1 card at
                // level 2 pays 50×3×3 = 450 gold, and a rarity 0 card at level 0 pays 25.
                int persel = CARD_SELLBACK_GOLD[card.type.rarity];

                for (int i = 0; i < card.level; i++)
                {
                    persel *= 3;
                }

                TransactionService.AddGold(seller, persel);
            }


			// Ownership of the sold cards passes to the shopkeeper profile once all gold has been
			// credited.
			DeckUtil.ReassignCardsAndRepair(cards, ProfileUtil.FindShopkeeper());
		}

		/// <summary>
		/// The personal item list is read once, and the same list is passed to all three refill
		/// steps.
		/// </summary>
		public static void EnsurePersonalStoreItems(Profile sender)
		{
			System.Collections.Generic.List<StoreItemEntity> items = StoreItemEntity.FindPersonalItems(sender);
			EnsurePersonalFaceUpCards(sender, items);
			EnsurePersonalAvatarOutfits(sender, items);
			EnsurePersonalAvatarHeads(sender, items);
		}
		
		private static void EnsurePersonalFaceUpCards(Profile profile, System.Collections.Generic.List<StoreItemEntity> items)
		{
			// Unexpired personal card offers are counted per rarity, with slots for rarities 0 to
			// 4.
			GregorianCalendar now = new GregorianCalendar();
			int[] howMany = new int[5];
			foreach (StoreItemEntity item in items)
			{
				if (item.IsCard())
				{
					// Expired offers are deleted and not counted, so they get replaced below.
					if (now.After(item.Expires()))
					{
						item.Delete();
					}
					else
					{
                        long cardTypeId = item.RefId().Value;
						int rarity = (int)CardType.Find(System.Convert.ToInt16(cardTypeId)).rarity;
                        int rarityCount = howMany[rarity];
						howMany[rarity] = rarityCount + 1;
					}
				}
			}

            bool fromCurrentSet = Vars.CardFaceUpFromLatestSet();
			int setId = Vars.LatestSet();
			// 86400000 is the number of milliseconds in a day, so new offers expire the configured
			// number of days from now.
			Date expires = new java.util.Date(JavaSystem.CurrentTimeMillis() + 86400000L * Vars.CardFaceUpRefreshDays());
			System.Collections.Generic.ICollection<short> owned = null;
			// From here on, the calendar holds the expiry time used for every new offer.
			now.SetTime(expires);

			// Only rarities 0 to 2 are topped up, each to two offers; with one live rarity 1
			// offer, exactly one more rarity 1 card is created.
			for (int rarity = 0; rarity < 3; rarity++)
			{
				while (howMany[rarity] < 2)
				{
					CardType cardType;
					if (fromCurrentSet)
					{
						cardType = CardCreationUtil.RandomForRarityAndSet(rarity, setId);
					}
					else
					{
						// When cards are not limited to the latest set, a coin flip chooses
						// between a pick biased by the profile's completed card types, loaded once
						// at most, and a plain random pick for the rarity.
						if (RandomUtil.Rnd() > 0.5)
						{
							if (owned == null)
							{
								owned = Card.GetCompletedCardTypes(profile);
							}
							cardType = CardCreationUtil.RandomForRarityBiased(owned, rarity);
						}
						else
						{
							cardType = CardCreationUtil.RandomForRarity(rarity);
						}
					}

                    // The price comes from CARD_PRICE_GOLD for the chosen card's rarity.
                    StoreItemEntity dbItem = new StoreItemEntity(StoreItemEntity.ItemType.CARD_FACE_UP, cardType.Id(), CARD_PRICE_GOLD[cardType.rarity], profile, now);
					dbItem.Save();
					
					howMany[rarity]++;
				}
			}
		}

		private static void EnsurePersonalAvatarOutfits(Profile profile, System.Collections.Generic.List<StoreItemEntity> items)
		{
			System.Collections.Generic.List<System.Nullable<long>> boxed = new System.Collections.Generic.List<System.Nullable<long>>();
			// The reference ids of just-expired outfits go into boxed, so those outfits are not
			// offered again in this refresh.
			int existing = DeleteExpiredItemsOfType(profile, items, StoreItemEntity.ItemType.AVATAR_OUTFIT, boxed);

			// The target is three live outfit offers; when three or more are already live, the
			// loop returns on its first pass.
			int units = 3 - existing;
			int price = Vars.StoreOutfitPriceGold();

			GregorianCalendar now = new GregorianCalendar();
			Date expires = new java.util.Date(JavaSystem.CurrentTimeMillis() + 86400000L * Vars.StoreOutfitRefreshDays());
			now.SetTime(expires);

			
			System.Collections.Generic.List<AvatarOutfitEntity> all = AvatarOutfitEntity.All();
			java.util.JavaCollections.Shuffle(all);
			
			foreach (AvatarOutfitEntity outfit in all)
			{
				if (units <= 0)
				{
					return;
				}
				if (outfit.type.GetValueOrDefault() != AvatarOutfitEntity.Type.STORE)
				{
					continue;
				}
				if (ContainsBoxed(boxed, outfit.Id()))
				{
					continue;
				}
				AvatarTypeEntity body = AvatarTypeEntity.Find(outfit.body);
				// Only store outfits whose body part exists and is not yet unlocked by the profile
				// are offered; the shuffle makes the choice random.
				if (body != null && !AvatarUnlockEntity.HasUnlocked(profile, body))
				{
					units--;
					// Price is the configured base times the outfit's multiplier, passed through
					// StoreIdolsThread.RoundPrice.
					new StoreItemEntity(StoreItemEntity.ItemType.AVATAR_OUTFIT, System.Convert.ToInt64(outfit.Id()), StoreIdolsThread.RoundPrice(price * outfit.costMultiplier), profile, now).Save();
				}
			}
		}

		private static void EnsurePersonalAvatarHeads(Profile profile, System.Collections.Generic.List<StoreItemEntity> items)
		{
			System.Collections.Generic.List<System.Nullable<long>> boxed = new System.Collections.Generic.List<System.Nullable<long>>();
			// The head quota is two live offers; reference ids of expired head offers are kept out
			// of this refresh.
			int existing = DeleteExpiredItemsOfType(profile, items, StoreItemEntity.ItemType.AVATAR, boxed);

			int units = 2 - existing;
			int price = Vars.StoreAvatarPartPriceGold();

			var now = new GregorianCalendar();
			Date expires = new java.util.Date(JavaSystem.CurrentTimeMillis() + 86400000L * Vars.StoreAvatarPartRefreshDays());
			now.SetTime(expires);

			
			System.Collections.Generic.List<AvatarTypeEntity> all = AvatarTypeEntity.All();
			java.util.JavaCollections.Shuffle(all);
			
			foreach (AvatarTypeEntity part in all)
			{
				if (units <= 0)
				{
					return;
				}
				// Only store heads are offered, and only those neither just expired nor already
				// unlocked by the profile.
				if (part.part != AvatarTypeEntity.PartType.HEAD)
				{
					continue;
				}
				if (part.type.GetValueOrDefault() != AvatarTypeEntity.Type.STORE)
				{
					continue;
				}
				if (ContainsBoxed(boxed, part.Id()))
				{
					continue;
				}
				if (AvatarUnlockEntity.HasUnlocked(profile, part))
				{
					continue;
				}
				units--;
				
				new StoreItemEntity(StoreItemEntity.ItemType.AVATAR, System.Convert.ToInt64(part.Id()), StoreIdolsThread.RoundPrice(price * part.costMultiplier), profile, now).Save();
			}
		}

		/// <summary>
		/// The int? is widened to long? and compared with lifted ==, so two nulls count as equal.
		/// </summary>
		private static bool ContainsBoxed(System.Collections.Generic.List<System.Nullable<long>> list, System.Nullable<int> value)
		{
            System.Nullable<long> boxed = value;
            
            foreach (System.Nullable<long> l in list)
			{
                if (boxed == l) { return true; }
            }
			
			return false;
		}

		/// <summary>
		/// Returns how many unexpired items of this type belong to the profile; expired ones are
		/// deleted and their reference ids added to removedItems when that list is given.
		/// </summary>
		private static int DeleteExpiredItemsOfType(Profile profile, System.Collections.Generic.List<StoreItemEntity> items, StoreItemEntity.ItemType type, System.Collections.Generic.List<System.Nullable<long>> removedItems)
		{
			GregorianCalendar now = new GregorianCalendar();

			int existing = 0;
			
			foreach (StoreItemEntity item in items)
			{
				if (item.GetItemType() != type)
				{
					continue;
				}
				// Items with no owner are skipped when a profile is given.
				if (!item.ProfileId().HasValue && profile != null)
				{
					continue;
				}
				if (!item.ProfileId().Equals(profile.Id()))
				{
					continue;
				}
				if (now.After(item.Expires()))
				{
					item.Delete();
					if (removedItems != null)
					{
						removedItems.Add(item.RefId());
					}
				}
				else
				{
					existing++;
				}
			}
			
			return existing;
		}
		
		/// <summary>
		/// Gold is taken only when the item's cost is above zero.
		/// </summary>
		private static void _payForItem(Profile buyer, StoreItemEntity item, StoreItemPurchaseEntity spe)
		{
			if (item.CostGold() > 0)
			{
				TransactionService.SubGold(buyer, item.CostGold());
			}
		}
	}
}
