using System.Collections.Generic;

namespace Autodesk.CoordinationModelDB
{
    // Data structure to contain changed objects ID map and Review dataSource name
    public struct ChangedObjectsIdMapping
    {
        /// <summary>
        /// The dictionaries are stored by reference, so changes the producer makes after enqueuing
        /// are seen by the consumer without the lock.
        /// </summary>
        public ChangedObjectsIdMapping(string datasrc, Dictionary<string, ulong> idMapCurVer, string prevVer, Dictionary<string, ulong> idMapPrevVer)
        {
            DataSource = datasrc;
            PrevVersion = prevVer;
            IdMapCurVer = idMapCurVer;
            IdMapPrevVer = idMapPrevVer;
        }

        public string DataSource { get; private set; } // The associated data source name
        public string PrevVersion { get; private set; } // The previous version name
        public Dictionary<string, ulong> IdMapCurVer { get; private set; } // The current version object guid to id mapping
        public Dictionary<string, ulong> IdMapPrevVer { get; private set; } // The previous version object guid to id mapping
    }

    // Wrapper around a Queue object that is thread-safe
    public class ChangedObjectsIdMappingQueue
    {
        private readonly object _dataLock = new object();

        private Queue<ChangedObjectsIdMapping> _queue = new Queue<ChangedObjectsIdMapping>();

        public void Enqueue(ChangedObjectsIdMapping chObjIdMap)
        {
            lock (_dataLock)
            {
                _queue.Enqueue(chObjIdMap);
            }
        }

        /// <summary>
        /// Never blocks: returns false at once when the queue is empty, and chObjIdMap is then the
        /// default struct with all four members null. TryDequeue runs inside the lock so the
        /// emptiness check and removal cannot be split by a concurrent Enqueue.
        /// </summary>
        public bool Dequeue(out ChangedObjectsIdMapping chObjIdMap)
        {
            bool bSucceed = false;

            lock (_dataLock)
            {
                bSucceed = _queue.TryDequeue(out chObjIdMap);
            }

            return bSucceed;
        }
    }
}
