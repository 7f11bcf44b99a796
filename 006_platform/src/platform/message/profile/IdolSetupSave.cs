/*
 * Saves the sender's DEFAULT idol setup. The request must hold exactly five idol type ids, all
 * non-null and all equal, and each must name a known type. Non-COMMON types must be unlocked by
 * the sender. Every failure throws, so nothing is updated unless all checks pass.
 */
using System;
using System.Collections.Generic;
using platform.model.entity.idol;
using platform.util;

namespace platform.message.profile
{
    public class IdolSetupSave : ReceivableMessage
    {
        private List<short?> idolTypes;

        public override Message Handle()
        {
            if (idolTypes == null)
            {
                throw new ArgumentException("Missing the idolTypes argument.");
            }

            if (idolTypes.Count != 5)
            {
                throw new ArgumentException("You must specify exactly five idols to save.");
            }

            short? first = idolTypes[0];
            // A null entry throws before the comparison. Otherwise each entry must equal the
            // first, so [3,3,3,3,4] fails on its last entry.
            foreach (short? itemTypeId in idolTypes)
            {
                if (itemTypeId == null)
                {
                    throw new NullReferenceException();
                }

                if (!itemTypeId.Equals(first))
                {
                    throw new ArgumentException("All idols must be of the same type.");
                }
                
            }

            // The entries are all equal by now, so each of the five calls checks the same type.
            foreach (short? typeId in idolTypes)
            {
                Validate(typeId);
            }

            IdolSetupEntity.Update(sender, IdolSetupEntity.IdolSetupType.DEFAULT, idolTypes);

            return Ok();
        }

        private void Validate(short? typeId)
        {
            IdolTypeEntity idolType = IdolTypeEntity.Find(typeId);
            if (idolType == null)
            {
                throw new IllegalActionException("Unknown idol type.");
            }

            if (idolType.type != IdolTypeEntity.Type.COMMON)
            {
                if (!IdolUnlockEntity.HasUnlocked(sender, typeId))
                {
                    throw new IllegalActionException("Trying to save a locked idol type.");
                }
            }
        }
    }
}
