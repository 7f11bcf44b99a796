/*
 * Persists each player's named decks and their card links, and builds lightweight DeckInfo
 * summaries straight from rows without loading any cards. The JPQL named queries are registered as
 * delegates in the static constructor, and the other finders query through the dao directly. A
 * deck is first created with Create to obtain an id, then filled by SaveWithCards, which rebuilds
 * the card links, recomputes the resources and stores a validity flag. RepairIfNeeded swaps out
 * cards the owner no longer holds for owned cards of the same type, then revalidates the deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using battle.util;
using CallersBane.Gameplay;
using global::java.util;
using javax.persistence;
using org.hibernate.annotations;
using Row = javax.persistence.Row;

namespace platform.model.entity.deck
{
	[global::javax.persistence.Table("decks")]
	[global::javax.persistence.Entity]
	[global::org.hibernate.annotations.Cache(CacheConcurrencyStrategy.NONSTRICT_READ_WRITE, region="Lobby")]
	[global::javax.persistence.NamedQuery("DeckEntity.byId", "SELECT d FROM DeckEntity d WHERE d.id = ?")]
	[global::javax.persistence.NamedQuery("DeckEntity.byOwner", "SELECT d FROM DeckEntity d WHERE d.owner = ?")]
	[global::javax.persistence.NamedQuery("DeckEntity.byOwnerAndName", "SELECT d FROM DeckEntity d WHERE (d.owner,d.name) = (?,?)")]
	[global::javax.persistence.NamedQuery("DeckEntity.setInvalid", "UPDATE DeckEntity d SET d.valid=false WHERE (d.owner,d.name) = (?,?)")]
	public class DeckEntity : BaseEntity<long?>
	{
		/// <summary>
		/// Card links owned by this deck. Saving cascades to them, they load eagerly with the deck,
		/// and a link removed from this collection is deleted on save; SaveWithCards and
		/// RepairIfNeeded both depend on that deletion.
		/// </summary>
		[global::javax.persistence.OneToMany(cascade=new CascadeType[]
		{
			CascadeType.ALL
		}, mappedBy="deck", fetch=FetchType.EAGER, orphanRemoval=true), global::org.hibernate.annotations.Fetch(FetchMode.JOIN)]
			internal ICollection<DeckCard> cards = new JavaHashSet<DeckCard>();

		private static Dao<DeckEntity, long?> dao;

		static DeckEntity()
		{
			dao = new Dao<DeckEntity, long?>();
			NamedQueries.Register("DeckEntity.byId", delegate(EntityManager em, QueryParams p)
			{
				return em.Query<DeckEntity>().Where(r => Sql.Eq(r["id"], p[1])).GetResultList();
			});
			NamedQueries.Register("DeckEntity.byOwner", delegate(EntityManager em, QueryParams p)
			{
				return em.Query<DeckEntity>().Where(r => Sql.Eq(r["owner"], p[1])).OrderBy("name").GetResultList();
			});
			NamedQueries.Register("DeckEntity.byOwnerAndName", delegate(EntityManager em, QueryParams p)
			{
				return em.Query<DeckEntity>().Where(r => Sql.Eq(r["owner"], p[1]) && Sql.Eq(r["name"], p[2])).GetResultList();
			});
			// Bulk update that sets valid to false for one owner and name without loading the
			// entity.
			NamedQueries.RegisterUpdate("DeckEntity.setInvalid", delegate(EntityManager em, QueryParams p)
			{
				return em.Query<DeckEntity>().Where(r => Sql.Eq(r["owner"], p[1]) && Sql.Eq(r["name"], p[2])).Update(delegate(RowSetter s)
				{
					s["valid"] = false;
				});
			});
		}

		[global::javax.persistence.Id, global::javax.persistence.GeneratedValue]
		internal long? id;
		
		[Column(nullable = false)]
		private string name;
		
		[Column("owner_id")]
		private int? owner;
		
		public string metadata;
		
		private string resources;
		
		public bool? valid;
		
		[global::javax.persistence.Temporal(TemporalType.TIMESTAMP), Column(insertable = false)]
		public Calendar updated;
		
		public string description;
		
		/// <summary>
		/// Returns true when the owner has at least one deck with this name, judged by a row count.
		/// </summary>
		public static bool Exists(Profile owner, string name)
		{
			return dao.Query().Where(r => Sql.Eq(r["owner"], owner.Id()) && Sql.Eq(r["name"], name)).Count() != 0L;
		}
		
		/// <summary>
		/// Deletes each of the profile's decks by reloading it by name, so its card links go with
		/// it through the cascade.
		/// </summary>
		public static void DeleteAllFor(Profile p)
		{
			foreach(DeckInfo di in FindDeckInfoFor(p))
			{
				FindFor(p, di.name).Delete();
			}
		}
		
		public static void SetInvalid(Profile owner, string deckName)
		{
			dao.ExecuteNamedQuery("DeckEntity.setInvalid", new Object[]{owner.Id(), deckName});
		}

		/// <summary>
		/// Maps a raw row to a DeckInfo. A null valid column stays null rather than false, and a
		/// null updated column becomes a null Calendar, which DeckInfo turns into timestamp 0.
		/// </summary>
		static DeckInfo NewDeckInfo(Row d)
		{
			var name = d.Str("name");
			var resources = d.Str("resources");
			bool? valid = d["valid"] != null ? (bool?)d.Bool("valid") : null;
			var updated = d["updated"] == null ? null : GregorianCalendar.OfMillis(d.Long("updated"));
			var description = d.Str("description");
			return new DeckInfo(name, resources, valid, updated, description);
		}
		
		/// <summary>
		/// Returns summaries for all of the owner's decks, most recently updated first.
		/// </summary>
		public static List<DeckInfo> FindDeckInfoFor(Profile owner)
		{
			return dao.Query().Where(r => Sql.Eq(r["owner"], owner.Id()))
				.OrderByDesc("updated")
				.Select(NewDeckInfo);
		}
		
		public static DeckInfo FindDeckInfoFor(long? refId)
		{
			return Single(dao.Query().Where(x => Sql.Eq(x["id"], refId)).Select(NewDeckInfo));
		}

		public static DeckInfo FindDeckInfoFor(Profile p, string name)
		{
			return Single(dao.Query().Where(x => Sql.Eq(x["owner"], p.Id()) && Sql.Eq(x["name"], name)).Select(NewDeckInfo));
		}

		/// <summary>
		/// Requires exactly one row: it throws NoResultException on none and
		/// NonUniqueResultException on two or more.
		/// </summary>
		private static DeckInfo Single(List<DeckInfo> r)
		{
			if (r.Count == 0) throw new NoResultException("No entity found for query");
			if (r.Count > 1) throw new NonUniqueResultException("result returns more than one elements");
			return r[0];
		}

		public static List<string> FindNamesFor(Profile owner)
		{
			return dao.Query().Where(r => Sql.Eq(r["owner"], owner.Id())).OrderBy("name")
				.Select(delegate(Row r)
				{
					return r.Str("name");
				});
		}

		public static DeckEntity FindFor(Profile owner, string deckName)
		{
			return dao.FindOneByNamedQuery("DeckEntity.byOwnerAndName", new Object[]{owner.Id(), deckName});
		}

		public static List<DeckEntity> FindFor(Profile owner)
		{
			return dao.FindByNamedQuery("DeckEntity.byOwner", new Object[]{owner.Id()});
		}

		public static DeckEntity FindDeck(long? deckId)
		{
			return dao.FindOneByNamedQuery("DeckEntity.byId", new Object[]{deckId});
		}

		public DeckEntity()
		{
		}

		public DeckEntity(string name, Profile owner)
		{
			this.name = name;
			this.owner = owner.Id();
		}

		public override long? Id()
		{
			return id;
		}

		public string Name()
		{
			return name;
		}

		public int? Owner()
		{
			return owner;
		}
		
		/// <summary>
		/// These three getters all leave out cards whose type is not available. This one returns a
		/// set, while the two below return lists.
		/// </summary>
		public ICollection<global::platform.model.entity.card.Card> GetCards()
		{
			var cardSet = new JavaHashSet<global::platform.model.entity.card.Card>();
			if (cards != null)
			{
				foreach (var deckCard in cards)
				{
					if (deckCard.card.type.available)
					{
						cardSet.Add(deckCard.card);
					}
				}
			}
			return cardSet;
		}
		
		public List<short?> GetCardTypeIds()
		{
			var cardSet = new List<short?>();
			if (cards != null)
			{
				foreach (var deckCard in cards)
				{
					if (deckCard.card.type.available)
					{
						cardSet.Add(deckCard.card.type.Id());
					}
				}
			}
			return cardSet;
		}
		
		public List<long?> GetCardIds()
		{
			var cardSet = new List<long?>();
			if (cards != null)
			{
				foreach (var deckCard in cards)
				{
					if (deckCard.card.type.available)
					{
						cardSet.Add(deckCard.card.Id());
					}
				}
			}
			return cardSet;
		}
		
		public ICollection<ResourceType> GetResources()
		{
			return platform.util.DeckUtil.GetResources(resources);
		}
		
		[PreUpdate]
		protected void OnUpdate()
		{
			updated = global::java.util.Calendar.GetInstance();
		}

		public DeckEntity Save()
		{
			return dao.Save(this);
		}

		/// <summary>
		/// Requires an id, so Create must run first. Replaces all card links with the given set,
		/// stores the resources used and sets valid from DeckUtil.Validate. The deck is saved even
		/// when errors exist, and the errors are returned to the caller.
		/// </summary>
		public List<platform.util.DeckUtil.ValidationError> SaveWithCards(ICollection<global::platform.model.entity.card.Card> cardSet)
		{
			if (!id.HasValue)
			{
				throw new InvalidOperationException("Deck must be created before saving cards.");
			}
			cards.Clear();
			foreach (var c in cardSet)
			{
				cards.Add(new DeckCard(this, c));
			}
			resources = platform.util.DeckUtil.ResourcesUsed(cardSet);
			var errors = platform.util.DeckUtil.Validate(cardSet);
			valid = errors.Count == 0;
			dao.Save(this);

			return errors;
		}

		/// <summary>
		/// Inserts a new deck and copies the generated id onto this instance, so later
		/// SaveWithCards calls on it pass the id check. Throws if the deck already has an id.
		/// </summary>
		public DeckEntity Create()
		{
			if (id.HasValue) throw new InvalidOperationException("Deck already created");
			DeckEntity deck = dao.Save(this);
			this.id = deck.id;
			return deck;
		}
		
		public void Delete()
		{
			dao.Delete(this);
		}
		
		internal static void DeleteAll()
		{
			dao.DeleteAll();
		}
		
		/// <summary>
		/// Expects the owner profile to exist. Removes links to cards not owned by the deck's owner
		/// and counts them per card type; if nothing was removed, it returns without saving.
		/// </summary>
		public void RepairIfNeeded()
		{
			var owner = Profile.FindById(Owner());
			var freq = new FrequencyTable<Object>();
			// Iterates over a copy so that links can be removed from cards during the loop.
			foreach (var deckCard in cards.ToList())
			{
					if (!deckCard.card.owner.Equals(owner.Id()))
					{
						freq.Increment(deckCard.card.type.Id());
						cards.Remove(deckCard);
					}
				}
			if ( freq.Size() == 0)
			{
				return;
			}
				
			// For each type, adds up to the removed count of the owner's cards of that type that
			// are not already linked; i counts additions and j scans candidates. For example, if
			// two foreign type-7 cards were removed and the owner holds three type-7 cards, one
			// already in the deck, the other two are added. With too few owned cards, the deck
			// ends up shorter.
			foreach (var typeIdObj in freq)
			{
				var ownedCards = global::platform.model.entity.card.Card.FindByOwnerOfType(owner, (short?)typeIdObj);
				var num = freq.Get(typeIdObj);
				
				for (int i = 0, j = 0; i < num && j < ownedCards.Count; ++j)
				{
					// make sure the card is not added to the deck.
					bool isAdd = false;
					foreach (var dc in cards)
					{
						if (dc.card.Id().Value == ownedCards[j].Id().Value)
						{
							isAdd = true;
							break;
						}
					}
					if (!isAdd)
					{
						this.cards.Add(new DeckCard(this, ownedCards[j]));
						++i;
					}
				}
			}
			
			// Revalidates over the full repaired card set and saves. Unlike GetCards, no
			// availability filter is applied here.
			var gCards = new JavaHashSet<platform.model.entity.card.Card>();
			foreach (var deckCard in cards)
			{
				gCards.Add(deckCard.card);
			}
			var errors = platform.util.DeckUtil.Validate(gCards);
			valid = errors.Count == 0;
			Save();
		}
	}
}
