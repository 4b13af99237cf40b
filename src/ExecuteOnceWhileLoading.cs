/*
 * Defers callbacks while a game is loading. While loading, add queues each method together with
 * the GameObject it belongs to; otherwise it runs the method at once. runEntriesCoroutine then
 * drains the queue in batches, each limited to a time budget per frame. A dictionary keyed by
 * delegate lets a later add for the same method and target flag the earlier queued entry obsolete,
 * so the method runs once, for the newest entry. Entries come from entryPool and are returned to
 * it after being dequeued, and the whole instance is a lazily created singleton that cleanup
 * discards.
 */
using UnityEngine;

public class ExecuteOnceWhileLoading
{
        public PooledLinkedListNode<ISynchronizedUpdateEvent> synchronizedUpdateListNode { get; set; }

        private static ExecuteOnceWhileLoading __instance;

        /// <summary>
        /// Created on first access; after cleanup the next access builds a fresh, empty instance,
        /// so anything still queued in the old one is dropped.
        /// </summary>
        public static ExecuteOnceWhileLoading Instance
        {
                get
                {
                        if (__instance == null)
                        {
                                __instance = new ExecuteOnceWhileLoading();
                        }

                        return __instance;
                }
        }

        public static void cleanup()
        {
                __instance = null;
        }

        public delegate void DelayedMethod();

        /// <summary>
        /// obsolete is set when a later add replaces this entry, and again after the entry has been
        /// processed and is handed back to the pool.
        /// </summary>
        private class DelayedExecutionEntry
        {
                public GameObject gameObject;
                public DelayedMethod method;
                public bool obsolete;
        }

        private readonly ObjectPool<DelayedExecutionEntry> entryPool;
        private readonly System.Collections.Generic.Queue<DelayedExecutionEntry> entries;

        /// <summary>
        /// Equality is decided by GetHashCode alone, so the dictionary matches delegates by method
        /// and target rather than by instance.
        /// </summary>
        private class DelegateEqualityComparer : System.Collections.Generic.IEqualityComparer<System.Delegate>
        {
                public bool Equals(System.Delegate x, System.Delegate y)
                {
                        return GetHashCode(x) == GetHashCode(y);
                }

                public int GetHashCode(System.Delegate obj)
                {
                        // Delegates are keyed by method and target, so two separately created
                        // delegates for the same instance method collide. A static method has a
                        // null Target, which counts as 0.
                        return obj.Method.GetHashCode() * 397 ^ (obj.Target != null ? obj.Target.GetHashCode() : 0);
                }
        }

        private readonly System.Collections.Generic.Dictionary<DelayedMethod, DelayedExecutionEntry> entriesDictionary;

        /// <summary>
        /// The capacity of 1000 only preallocates the queue and dictionary; both still grow if more
        /// entries are added.
        /// </summary>
        public ExecuteOnceWhileLoading()
        {
                entryPool = new ObjectPool<DelayedExecutionEntry>(1000);
                entries = new System.Collections.Generic.Queue<DelayedExecutionEntry>(1000);
                entriesDictionary =
                        new System.Collections.Generic.Dictionary<DelayedMethod, DelayedExecutionEntry>(1000,
                                new DelegateEqualityComparer());
        }

        /// <summary>
        /// Outside loading the method runs synchronously, and the GameObject is not checked; only
        /// deferred calls are skipped for a destroyed object.
        /// </summary>
        public static void add(GameObject gameObject, DelayedMethod delayedMethod)
        {
                if (GameController.Instance.isLoadingGame)
                {
                        Instance.addInternal(gameObject, delayedMethod);
                }
                else
                {
                        delayedMethod();
                }
        }

        private void addInternal(GameObject gameObject, DelayedMethod delayedMethod)
        {
                DelayedExecutionEntry entry = entryPool.spawn();
                entry.gameObject = gameObject;
                entry.method = delayedMethod;
                entry.obsolete = false;

                // if there was a receiver and an entry, just mark it as obsolete; it's already in the queue
                DelayedExecutionEntry oldEntry;
                // Example: add(go, m) twice during loading leaves two entries queued, with the
                // first flagged obsolete, so tick runs m only once.
                if (entriesDictionary.TryGetValue(delayedMethod, out oldEntry))
                {
                        oldEntry.obsolete = true;
                }

                entries.Enqueue(entry);
                entriesDictionary[delayedMethod] = entry;
        }

        /// <summary>
        /// A negative maxFrameTime removes the time limit and drains the whole queue in one call.
        /// The elapsed time is checked before each entry, so one slow callback can overrun the
        /// budget.
        /// </summary>
        private void tick(float maxFrameTime = -1)
        {
                float frameStart = Time.realtimeSinceStartup;
                while (entries.Count > 0 &&
                       (maxFrameTime < 0 || ((Time.realtimeSinceStartup - frameStart) < maxFrameTime)))
                {
                        DelayedExecutionEntry entry = entries.Dequeue();
                        entriesDictionary.Remove(entry.method);

                        // Unity's null check treats a destroyed GameObject as null, so callbacks
                        // whose object was destroyed during loading, or that were added with a
                        // null object, are dropped.
                        if (!entry.obsolete && entry.gameObject != null)
                        {
                                entry.method();
                        }

                        // Clearing the references before recycling keeps pooled entries from
                        // holding onto the GameObject or the delegate's target.
                        entry.gameObject = null;
                        entry.method = null;
                        entry.obsolete = true;
                        entryPool.recycle(entry);
                }
        }

        /// <summary>
        /// The default budget of 1/30 s is about 33 ms per frame. Because of the do-while, at least
        /// one tick and one yield happen even on an empty queue, and the coroutine ends once the
        /// queue is empty.
        /// </summary>
        public System.Collections.IEnumerator runEntriesCoroutine(float maxFrameTime = 1.0f / 30)
        {
                do
                {
                        tick(maxFrameTime);
                        yield return null;
                } while (entries.Count > 0);
        }
}
