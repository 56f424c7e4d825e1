using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace RalveZo.Revit.CommandQueue
{
    public class JobNotifier
    {
        #region Properties

        /// <summary>
        /// Populates with a Guid when an action is blocking and waiting on the main thread. This 
        /// can be used for debugging and diagnostic purposes for the user (such as cancelling a command or job).
        /// </summary>
        public static Dictionary<Guid, List<Tuple<Semaphore, object, Exception>>> BlockWaits { get; } = new Dictionary<Guid, List<Tuple<Semaphore, object, Exception>>>();

        #endregion

        #region Public Method

        /// <summary>
        /// Resumes the waiting operations with the same Guid without a return value
        /// </summary>
        /// <param name="id"></param>
        public static void NotifyReturn(Guid id)
        {
            NotifyReturn(id, null);
        }

        /// <summary>
        /// Resumes the waiting operations with a return value
        /// </summary>
        /// <param name="id"></param>
        /// <param name="retVal">The value to return as result of the waiting operation</param>
        public static void NotifyReturn(Guid id, object retVal)
        {
            List<Tuple<Semaphore, object, Exception>> waits;
            lock (BlockWaits)
            {
                if (BlockWaits.TryGetValue(id, out waits))
                {
                    waits = waits.Select(x => new Tuple<Semaphore, object, Exception>(x.Item1, retVal, null)).ToList();
                    BlockWaits[id] = waits;
                }
                else
                {
                    // The job ended before its caller waits: keep the result, without a semaphore, for WaitOnReturn
                    BlockWaits.Add(id, new List<Tuple<Semaphore, object, Exception>>() { new Tuple<Semaphore, object, Exception>(null, retVal, null) });
                    return;
                }
            }

            foreach (Tuple<Semaphore, object, Exception> wait in waits)
            {
                wait.Item1.Release();
            }
        }

        /// <summary>
        /// If an exception is thrown in the waiting task, this method allows the exception to be re-thrown in the calling thread.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="excep"></param>
        public static void NotifyException(Guid id, Exception excep)
        {
            List<Tuple<Semaphore, object, Exception>> waits;
            lock (BlockWaits)
            {
                if (BlockWaits.TryGetValue(id, out waits))
                {
                    waits = waits.Select(x => new Tuple<Semaphore, object, Exception>(x.Item1, null, excep)).ToList();
                    BlockWaits[id] = waits;
                }
                else
                {
                    // The job ended before its caller waits: keep the exception, without a semaphore, for WaitOnReturn
                    BlockWaits.Add(id, new List<Tuple<Semaphore, object, Exception>>() { new Tuple<Semaphore, object, Exception>(null, null, excep) });
                    return;
                }
            }

            foreach (Tuple<Semaphore, object, Exception> wait in waits)
            {
                wait.Item1.Release();
            }
        }

        public static T WaitOnReturn<T>(Guid id)
        {
            object obj = WaitOnReturn(id);
            return (T) obj;
        }

        /// <summary>
        /// Waits on main thread execution with the specified Guid
        /// </summary>
        /// <param name="id"></param>
        /// <returns>Return value of waiting operation if returned with NotifyReturn(Guid, object)</returns>
        public static object WaitOnReturn(Guid id)
        {
            Tuple<Semaphore, object, Exception> retVal = new Tuple<Semaphore, object, Exception>(new Semaphore(0, 1), null, null);
            lock (BlockWaits)
            {
                if (BlockWaits.TryGetValue(id, out var waits))
                {
                    // A result kept for a job that ended before this wait: take it and return at once
                    var ended = waits.FirstOrDefault(x => x.Item1 == null);
                    if (ended != null)
                    {
                        waits.Remove(ended);
                        retVal = new Tuple<Semaphore, object, Exception>(retVal.Item1, ended.Item2, ended.Item3);
                        retVal.Item1.Release();
                    }
                    waits.Add(retVal);
                    BlockWaits[id] = waits;
                }
                else
                {
                    waits = new List<Tuple<Semaphore, object, Exception>>() { retVal };
                    BlockWaits.Add(id, waits);
                }
            }

            retVal.Item1.WaitOne();

            lock (BlockWaits)
            {
                retVal = BlockWaits[id].Single(x => x.Item1 == retVal.Item1);
            }
            retVal.Item1.Dispose();

            lock (BlockWaits)
            {
                BlockWaits.Remove(id);
            }

            if (retVal.Item3 != null) throw retVal.Item3;

            return retVal.Item2;
        }
        #endregion
    }
}
