/*
 * Shows a person's thoughts with the newest at the top while the tab is visible. onShow rebuilds
 * the list and subscribes to OnNewThought on the main thread. New thoughts are added as the first
 * child. Each entry gets its own tooltip instance made outside the panel; these are tracked in
 * cleanedUpGameObjects and destroyed on hide, since destroying the panel's children does not reach
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    public class PersonThoughtsTab : ObjectInfoTab<Person>
    {
        public PersonThoughtEntry personThoughtEntryGO;
        public RectTransform thoughtsContentPanel;

        private List<GameObject> cleanedUpGameObjects = new List<GameObject>();

        protected override void onShow()
        {
            base.onShow();
            updateAllThoughts();
            getObject().OnNewThought.mainThreadEvent += onNewThought;
        }

        protected override void onHide()
        {
            base.onHide();
            // Unsubscribing here stops later thoughts from adding rows to a hidden tab.
            getObject().OnNewThought.mainThreadEvent -= onNewThought;

            foreach (GameObject go in cleanedUpGameObjects)
            {
                Destroy(go);
            }
            cleanedUpGameObjects.Clear();
        }

        private void onNewThought(Person person, Thought thought)
        {
            // SetAsFirstSibling puts the new thought above the older ones, matching the reverse
            // build order in updateAllThoughts.
            addThoughtEntry(thought).transform.SetAsFirstSibling();
        }

        private void updateAllThoughts()
        {
            foreach (GameObject go in cleanedUpGameObjects)
            {
                Destroy(go);
            }

            foreach (Transform thoughtTf in thoughtsContentPanel)
            {
                Destroy(thoughtTf.gameObject);
            }

            // Walks the list from its last element, so the last thought in the person's list
            // becomes the top row.
            for (int i = getObject().thoughts.Count - 1; i >= 0; i--)
            {
                addThoughtEntry(getObject().thoughts[i]);
            }
        }

        private PersonThoughtEntry addThoughtEntry(Thought thought)
        {
            PersonThoughtTooltip tooltip =
                Instantiate(UIAssetManager.Instance.personThoughtTooltipGO);
            tooltip.setThought(thought, getObject());
            // Tracked so onHide can destroy the tooltip along with the row that uses it.
            cleanedUpGameObjects.Add(tooltip.gameObject);

            PersonThoughtEntry thoughtEntry
                = Instantiate(personThoughtEntryGO, thoughtsContentPanel, false);
            thoughtEntry.setPersonThoughtTooltip(tooltip);
            thoughtEntry.setThought(getObject(), thought);
            return thoughtEntry;
        }
    }
}
