/*
 * Holds five fixed idol values for one target and turns them into a DEFAULT idol setup for
 * whatever profile id the caller passes.
 */
using System.Collections.Generic;


namespace CallersBane.Gameplay
{
    public class CodedIdolTypeSetup : IdolTypeSetup
    {
        private readonly Target target;
        private readonly short idol1;
        private readonly short idol2;
        private readonly short idol3;
        private readonly short idol4;
        private readonly short idol5;

        public CodedIdolTypeSetup(Target target,
                                  short idol1,
                                  short idol2,
                                  short idol3,
                                  short idol4,
                                  short idol5)
        {
            this.target = target;

            this.idol1 = idol1;
            this.idol2 = idol2;
            this.idol3 = idol3;
            this.idol4 = idol4;
            this.idol5 = idol5;
        }

        public bool IsFor(Target target)
        {
            // Only the target given at construction matches.
            return this.target == target;
        }

        public IdolSetupEntity GetIdolSetup(int profileId)
        {
            // A new entity is built on every call. The list keeps the constructor order, idol1
            // first and idol5 last, and the profile id comes from the argument rather than from
            // stored state.
            return new IdolSetupEntity(profileId,
                                       IdolSetupEntity.IdolSetupType.DEFAULT,
                                       new List<short>()
                                            {
                                                idol1,
                                                idol2,
                                                idol3,
                                                idol4,
                                                idol5,
                                            });
        }
    }
}
