/*
 * All mapped strings load when the instance is constructed, and Handle just returns it, so the
 * reply carries the list as of construction.
 */
using System.Collections.Generic;
using platform.message.locale;
using platform.model.entity;

namespace platform.message.locale
{
    public class MappedStrings : ReceivableMessage
    {
      private List<MappedStringEntity> strings = MappedStringEntity.All();
      public override Message Handle()
      {
        return this;
      }

    }
}
