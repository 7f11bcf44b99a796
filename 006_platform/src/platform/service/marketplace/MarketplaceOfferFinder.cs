/*
 * Looks up marketplace offers. Most lookups run a named query through the injected Dao, passing
 * the filter values and then the current time from Now.GetNow(). The availability lookups instead
 * scan the marketplace_offers table row by row and load each row's Card. They reduce the matching
 * rows to one MarketplaceTypeAvailability per card type, holding the lowest price.
 */
using System.Collections.Generic;
using com.valralor.commons.system.globalization;
using javax.persistence;
using platform.model.entity;
using platform.model.entity.marketplace;
using platform.model.entity.card;

namespace platform.service.marketplace
{
 public class MarketplaceOfferFinder
{
    
    public  MarketplaceOfferFinder(Dao<MarketplaceOfferEntity, long?> offerDao)
{
    
    this.offerDao = offerDao;
}
    public  List<MarketplaceOfferEntity> FindForProfile(Profile profile)
{
    // Arguments are positional, with the current time always last, so each named query's parameter
    // order must match the order passed here.
    return
    offerDao.FindByNamedQuery("MarketplaceOfferEntity.nonExpiredForProfile",
        profile.Id(), Now.GetNow());
}
    public  List<MarketplaceOfferEntity> FindForCard(Card card)
{
    return
    offerDao.FindByNamedQuery("MarketplaceOfferEntity.nonExpiredByCard",
        card, Now.GetNow());
}
    public  List<MarketplaceOfferEntity> FindForCardTypeAndNotProfile(short? cardTypeId, Profile profile)
{
    return
    offerDao.FindByNamedQuery("MarketplaceOfferEntity.nonExpiredByCardTypeNotProfile",
        cardTypeId, profile.Id(), Now.GetNow());
}
    public  List<MarketplaceOfferEntity> FindForCardTypeAndLevelAndNotProfile(short? cardTypeId, sbyte? level,
    Profile profile)
{
    return
    offerDao.FindByNamedQuery("MarketplaceOfferEntity.nonExpiredByCardTypeAndLevelNotProfile",
        cardTypeId, level, profile.Id(), Now.GetNow());
}
    public  List<MarketplaceOfferEntity> FindForCardType(short? cardTypeId)
{
    return
    offerDao.FindByNamedQuery("MarketplaceOfferEntity.nonExpiredByCardType",
        cardTypeId, Now.GetNow());
}
    public  List<MarketplaceOfferEntity> FindForCardTypeAndLevel(short? cardTypeId, sbyte? cardLevel)
{
    return
    offerDao.FindByNamedQuery("MarketplaceOfferEntity.nonExpiredByCardTypeLevel",
        cardTypeId, cardLevel, Now.GetNow());
}
    /// <summary>
    /// Loads by primary key with no time filter, unlike the query lookups above.
    /// </summary>
    public  MarketplaceOfferEntity Find(long? offerId)
{
    
    return offerDao.FindById(offerId);
}
/// <summary>
/// True makes AvailableTypes keep only cards at this level; FindAvailable passes false and null to
/// keep every level.
/// </summary>
public List<MarketplaceTypeAvailability> FindAvailableForLevel(Profile profile, sbyte? level)
{
    return AvailableTypes(true, level, profile.Id(), Now.GetNow());
}
    public  List<MarketplaceTypeAvailability> FindAvailable(Profile profile)
{
    return AvailableTypes(false, null, profile.Id(), Now.GetNow());
}
    /// <summary>
    /// Keeps rows whose seller_id differs from _sellerId and whose expires_at is null or later than
    /// _now. For each kept row it loads the card to get its type and level, then folds the row's
    /// price into the entry for that type.
    /// </summary>
    private static List<MarketplaceTypeAvailability> AvailableTypes(bool _byLevel, sbyte? _level, int? _sellerId, java.util.Date _now)
{
    var _em = Dao.EntityManager();
    var mo_schema = _em.Database.Table("marketplace_offers").Schema;
    var mo_cardId = mo_schema.ColumnIndex("card_id");
    var mo_sellerId = mo_schema.ColumnIndex("seller_id");
    var mo_price = mo_schema.ColumnIndex("price");
    var mo_expiresAt = mo_schema.ColumnIndex("expires_at");

    // Group by type_id (nulls first)
    var byType = new SortedDictionary<long, MarketplaceTypeAvailability>();
    // Offers whose card has no type, or whose card lookup returns null, share this one bucket,
    // which is placed first in the result.
    MarketplaceTypeAvailability untyped = null;
    foreach (var row in _em.SelectRows("marketplace_offers", r =>
        Sql.Ne(r[mo_sellerId], _sellerId) &&                        // Filter seller_id != filter
        (r[mo_expiresAt] == null || Sql.Gt(r[mo_expiresAt], _now)))) // Filter expires_at is null or after now
    {
        // Join to cards
        var card = _em.Find<Card>(row[mo_cardId]);

        // The null-conditional reads leave both values null when no card is found.
        var type_level = card?.level;
        var type_id = card?.type.Id();

        // Filter level == _level
        if (!_byLevel || Sql.Eq(type_level, _level))
        {
            // The price column is unboxed as long and then narrowed to int.
            int price = (int)(long)row[mo_price];
            MarketplaceTypeAvailability type;
            if (type_id == null) type = untyped;
            else byType.TryGetValue(type_id.Value, out type);
            // The first offer of a type seeds the entry with its price, level and type, and later
            // offers can only lower the price. The stored level therefore comes from the first
            // card seen, which matters when _byLevel is false. Example: prices 40, 25, 30 for one
            // type leave 25.
            if (type == null)
            {
                type = new MarketplaceTypeAvailability();
                type.SetPrice(price);
                type.SetLevel(type_level);
                type.SetType(type_id);
                if (type_id == null) untyped = type;
                else byType[type_id.Value] = type;
            }
            else if (price < type.GetPrice())
            {
                type.SetPrice(price);
            }
        }
    }

    // Result order is the untyped bucket, if present, followed by the typed entries in ascending
    // type id from the SortedDictionary.
    var result = new List<MarketplaceTypeAvailability>();
    if (untyped != null)
    {
        result.Add(untyped);
    }
    result.AddRange(byType.Values);

    return result;
}

 private readonly Dao<MarketplaceOfferEntity, long?> offerDao;
}
}
