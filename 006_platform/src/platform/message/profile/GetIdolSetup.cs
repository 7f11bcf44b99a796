/*
 * Replies with the sender's DEFAULT idol setup, creating it if missing. It fills setupType and
 * idolTypes and returns the message itself, so any setupType sent by the client is overwritten.
 */
using java.lang;
using System.Collections.Generic;
using platform.model.entity;
using platform.model.entity.idol;

namespace platform.message.profile {
    public class GetIdolSetup : ReceivableMessage {
        internal IdolSetupEntity.IdolSetupType? setupType;
        internal List<short?> idolTypes;

        public override Message Handle() {
            IdolSetupEntity idolSetup  = IdolSetupEntity.FindOrCreate(sender, IdolSetupEntity.IdolSetupType.DEFAULT);

            setupType = idolSetup.Type();
            idolTypes = idolSetup.GetIdolTypes();
            return this;
        }
    }
}
