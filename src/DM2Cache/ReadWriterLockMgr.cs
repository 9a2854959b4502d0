using System;
using System.Threading;

namespace DM2WebLib.DM2Cache
{
    /// <summary>
    /// Holds a lock of a ReaderWriterLockSlim for a using block: Dispose exits what was entered.
    /// </summary>
    public class ReadWriterLockMgr : IDisposable
    {
        private readonly ReaderWriterLockSlim lockObj;
        private bool isWriteLockHeld = false;

        public ReadWriterLockMgr(ReaderWriterLockSlim lockObj)
        {
            this.lockObj = lockObj;
        }

        public void WriteLock()
        {
            lockObj.EnterWriteLock();
            isWriteLockHeld = true;
        }

        public void Dispose()
        {
            if (isWriteLockHeld)
            {
                isWriteLockHeld = false;
                lockObj.ExitWriteLock();
            }
        }
    }
}
