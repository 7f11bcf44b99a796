/*
 * Moves gold between profiles by reading or creating each profile's data record, changing its gold
 * and saving it; every entry point rejects amounts of zero or less.
 */
using platform.model.entity;
using platform.util;

namespace platform.service
{
    public class TransactionService
    {
        public static void TransferGold(Profile from, Profile to, int amount)
        {
            if (amount <= 0)
                throw new System.ArgumentException("Gold amount must be > 0");

            // Debiting first means a sender without enough gold throws before the recipient is
            // credited.
            SubGold(from, amount);
            AddGold(to, amount);
        }

        public static void AddGold(Profile p, int amount)
        {
            if (amount <= 0)
                throw new System.ArgumentException("Gold amount must be > 0");

            ProfileData profileData = ProfileData.FindOrCreate(p);
            profileData.gold += amount;
            profileData.Save();
        }

        public static void SubGold(Profile p, int amount)
        {
            if (amount <= 0)
                throw new System.ArgumentException("Gold amount must be > 0");

            ProfileData profileData = ProfileData.FindOrCreate(p);
            // Spending more than the balance throws, so a balance never drops below zero through
            // this method; for example, with 50 gold and an amount of 60 it throws and leaves the
            // record untouched.
            if (amount > profileData.gold)
                throw new IllegalActionException("Not enough gold to purchase this item.");

            profileData.gold -= amount;
            profileData.Save();
        }
    }
}
