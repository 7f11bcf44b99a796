/*
 * Gives a profile copies of a deck, either from a DeckEntity or from a named deck on the template
 * profile. The deck is created under a name that the profile does not already use.
 */
using System;
using System.Collections.Generic;
using battle.util;
using java.util;
using platform.model.entity;
using platform.model.entity.card;
using platform.model.entity.deck;

namespace platform.util
{
	public class DeckCreationUtil
	{
		public static void GiveTemplateDeck(Profile toProfile, string templateDeckName, bool trade)
		{
			DeckEntity deckEntity = DeckEntity.FindFor(ProfileUtil.FindDeckTemplateProfile(), templateDeckName);
			DeckCreationUtil.GiveDeck(toProfile, deckEntity, trade);
		}

		/// <summary>
		/// One new card is created per card in the source deck, whatever the profile already owns,
		/// and the new deck is filled only with those new cards.
		/// </summary>
		public static DeckEntity GiveDeck(Profile toProfile, DeckEntity copyFrom, bool trade)
		{
			string uniqueDeckName = DeckCreationUtil.GetUniqueDeckName(toProfile, copyFrom.Name());
			ICollection<Card> cards = copyFrom.GetCards();
			JavaHashSet<Card> hashSet = new JavaHashSet<Card>();
			foreach (Card card in cards)
			{
				hashSet.AddAll(CardCreationUtil.GiveCardsAndSave(1, toProfile, card.type, trade));
			}
			DeckEntity deckEntity = new DeckEntity(uniqueDeckName, toProfile);
			deckEntity.Create();
			deckEntity.SaveWithCards(hashSet);
			return deckEntity;
		}

		/// <summary>
		/// Unlike GiveDeck, this reuses owned cards. EnsureProfileCards first makes up any missing
		/// copies. Then each template card claims one owned card of the same type, and that card is
		/// removed from cards2 so that no copy is assigned twice.
		/// </summary>
		public static void EnsureTemplateDeck(Profile toProfile, string templateDeckName, bool trade)
		{
			ICollection<Card> cards = DeckEntity.FindFor(ProfileUtil.FindDeckTemplateProfile(), templateDeckName).GetCards();
			CardCreationUtil.EnsureProfileCards(toProfile, cards, trade);
			List<Card> cards2 = Card.FindByOwner(toProfile);
			JavaHashSet<Card> hashSet = new JavaHashSet<Card>();
			foreach (Card card in cards)
			{
				Card item;
				hashSet.Add(item = DeckCreationUtil.FindCard(card, cards2));
				cards2.Remove(item);
			}
			DeckEntity deckEntity = new DeckEntity(DeckCreationUtil.GetUniqueDeckName(toProfile, templateDeckName), toProfile);
			deckEntity.Create();
			deckEntity.SaveWithCards(hashSet);
		}

		/// <summary>
		/// Returns the first card whose type equals the given card's type, or null when there is
		/// none.
		/// </summary>
		private static Card FindCard(Card card, List<Card> cards)
		{
			foreach (Card card2 in cards)
			{
				if (card.type.Equals(card2.type))
				{
					return card2;
				}
			}
			return null;
		}

		/// <summary>
		/// If the name "Starter" is taken, the next tries are "Starter 2" and then "Starter 3".
		/// </summary>
		private static string GetUniqueDeckName(Profile toProfile, string name)
		{
			int num = 2;
			string text = name;
			while (DeckEntity.Exists(toProfile, text))
			{
				text = name + " " + num;
				num++;
			}
			return text;
		}
	}
}
