/*
 * Lists three campaign battle outcomes: won, lost or abandoned.
 */
namespace CallersBane.Gameplay
{
    public enum CampaignBattleOutcome
    {
        Won, Lost, Abandoned
    }
}
