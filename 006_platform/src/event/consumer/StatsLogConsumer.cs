/*
 * Writes game events to the stats log without blocking the caller. OnEvent only adds game events
 * to an unbounded queue. Writing happens on one background thread that Start launches, so events
 * pile up in the queue until Start is called.
 */
#pragma warning disable
using System;
using System.Collections.Concurrent;
using System.Threading;
using @event.game;
using platform.model.entity.vars;
using org.slf4j;


namespace @event.consumer;

public class StatsLogConsumer : EventConsumer
{
    static readonly Logger log = LoggerFactory.GetLogger("events");
    readonly BlockingCollection<Event> eventQueue = new BlockingCollection<Event>(new ConcurrentQueue<Event>());

    public void Start()
    {
        new Thread(Run) { IsBackground = true, Name = "stats:StatsLog" }.Start();
    }

    public void OnEvent(Event ev)
    {
        if (!(ev is GameEvent)) return;
        eventQueue.Add(ev);
    }

    public void Run()
    {
        // Runs for the life of the process; an interrupt is caught and the loop goes on taking
        // events.
        while (true)
            try
            {
                var ge = (GameEvent) (object) eventQueue.Take();
                Log(ge);
            }
            catch (ThreadInterruptedException)
            {
            }
    }

    void Log(GameEvent ge)
    {
        // The setting is checked for each event when it is written, so events taken while logging
        // is off are dropped.
        if (!Vars.LoggingEnabled()) return;
        try
        {
            var e = ge.ToStatsLog();
            log.Info(e + "\n");
        }
        catch (Exception ex)
        {
            platform.util.LogUtil.game.Warn("Could not write log stat. " + ex.Message);
        }
    }
}
