/*
 * Persists cards owned by profiles and answers owner-scoped questions about them. Each JPQL named
 * query is also registered in the static constructor as a builder lambda under the same name. The
 * static helpers run these by name with either 1-based positional parameters or named ones. Trade
 * moves cards between profiles, records history and drops stats, while Delete removes stats and
 * deck entries before the card row. Type questions such as IsUnit, Cost or SubTypes are forwarded
 * to the card's CardType, so type must be set before they are called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using java.util;
using javax.persistence;
using org.hibernate.annotations;

using CallersBane.Gameplay;
using platform.model.entity.deck;
using platform.util.function;
using Function = platform.util.function.Function;

namespace platform.model.entity.card
{
    [Entity]
    [Table("cards")]
    [NamedQuery("Card.byOwner", "SELECT c FROM Card c WHERE c.owner = ? AND c.type.available=1")]
    [NamedQuery("Card.byOwnerOfType", "SELECT c FROM Card c WHERE c.owner = ? AND c.type.id = ? AND c.type.available=1")]

    [NamedQuery("Card.findCardByOwner", "SELECT c FROM Card c WHERE id = ? AND c.owner = ? AND c.type.available=1")]
    [NamedQuery("Card.findCardsFromIds", "SELECT c FROM Card c WHERE c.owner=:owner AND c.id IN :cardIds AND c.type.available=1")]

    [NamedQuery("Card.countRarity", "SELECT COUNT(c) FROM Card c WHERE c.owner=:owner AND c.type.rarity=:rarity AND c.type.available=1")]

    [NamedQuery("Card.deleteAllFor", "DELETE FROM Card c WHERE c.owner = ?")]

    [NamedQuery("Card.findCompletedCardTypes", "SELECT c.type.id FROM Card c WHERE c.owner=:owner GROUP BY c.type HAVING COUNT(*) > 2")]
    [NamedQuery("Card.findTypes", "SELECT c.type.id FROM Card c WHERE c.id IN :cardIds")]
    public class Card : BaseEntity<long?>
    {
        /// <summary>
        /// One shared DAO serves every static lookup, Save and Delete in this class.
        /// </summary>
        private static Dao<Card, long?> dao = new Dao<Card, long?>();

        /// <summary>
        /// The database assigns the id on save, and Save copies it back onto this instance; before
        /// that it is null.
        /// </summary>
        [Id]
        [GeneratedValue]
        protected internal long? id;

        [Column("owner_id", nullable = false)] 
        public int? owner;

        [ManyToOne(optional = false)]
        [JoinColumn("type_id", nullable = false, updatable = false)] 
        public CardType type;

        /// <summary>
        /// Level gates features: 1 or more gives stats, 2 or more gives foil, and Trade records
        /// history only when it is above 0.
        /// </summary>
        public sbyte level;
        public bool tradable = true;

        static Card()
        {
            // Positional parameters are 1-based, so p[1] is the first `?` in the JPQL. Each lookup
            // except deleteAllFor, findCompletedCardTypes and findTypes also requires the joined
            // type to be available, so cards of unavailable types are not returned.
            NamedQueries.Register("Card.byOwner", (em, p) => em.Query<Card>().Where(r => Sql.Eq(r["owner"], p[1]) && r.Join("type").Bool("available")).GetResultList());
            NamedQueries.Register("Card.byOwnerOfType", (em, p) => em.Query<Card>().Where(r => Sql.Eq(r["owner"], p[1]) && Sql.Eq(r["type"], p[2]) && r.Join("type").Bool("available")).GetResultList());
            NamedQueries.Register("Card.findCardByOwner", (em, p) => em.Query<Card>().Where(r => Sql.Eq(r["id"], p[1]) && Sql.Eq(r["owner"], p[2]) && r.Join("type").Bool("available")).GetResultList());
            NamedQueries.Register("Card.findCardsFromIds", (em, p) => em.Query<Card>().Where(r => Sql.Eq(r["owner"], p["owner"]) && Sql.In(r["id"], (IEnumerable)p["cardIds"]) && r.Join("type").Bool("available")).GetResultList());
            NamedQueries.Register("Card.countRarity", (em, p) => new long[] {em.Query<Card>().Where(r => Sql.Eq(r["owner"], p["owner"]) && Sql.Eq(r.Join("type")["rarity"], p["rarity"]) && r.Join("type").Bool("available")).Count()});
            // Deletion does not check availability, so every card of the owner is removed,
            // whatever its type.
            NamedQueries.RegisterUpdate("Card.deleteAllFor", (em, p) => em.Query<Card>().Where(r => Sql.Eq(r["owner"], p[1])).Delete());
            // Keeps type ids held more than twice. Example: three copies of type 5 and two of type
            // 9 yield [5]. Results are sorted by type id and narrowed to short.
            NamedQueries.Register("Card.findCompletedCardTypes", (em, p) => em.Query<Card>().Where(r => Sql.Eq(r["owner"], p["owner"])).Rows()
                .GroupBy(r => r.Long("type"))
                .Where(g => g.Count() > 2)
                .OrderBy(g => g.Key)
                .Select(g => (object)(short)g.Key)
                .ToList());
            // Neither owner nor availability is checked, and one id is returned per matched card,
            // so two cards of one type give that type twice.
            NamedQueries.Register("Card.findTypes", (em, p) => em.Query<Card>().Where(r => Sql.In(r["id"], (IEnumerable)p["cardIds"])).Select<object>(r => (short)r.Long("type")));
        }

        public Card()
        {
        }

        public Card(int? owner, CardType type)
        {
            this.owner = owner;
            this.type = type;
        }


        public static ICollection<short> GetCompletedCardTypes(Profile profile)
        {
            // The hash set drops any repeated type ids from the query result.
            return new JavaHashSet<short>(Dao.EntityManager().CreateNamedQuery<short>("Card.findCompletedCardTypes").SetParameter("owner", profile.Id()).GetResultList());
        }

        public static Card FindById(long? cardId)
        {
            return dao.FindById(cardId);
        }

        public static Card FindCardByOwner(long? cardId, Profile p)
        {
            return dao.FindOneByNamedQuery("Card.findCardByOwner", cardId, p.Id());
        }

        public static List<Card> FindCardsByOwner(ICollection<long> cardIds, Profile p)
        {
            // An empty id list returns at once, so the IN query never runs with an empty list.
            if (cardIds.Count == 0)
                return new List<Card>();
            return Dao.EntityManager().CreateNamedQuery<Card>("Card.findCardsFromIds").SetParameter("owner", p.Id())
                .SetParameter("cardIds", cardIds).GetResultList();
        }


        /// <summary>
        /// Only cards that `from` owns and whose type is available are loaded; other ids are
        /// skipped. Each moved card becomes tradable again and gets the new owner on the loaded
        /// entity. Save is not called here.
        /// </summary>
        public static void Trade(Profile from, ICollection<long> fromCards, Profile to)
        {
            if (fromCards.Count == 0)
                return;
            var cards = FindCardsByOwner(fromCards, from);
            foreach(var c in cards)
            {
                c.tradable = true;
                c.owner = to.Id();
                if (c.level > 0)
                    CardHistoryEntity.Update(to, c);
            }
            // Stats are deleted for every requested id, including ids that did not match a card
            // owned by `from`.
            CardStatEntity.DeleteAll(fromCards);
        }

        /// <summary>
        /// Stats and deck entries go first, then the card row. card.id.Value throws if the card was
        /// never saved.
        /// </summary>
        public static void Delete(Card card)
        {
            CardStatEntity.Delete(card.id.Value);
            DeckCard.DeleteFromDecks(card);
            dao.Delete(card);
        }

        /// <summary>
        /// Deck entries are cleared before the owner's card rows are deleted.
        /// </summary>
        public static void DeleteAllFor(Profile p) {
            DeckCard.DeleteAllFor(p);
            dao.ExecuteNamedQuery("Card.deleteAllFor", p.Id());
        }

        public static int CountUnique(Profile p)
        {
            // Counts distinct type ids among the owner's cards without the availability filter, so
            // unavailable types are counted.
            return dao.Query().Where(r => Sql.Eq(r["owner"], p.Id())).Select(r => r.Long("type")).Distinct().Count();
        }

        public static long CountRarity(Profile profile, int rarity)
        {
            return Dao.EntityManager().CreateNamedQuery<long>("Card.countRarity")
                .SetParameter("owner", profile.Id()).SetParameter("rarity", rarity).GetSingleResult();
        }

        public override long? Id()
        {
            return id;
        }

        public static List<Card> FindByOwner(Profile p)
        {
            return dao.FindByNamedQuery("Card.byOwner", p.Id());
        }

        public static List<Card> FindByOwnerOfType(Profile p, short? cardTypeId)
        {
            return dao.FindByNamedQuery("Card.byOwnerOfType", p.Id(), cardTypeId);
        }

        /// <summary>
        /// The id is copied from the returned entity so a caller holding this instance sees the
        /// generated id.
        /// </summary>
        public virtual Card Save()
        {
            var saved = dao.Save(this);
            this.id = saved.id;
            return saved;
        }

        internal static void DeleteAll()
        {
            dao.DeleteAll();            
        }

        public bool IsUnit()
        {
            return type.IsUnit();
        }

        public bool IsCreature()
        {
            return type.IsCreature();
        }

        public bool IsStructure()
        {
            return type.IsStructure();
        }

        public bool IsSpell()
        {
            return type.IsSpell();
        }

        public bool IsEnchantment()
        {
            return type.IsEnchantment();
        }

        public bool IsSameType(Card other)
        {
            return IsSameType(other.type);
        }

        public bool IsSameType(CardType other)
        {
            return type.Equals(other);
        }

        public bool IsSubType(CardType.SubType subType)
        {
            return type.IsSubType(subType);
        }

        public EnumSet<CardType.SubType> SubTypes()
        {
            return type.SubTypes();
        }

        public List<Function> GetRules()
        {
            return type.GetRules();
        }

        public Resources Cost()
        {
            return type.Cost();
        }

        public ResourceType? Color()
        {
            return type.Color();
        }

        /// <summary>
        /// Always false here; a subclass can override it, and HasStats and HasFoil then return
        /// false.
        /// </summary>
        public virtual bool IsToken()
        {
            return false;
        }     

        public override string ToString()
        {
            return type.name;
        }


        public bool HasStats()
        {
            if (IsToken()) return false;
            return level >= 1;
        }


        public bool HasFoil()
        {
            if (IsToken()) return false;
            // A level-2 card has both stats and foil, a level-1 card only stats.
            return level >= 2;
        }


        public sbyte GetLevel()
        {
            return level;
        }


        public CardType GetType_()
        {
            return type;
        }

        public void SetOwner(int? owner)
        {
            this.owner = owner;
        }

        public static List<short> FindCardTypes(List<long> cardIds)
        {
            return Dao.EntityManager().CreateNamedQuery<short>("Card.findTypes").SetParameter("cardIds", cardIds).GetResultList();
        }

        
    }
}
