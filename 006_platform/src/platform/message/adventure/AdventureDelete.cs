/*
 * Deletes the sender's adventure through the service and replies with a plain success.
 */
using platform.service;

namespace platform.message.adventure {
  public class AdventureDelete : AdventureMessage
  {
    
    public override Message Handle()
    {
      AdventureService.DeleteAdventure(sender);

      return Ok();
    }
  }
}
