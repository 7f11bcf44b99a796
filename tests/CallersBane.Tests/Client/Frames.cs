using System;
using System.Threading;
using UnityEngine;

namespace CallersBane.Tests.Client
{
    /// <summary>The engine's part in the client tests: frames, some real time apart so that network answers arrive between them.</summary>
    internal static class Frames
    {
        /// <summary>Frames, sleepMs apart, until done holds or maxFrames have run; whether done holds.</summary>
        public static bool Until(Func<bool> done, int maxFrames, int sleepMs)
        {
            for (int i = 0; i < maxFrames && !done(); i++)
            {
                EngineLoop.Frame();
                Thread.Sleep(sleepMs);
            }
            return done();
        }
    }
}
