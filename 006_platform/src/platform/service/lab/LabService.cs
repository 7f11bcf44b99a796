/*
 * Manages a profile's lab entries, each bound to one custom deck and a state of CREATED, ACTIVE or
 * USED. GetRandomEntry moves a CREATED entry to ACTIVE when it is handed out. SaveDeck either
 * rewrites a still-CREATED deck in place or starts a new entry once the previous one is claimed.
 * RetireEntry and ClaimReward end an entry, and ClaimReward pays gold per win; SaveDeck and
 * ClaimReward act only on the profile's latest entry, found by FindLast.
 */
using System;
using System.Collections.Generic;
using platform.message.profile;
using platform.message.store;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.deck;
using platform.model.entity.lab;
using platform.model.entity.message;
using platform.model.entity.vars;
using platform.service.card;
using platform.util;

namespace platform.service.lab
{
	public class LabService
	{
		public static List<LabEntryInfo> GetTopDecks()
		{
			return LabEntryEntity.FindTopDecks(20);
		}

		public static LabEntryEntity GetRandomEntry()
		{
			LabEntryEntity labEntry = LabEntryEntity.GetRandomPlayable();
			if (labEntry == null)
			{
				return null;
			}
			// The state is changed on the entity only; no save call follows here.
			if (labEntry.state == platform.model.entity.lab.LabEntryEntity.State.CREATED)
			{
				labEntry.state = LabEntryEntity.State.ACTIVE;
			}
			return labEntry;
		}

		public static void SaveDeck(Profile profile, string deckName, List<long?> poolCardIds)
		{
			LabEntryEntity current = LabEntryEntity.FindLast(profile);
			if (current == null)
			{
				CreateNewDeck(profile, deckName, poolCardIds);
			}
			else
			{
				// A CREATED entry has not been handed out yet, so its deck is replaced in place;
				// the old cards are deleted before the new ones are saved so the two sets do not
				// mix.
				if (current.state == platform.model.entity.lab.LabEntryEntity.State.CREATED)
				{
					CustomDeckEntity deck = CustomDeckEntity.FindById(current.customDeckId);
					deck.SetName(deckName);
					CustomDeckCardEntity.DeleteFor(current.customDeckId);
					CustomDeckCardEntity.Save(deck, poolCardIds);
				}
				else
				{
					// Every state other than CREATED needs the previous entry claimed first.
					if (!current.claimed)
					{
						throw new IllegalActionException("You must claim your previous entry before saving a new deck.");
					}
					else
					{
						if (current.state == platform.model.entity.lab.LabEntryEntity.State.USED)
						{
							CreateNewDeck(profile, deckName, poolCardIds);
						}
						else
						{
							// An ACTIVE entry becomes USED as its replacement is created; a
							// claimed entry in any other state leaves nothing changed.
							if (current.state == platform.model.entity.lab.LabEntryEntity.State.ACTIVE)
							{
								CreateNewDeck(profile, deckName, poolCardIds);
								current.state = LabEntryEntity.State.USED;
							}
						}
					}
				}
			}
		}

		private static void CreateNewDeck(Profile profile, string name, List<long?> cardIds)
		{
			string resources = DeckUtil.ResourcesUsed(CardPoolService.GetCards(cardIds));
			CustomDeckEntity deck = new CustomDeckEntity(name, profile, resources).Save();
			CustomDeckCardEntity.Save(deck, cardIds);
			new LabEntryEntity(profile, deck).Save();
		}

		public static List<short?> GetDeckCardTypes(LabEntryEntity entry)
		{
			List<short?> cardTypes = new List<short?>();
			foreach (Card card in CustomDeckCardEntity.FindCards(entry.customDeckId))
			{
				cardTypes.Add(card.type.Id());
			}
			return cardTypes;
		}

		public static LabEntryInfo GetLabInfo(Profile profile)
		{
			LabEntryEntity entry = LabEntryEntity.FindLast(profile);
			if (entry == null)
			{
				return null;
			}
			CustomDeckEntity deck = CustomDeckEntity.FindById(entry.customDeckId);
			return new LabEntryInfo(profile, entry, deck);
		}

		public static void RetireEntry(Profile profile, LabEntryEntity entry)
		{
			// Returning early on USED keeps the collect-reward message from being posted twice for
			// one entry.
			if (entry.state == platform.model.entity.lab.LabEntryEntity.State.USED)
			{
				return;
			}
			entry.state = LabEntryEntity.State.USED;
			new MessageEntity(profile, MessageEntity.Type.COLLECT_LAB_REWARD).Save();
		}

		public static void ClaimReward(Profile profile, long labEntryId)
		{
			LabEntryEntity lab = LabEntryEntity.Find(labEntryId);
			if (lab == null)
			{
				throw new ArgumentException("Trying to claim for a non existing lab entry id.");
			}
			LabEntryEntity last = LabEntryEntity.FindLast(profile);
			// Comparing deck ids with the profile's latest entry makes only that latest entry
			// claimable.
			if (last == null || !object.Equals(last.customDeckId, lab.customDeckId))
			{
				throw new ArgumentException("Trying to claim for a lab entry of another profile.");
			}
			if (lab.claimed)
			{
				throw new ArgumentException("Trying to claim for a already claimed lab entry.");
			}
			// e.g. 3 wins at a per-win value of 50 pay 150; with no wins nothing is credited, but
			// the entry is still marked claimed and USED.
			int gold = lab.wins.Value * Vars.RewardPerLabWin();
			if (gold > 0)
			{
				TransactionService.AddGold(profile, gold);
				MessageCenter.Post(new ProfileDataInfo(profile), profile);
			}
			lab.claimed = true;
			lab.state = LabEntryEntity.State.USED;
		}
	}
}
