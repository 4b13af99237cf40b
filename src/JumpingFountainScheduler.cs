/*
 * Runs the shared timing for the jumping fountains. Instance creates the scheduler on first use,
 * and fountains add and remove themselves. Every 1.2 seconds, Update advances a static tick count
 * and hands each visible fountain to the current pattern. Each nested pattern uses that count to
 * decide which corner-to-corner jets to fire; the wave patterns also use the tile coordinates, so
 * neighbouring fountains fire in waves or in step. Patterns are swapped at random while the count
 * is a multiple of 6.
 */
using System.Collections.Generic;
using UnityEngine;
using Random=UnityEngine.Random;

public class JumpingFountainScheduler : MonoBehaviour
{
    private static JumpingFountainScheduler __instance;

    List<JumpingFountain> jumpingFountains = new List<JumpingFountain>();

    List<FountainPattern> fountainPatterns = new List<FountainPattern>();

    private float time;

    private const float tickDuration = 1.2f;

    /// <summary>
    /// Static so the nested pattern classes can read it directly; it only ever increases and is not
    /// reset when the scheduler is recreated.
    /// </summary>
    private static int fountainTick;

    private FountainPattern currentFountainPattern;

    public static JumpingFountainScheduler Instance
    {
        get
        {
            // Creates a new GameObject carrying the scheduler on first access, and again after
            // OnDestroy has cleared the field.
            if(__instance == null)
            {
                GameObject instanceObject = new GameObject("JumpingFountainScheduler");
                __instance = instanceObject.AddComponent<JumpingFountainScheduler>();
            }
            return __instance;
        }
    }

    public void addFountain(JumpingFountain fountain)
    {
        jumpingFountains.Add(fountain);
    }

    public void removeFountain(JumpingFountain fountain)
    {
        jumpingFountains.Remove(fountain);
    }

    void Awake()
    {
        fountainPatterns.Add(new PatternMoveZ());
        fountainPatterns.Add(new PatternMoveZReverse());
        fountainPatterns.Add(new PatternMoveZPair());
        fountainPatterns.Add(new PatternMoveX());
        fountainPatterns.Add(new PatternMoveXReverse());
        fountainPatterns.Add(new PatternMoveXPair());
        fountainPatterns.Add(new PatternCircle());
        fountainPatterns.Add(new PatternCircleReverse());
        fountainPatterns.Add(new PatternRandom());

        startPattern(fountainPatterns[2]);
    }

    /// <summary>
    /// start runs as the pattern becomes current, so a wave pattern draws a fresh repeat distance
    /// each time it is chosen.
    /// </summary>
    void startPattern(FountainPattern pattern)
    {
        pattern.start();
        currentFountainPattern = pattern;
    }

    void Update()
    {
        time += Time.deltaTime;
        // Subtracting keeps the overshoot, e.g. 1.25 becomes 0.05; at most one tick fires per
        // frame, so a long frame leaves further ticks to later frames.
        if(time > tickDuration)
        {
            ++fountainTick;
            time -= tickDuration;
            foreach(JumpingFountain fountain in jumpingFountains)
            {
                if(fountain.isVisible())
                {
                    currentFountainPattern.tick(fountain);
                }
            }
        }

        //Randomly select a pattern
         if(fountainTick % 6 == 0)
         {
             // This check sits outside the tick block, so it runs every frame while the count is a
             // multiple of 6, including 0; each such frame picks again from the nine patterns, and
             // the last pick is the one the next tick uses.
             int randomIndex = Random.Range(0,fountainPatterns.Count);
             startPattern(fountainPatterns[randomIndex]);
         }
    }

    void OnDestroy()
    {
        __instance = null;
    }

    /// <summary>
    /// start is called each time the pattern is selected; tick is called once per tick for each
    /// visible fountain, in registration order.
    /// </summary>
    interface FountainPattern
    {
        void start();
        void tick(JumpingFountain fountain);
    }

    class PatternMoveZ : FountainPattern
    {
        int repeatDistance;
        public void start()
        {
            // The integer Random.Range excludes its upper bound, so the distance is 2 to 5.
            repeatDistance = UnityEngine.Random.Range(2,6);
        }

        public void tick(JumpingFountain fountain)
        {
            // Fires when tick and tile z agree modulo the distance: with distance 3, z 4 fires on
            // ticks 1, 4, 7 and z 5 on ticks 2, 5, 8, so the wave moves one tile toward +z per
            // tick, as jets 0 to 3 and 1 to 2 do.
            if(fountainTick % repeatDistance == fountain.tilePosition.z%repeatDistance)
            {
                fountain.play(0,3);
                fountain.play(1,2);
            }
        }
    }

