/*
 * Spawns a small swarm of flies as children, then moves itself under the park's unclassified
 * parent to world position (5, 3, 5). Kill works once: it kills every fly and destroys the swarm
 * 20 s later, leaving the flies time to fly off.
 */
using UnityEngine;

public class FlySwarm : MonoBehaviour
{
        public Fly flyGO;

        private Fly[] flies;
        private bool killed;

        private void Awake()
        {
                // Random.Range with ints excludes its upper bound, so a swarm has 3 to 6 flies.
                flies = new Fly[Random.Range(3, 7)];

                for (int i = 0; i < flies.Length; i++)
                {
                        Fly f = Instantiate(flyGO);
                        f.transform.parent = transform;
                        flies[i] = f;
                }

                transform.parent = GameController.Instance.park.unclassifiedParent.transform;
                transform.position = new Vector3(5f, 3f, 5f);
        }

        public void Kill()
        {
                // Repeated calls return early, so the destroy is scheduled only once.
                if (killed)
                {
                        return;
                }

                killed = true;

                foreach (Fly t in flies)
                {
                        t.Kill();
                }

                Destroy(gameObject, 20f);
        }
}
