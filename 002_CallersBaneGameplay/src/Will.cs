/*
 * Declares hooks for sifting cards out of and back to a player, and rules yielding effects when an
 * incursion is played, a unit enters or is created, plus a creation check.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
namespace CallersBane.Gameplay
{
    public interface ISiftSource
    {
        IEnumerable<Card> GetCards(Player player, int count);
    }

    public interface ISiftTarget
    {
        void PutCards(Player player, ICollection<Card> cards);
    }

    public interface IIncursionPlayedRule
    {
        List<Effect> OnPlayed(Player caster);
    }

    public interface IUnderfootRule
    {
        List<Effect> OnEnteredBy(Unit entering);
    }

    public interface IUnitCreated
    {
        List<Effect> OnUnitCreated(Unit unit);
        bool CanCreate(Unit unit);
    }
}
