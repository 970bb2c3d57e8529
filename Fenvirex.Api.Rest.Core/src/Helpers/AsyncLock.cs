/*
 * Gives async code a mutual-exclusion lock that works with await. LockAsync waits on a one-slot
 * SemaphoreSlim and returns a Releaser, and disposing the Releaser frees the slot.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Fenvirex.Api.Rest.Core.Helpers
{
    /// <summary>
    /// A lock that can be awaited: using (await asyncLock.LockAsync()) { ... }
    /// </summary>
    public class AsyncLock
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync()
        {
            await semaphore.WaitAsync();
            return new Releaser(semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                this.semaphore = semaphore;
            }

            public void Dispose()
            {
                // Exchange clears the field, so a second Dispose releases nothing and the
                // semaphore never goes above one.
                Interlocked.Exchange(ref semaphore, null)?.Release();
            }
        }
    }
}
