/*
 * Marks a method as an endpoint, with its path pattern such as "card/{id}".
 */
using System;

namespace api {

[AttributeUsage(AttributeTargets.Method)]
public sealed class Mount : Attribute {

   private readonly String value;

   public Mount(String value) {
     this.value = value;
   }

   public String Value() {
     return value;
   }
}

}
