/*
 * Treats a store item type as a card when its lowercased text form contains "card".
 */
using System;
using System.Linq;

using platform.model.entity;

namespace platform.model.entity.store {
  public static class ItemTypeExtensions {

    public static bool IsCard(this StoreItemEntity.ItemType self) {
      return java.lang.JavaEnums.ToString(self).ToLowerInvariant().Contains("card");
    }
  }
}
