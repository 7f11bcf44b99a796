/*
 * Lock built on a one-slot semaphore. If acquiring takes over 10 seconds, it logs an error, swaps
 * in a fresh semaphore and takes that one instead.
 */
using System.Threading;
using platform.util;

namespace platform.util {
    public class UnsafeLock {
        private SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        public void Lock() {
            if (!_lock.Wait(10 * 1000)) {
                LogUtil.game.Error("Couldn't acquire lock within 10 seconds: " + _lock);
                _lock = new SemaphoreSlim(1, 1);
                _lock.Wait();
            }
        }

        public void Unlock() {
            _lock.Release();
        }
    }
}
