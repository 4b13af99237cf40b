/*
 * While the tab is shown, rebuilds once a second the list of jobs whose subject is the displayed
 * object, and shows the text element only when there are none. The coroutine is started and
 * stopped by its string name, because StopCoroutine with a name only stops coroutines that were
 * started with that name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

namespace Parkitect.UI
{
    internal abstract class JobInfoPanel<T> : ObjectInfoTab<T> where T : BuildableObject
    {
        [SerializeField]
        private TextMeshProUGUI text;

        [SerializeField]
        private RectTransform jobsContent;

        protected override void onShow()
        {
            base.onShow();
            StartCoroutine("updateJobs");
        }

        protected override void onHide()
        {
            base.onHide();
            StopCoroutine("updateJobs");
        }

        private IEnumerator updateJobs()
        {
            while (true)
            {
                // Clears the previous pass's entries, so each second's list is built from scratch.
                foreach (Transform child in this.jobsContent.transform)
                    Destroy(child.gameObject);

                IEnumerable<Job> jobs =
                    GameController.Instance.park.jobAgency.findJobs<Job>(job => (job as ISubjectJob)?.subject == getObject());

                // Shows the text element only when no job matched.
                this.text.gameObject.SetActive(!jobs.Any<Job>());
                foreach (Job job in jobs)
                {
                    JobEntry entry = Instantiate<JobEntry>(UIAssetManager.Instance.jobEntryGO);
                    entry.transform.SetParent(this.jobsContent.transform, false);
                    entry.setJob(job);
                }

                yield return new WaitForSeconds(1f);
            }
        }
    }
}
