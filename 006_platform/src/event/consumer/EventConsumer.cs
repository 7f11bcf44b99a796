/*
 * Declares the single callback through which a consumer receives events.
 */
namespace @event.consumer
{
    public interface EventConsumer
    {
        void OnEvent(Event ev);
    }
}
