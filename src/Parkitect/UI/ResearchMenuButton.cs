/*
 * Animates a research toggle button. It shows an inactive graphic until some research team has
 * progress, and then an active graphic whose fill and bubble area follow the highest team
 * progress. Start decides whether the toggle can be used and seeds two sets of bubble sprites with
 * random parameters. Update reads the scenario's research teams every frame and moves the bubbles.
 * Bubbles only respawn while at least one team has a positive budget, so without funding they
 * drift off and stop renewing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ResearchMenuButton : MonoBehaviour
    {
        [SerializeField]
        private RectTransform inactiveResearchState;
        [SerializeField]
        private RectTransform activeResearchState;

        [SerializeField]
        private Image activeResearchStateImage;
        [SerializeField]
        private RectTransform activeResearchBubblesProgress;

        /// <summary>
        /// A sprite that moves sideways along the top with a signed speed, in units per second.
        /// </summary>
        struct BubbleTop
        {
            public RectTransform rectTransform;
            public float speed;
        }
        [SerializeField]
        private RectTransform[] bubblesTopObjects;
        private BubbleTop[] bubblesTop;

        /// <summary>
        /// A sprite that rises and shrinks. delay holds it back before its first rise, and the
        /// other fields time each rise.
        /// </summary>
        struct BubbleRising
        {
            public RectTransform rectTransform;
            public float duration;
            public float startTime;
            public float delay;
            public float size;
        }
        [SerializeField]
        private RectTransform[] bubblesRisingObjects;
        private BubbleRising[] bubblesRising;


        private void Start()
        {
            var toggle = GetComponent<Toggle>();

            // The toggle can only be used in a scenario, outside the scenario editor, that is not
            // a BuildChallengeScenario.
            toggle.interactable = GameController.Instance.park.scenario != null && !GameController.Instance.isInScenarioEditor &&
                                  !(GameController.Instance.park.scenario is BuildChallengeScenario);

            this.bubblesTop = new BubbleTop[this.bubblesTopObjects.Length];
            for (int i = 0; i < this.bubblesTopObjects.Length; i++)
            {
                this.bubblesTop[i].rectTransform = this.bubblesTopObjects[i];
                // Speed is 1..4 with a random sign. The sprite starts on the side it moves away
                // from: x -10 when moving right, 10 when moving left.
                this.bubblesTop[i].speed = Random.Range(1f, 4f) * (Random.Range(0, 2) == 0 ? 1 : -1);
                this.bubblesTop[i].rectTransform.localPosition = new Vector3(this.bubblesTop[i].speed > 0 ? -10 : 10, 0, 0);
            }

            this.bubblesRising = new BubbleRising[this.bubblesRisingObjects.Length];
            for (int i = 0; i < this.bubblesRisingObjects.Length; i++)
            {
                this.bubblesRising[i].rectTransform = this.bubblesRisingObjects[i];
                // Staggers the first rises by 5..10 s, and y -100 keeps each sprite out of sight
                // until then.
                this.bubblesRising[i].delay = Random.Range(5f, 10f);
                this.bubblesRising[i].rectTransform.localPosition = new Vector3(0, -100, 0);
            }
        }

        // Update is called once per frame
        void Update()
        {
            var researchScenario = GameController.Instance.park.scenario?.research;
            float maxProgress = 0.0f;
            bool isInactive = true;
            // isInactive stays true unless some team has a budget above zero.
            if (researchScenario != null)
            {
                foreach (var team in researchScenario.getTeams())
                {
                    maxProgress = Mathf.Max(maxProgress, team.getProgress());
                    if (team.getBudget() > 0)
                    {
                        isInactive = false;
                    }
                }
            }
            if (maxProgress <= 0)
            {
                this.inactiveResearchState.gameObject.SetActive(true);
                this.activeResearchState.gameObject.SetActive(false);
                return;
            }

            const float progressOffset = 0.9f;
            // Full progress fills only 90%: progress 0.5 becomes 0.45 for both the image fill and
            // the bubble area's top anchor.
            maxProgress *= progressOffset;

            this.inactiveResearchState.gameObject.SetActive(false);
            this.activeResearchState.gameObject.SetActive(true);

            this.activeResearchStateImage.fillAmount = maxProgress;

            this.activeResearchBubblesProgress.anchorMax = new Vector2(this.activeResearchBubblesProgress.anchorMax.x, maxProgress);

            for (int i = 0; i < this.bubblesTop.Length; i++)
            {
                var b = this.bubblesTop[i];
                // Unscaled time keeps the animation running regardless of Time.timeScale. The
                // vertical wobble has an amplitude of 1/3, with phases spread evenly by index.
                b.rectTransform.localPosition = new Vector3(b.rectTransform.localPosition.x + b.speed * Time.unscaledDeltaTime,
                    Mathf.Sin(Time.realtimeSinceStartup * 4f + i * Mathf.PI * 2f / this.bubblesTop.Length) / 3, 0);

                if (Mathf.Abs(b.rectTransform.localPosition.x) > 10 && !isInactive)
                {
                    b.speed = Random.Range(1f, 4f) * (Random.Range(0, 2) == 0 ? 1 : -1);
                    b.rectTransform.localPosition = new Vector3(b.speed > 0 ? -10 : 10, 0, 0);
                    // b is a struct copy. The position goes through the shared RectTransform, but
                    // the new speed must be written back.
                    this.bubblesTop[i] = b;
                }
            }

            for (int i = 0; i < this.bubblesRising.Length; i++)
            {
                var b = this.bubblesRising[i];
                b.delay -= Time.unscaledDeltaTime;

                if (b.delay > 0)
                {
                    this.bubblesRising[i] = b;
                    continue;
                }

                // Because startTime and duration start at zero, this check passes as soon as the
                // delay ends. After that, a new rise starts only when the last one has finished
                // and research is funded.
                if (b.startTime + b.duration < Time.realtimeSinceStartup && !isInactive)
                {
                    b.startTime = Time.realtimeSinceStartup;
                    b.duration = Random.Range(1f, 4f);
                    b.size = Random.Range(2f, 5f);
                    b.rectTransform.localPosition = new Vector3(Random.Range(-6f, 6f), -2, 0);
                }

                b.rectTransform.localPosition = new Vector3(b.rectTransform.localPosition.x, b.rectTransform.localPosition.y + Time.unscaledDeltaTime * 4f, 0);
                // Scale falls linearly from size to 0 over duration, so size 4 with duration 2
                // gives 2 after one second.
                b.rectTransform.localScale = Vector3.one * Mathf.Lerp(b.size, 0, Mathf.InverseLerp(b.startTime, b.startTime + b.duration, Time.realtimeSinceStartup));
                // Written back every frame because delay, startTime, duration and size live in the
                // copy.
                this.bubblesRising[i] = b;
            }
        }
    }
}