    class PatternMoveZReverse : FountainPattern
    {
        int repeatDistance;
        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2,6);
        }

        public void tick(JumpingFountain fountain)
        {
            // Mirrored condition: with distance 3, z 5 fires on tick 3, z 4 on tick 4 and z 3 on
            // tick 5, so the wave runs toward -z, matching jets 3 to 0 and 2 to 1.
            if(fountainTick % repeatDistance == (repeatDistance - 1) - fountain.tilePosition.z%repeatDistance)
            {
                fountain.play(3,0);
                fountain.play(2,1);
            }
        }
    }

    class PatternMoveZPair: FountainPattern
    {
        int repeatDistance;
        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2,6);
        }

        public void tick(JumpingFountain fountain)
        {
            if(fountainTick % repeatDistance == fountain.tilePosition.z%repeatDistance)
            {
                fountain.play(0,3);
                fountain.play(1,2);
            }
            // Both waves run together; with an odd distance one remainder meets both checks, e.g.
            // z modulo 3 equal to 1, and that tile fires all four jets in the same tick.
            if(fountainTick % repeatDistance == (repeatDistance - 1) - fountain.tilePosition.z%repeatDistance)
            {
                fountain.play(3,0);
                fountain.play(2,1);
            }
        }
    }

    class PatternMoveX : FountainPattern
    {
        int repeatDistance;
        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2,6);
        }

        public void tick(JumpingFountain fountain)
        {
            // Same wave as the Z pattern, keyed on tile x, with jets 0 to 1 and 3 to 2 pointing
            // along +x.
            if(fountainTick % repeatDistance == fountain.tilePosition.x%repeatDistance)
            {
                fountain.play(0,1);
                fountain.play(3,2);
            }
        }
    }

    class PatternMoveXReverse : FountainPattern
    {
        int repeatDistance;
        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2,6);
        }

        public void tick(JumpingFountain fountain)
        {
            // Runs the x wave toward -x, as the Z reverse condition does for z.
            if(fountainTick % repeatDistance == (repeatDistance - 1)  - fountain.tilePosition.x%repeatDistance)
            {
                fountain.play(1,0);
                fountain.play(2,3);
            }

        }
    }

    class PatternMoveXPair : FountainPattern
    {
        int repeatDistance;
        public void start()
        {
            repeatDistance = UnityEngine.Random.Range(2,6);
        }

        public void tick(JumpingFountain fountain)
        {
            if(fountainTick % repeatDistance == fountain.tilePosition.x%repeatDistance)
            {
                fountain.play(0,1);
                fountain.play(3,2);
            }
            // As in the Z pair, an odd distance lets one x remainder satisfy both checks in the
            // same tick.
            if(fountainTick % repeatDistance == (repeatDistance - 1) - fountain.tilePosition.x%repeatDistance)
            {
                fountain.play(1,0);
                fountain.play(2,3);
            }
        }
    }

    class PatternCircle : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            // Position is ignored, so every visible fountain fires the same edge, stepping 0 to 1,
            // 1 to 2, 2 to 3, 3 to 0 over four ticks.
            if(fountainTick % 4 == 0)
            {
                fountain.play(0,1);
            }
            else if(fountainTick % 4 == 1)
            {
                fountain.play(1,2);
            }
            else if(fountainTick % 4 == 2)
            {
                fountain.play(2,3);
            }
            else if(fountainTick % 4 == 3)
            {
                fountain.play(3,0);
            }
        }
    }

    class PatternCircleReverse : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            // Walks the edges the other way round: 0 to 3, 3 to 2, 2 to 1, 1 to 0.
            if(fountainTick % 4 == 0)
            {
                fountain.play(0,3);
            }
            else if(fountainTick % 4 == 1)
            {
                fountain.play(3,2);
            }
            else if(fountainTick % 4 == 2)
            {
                fountain.play(2,1);
            }
            else if(fountainTick % 4 == 3)
            {
                fountain.play(1,0);
            }
        }
    }

    class PatternCircleFull : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            // Fires all four edges each tick, with only the starting corner rotating; tick 5 plays
            // 1 to 2, 2 to 3, 3 to 0, 0 to 1.
            for(int i = 0; i < 4; ++i)
            {
                int from = (i+fountainTick)%4;
                int to = (from+1)%4;
                fountain.play(from, to);
            }
        }
    }

    class PatternCircleFullReverse : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            for(int i = 0; i < 4; ++i)
            {
                int from = (i+fountainTick)%4;
                // Adding 4 before the modulo keeps the result non-negative, so corner 0 goes to 3
                // rather than -1.
                int to = (from - 1 + 4)%4;
                fountain.play(from, to);
            }
        }
    }

    class PatternRandom : FountainPattern
    {
        public void start()
        {
        }

        public void tick(JumpingFountain fountain)
        {
            // Each fountain draws its own corner and direction per tick, so the jet always runs
            // along an edge to an adjacent corner.
            int first = Random.Range(0,4);

            int second = first;
            if(Random.Range(0,2) == 0)
            {
                second++;
            }
            else
            {
                second--;
            }
            // Wraps -1 to 3 and 4 to 0.
            second = (second + 4)%4;
            fountain.play(first,second);
        }
    }

}
