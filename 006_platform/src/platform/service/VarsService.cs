using platform.model.entity;
using platform.model.entity.vars;
using java.lang;

namespace platform.service
{
    public class VarsService
    {
  
        private Dao<VarEntity, string> dao;

        public VarsService(Dao<VarEntity, string> dao)
        {
            this.dao = dao;
        }

        /**
	     * The amount of gold the platform takes from a gold transfer.
	     * This is currently configured in the var "gold_transfer_fee".
	     */
        public float GetGoldTransferFee()
        {
            // The value is parsed as a float from the stored string, so a missing or non-numeric
            // var throws rather than falling back to a default.
            return AsFloat(GetVar("gold_transfer_fee"));
        }

        private VarEntity GetVar(string key)
        {
            // A missing var means the configuration is broken, so it fails hard instead of
            // returning null.
            VarEntity var = dao.FindById(key);
            if (var == null)
                throw new AssertionError("Trying to access a missing var: " + key);

            return var;
        }

        private static float AsFloat(VarEntity var)
        {
            return JavaNumbers.ParseFloat(var.Value());
        }
    }
}
