/*
 * Empty base type that EventProducer passes to each registered consumer.
 */
namespace @event
{
    public class Event
    {
    }
}
