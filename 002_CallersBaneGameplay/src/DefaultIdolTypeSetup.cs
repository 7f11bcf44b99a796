/*
 * Applies to every target and gets each profile's DEFAULT idol setup by asking the setup services
 * to find or create it.
 */
namespace CallersBane.Gameplay
{
    public class DefaultIdolTypeSetup : IdolTypeSetup
    {
        private readonly ISetupServices services;

        public DefaultIdolTypeSetup(ISetupServices services = null)
        {
            this.services = services ?? NoSetupServices.Instance;
        }

        public bool IsFor(Target target)
        {
            return true;
        }

        public IdolSetupEntity GetIdolSetup(int profileId)
        {
            return services.FindOrCreateIdolSetup(profileId, IdolSetupEntity.IdolSetupType.DEFAULT);
        }
    }
}
