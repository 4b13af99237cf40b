/*
 * Gives each thread one of three shared deterministic RandomState objects. The choice is made by
 * the thread's name on its first call to Instance and is then remembered per Thread. cleanup swaps
 * in fresh states seeded with 1 and clears those bindings. getState and loadState snapshot and
 * restore the raw words of the three named states. NonSynchronized is clock-seeded and never part
 * of a snapshot.
 */
using System.Collections.Generic;
using System.Threading;

public class RandomGenerator
{
    public static RandomState Instance()
    {
        RandomState result;
        // Only the lookup and the new binding run under the lock.
        lock (RandomGenerator.threadRandomStateAssoc)
        if (!RandomGenerator.threadRandomStateAssoc.TryGetValue(Thread.CurrentThread, out result))
        {
            string name = Thread.CurrentThread.Name;
            // The name is read once, when the thread binds, so renaming a thread later does not
            // move it to another state until cleanup clears the dictionary.
            if (name == "AI Thread")
            {
                result = RandomGenerator.__ai;
                // Each new binding overwrites logCalls on the shared state with the flag
                // combination for its kind of thread.
                result.logCalls = (Global.MULTIPLAYER_STORE_STACKTRACES && Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM && Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM_AI);
            }
            else if (name == "Pathfinding")
            {
                result = RandomGenerator.__pathfinding;
                result.logCalls = (Global.MULTIPLAYER_STORE_STACKTRACES && Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM && Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM_PATHFINDING);
            }
            else
            {
                result = RandomGenerator.__main;
                result.logCalls = (Global.MULTIPLAYER_STORE_STACKTRACES && Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM && Global.MULTIPLAYER_STORE_STACKTRACES_RANDOM_MAIN);
            }
            // The dictionary is locked above, so threads binding at the same moment take turns
            // inside Add.
            RandomGenerator.threadRandomStateAssoc.Add(Thread.CurrentThread, result);
        }
        return result;
    }

    public static void resetState()
    {
        RandomGenerator.cleanup();
    }

    public static void cleanup()
    {
        RandomGenerator.__main = new RandomState(1uL);
        RandomGenerator.__ai = new RandomState(1uL);
        RandomGenerator.__pathfinding = new RandomState(1uL);
        RandomGenerator.NonSynchronized = new RandomState();
        // Clearing makes threads rebind to the new objects; without it they would keep returning
        // the replaced instances.
        RandomGenerator.threadRandomStateAssoc.Clear();
    }

    public static RandomStateData getState()
    {
        RandomStateData randomStateData = new RandomStateData();
        randomStateData.mainSeed.getFrom(RandomGenerator.__main);
        randomStateData.aiSeed.getFrom(RandomGenerator.__ai);
        randomStateData.pathfindingSeed.getFrom(RandomGenerator.__pathfinding);
        return randomStateData;
    }

    public static void loadState(RandomStateData state)
    {
        // Words are written back as they were, without re-mixing, and call counters and hash stay
        // untouched.
        state.mainSeed.setTo(RandomGenerator.__main);
        state.aiSeed.setTo(RandomGenerator.__ai);
        state.pathfindingSeed.setTo(RandomGenerator.__pathfinding);
    }

    public static RandomState __main = new RandomState(1uL);

    public static RandomState __ai = new RandomState(1uL);

    public static RandomState __pathfinding = new RandomState(1uL);

    public static RandomState NonSynchronized = new RandomState();

    private static Dictionary<Thread, RandomState> threadRandomStateAssoc = new Dictionary<Thread, RandomState>();

    public static Person personContext;
}
