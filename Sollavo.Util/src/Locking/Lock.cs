using System.Threading;

namespace Sollavo.Util.Locking
{
    /// <summary>
    /// A lock on an object that is taken and released by separate calls, by the same thread.
    /// </summary>
    public static class Lock
    {
        public static void getLock(object target)
        {
            Monitor.Enter(target);
        }

        public static void releaseLock(object target)
        {
            Monitor.Exit(target);
        }
    }
}
