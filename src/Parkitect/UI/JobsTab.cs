/*
 * Lists the park's jobs while the tab is shown. Each enable destroys the old rows, adds a JobEntry
 * for every existing job and subscribes to new-job events; disabling unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI
{
    public class JobsTab : MonoBehaviour
    {
        [SerializeField]
        private Transform jobsContentPanel;

        private void OnEnable()
        {
            // clean up stuff from last time we were showing

            foreach (Transform entry in jobsContentPanel)
                Destroy(entry.gameObject);

            // add entry for each existing job
            IEnumerable<Job> jobs = GameController.Instance.park.jobAgency.getJobList();
            foreach (Job job in jobs)
                addJobEntry(job);

            // add listeners

            GameController.Instance.park.jobAgency.OnNewJob.mainThreadEvent += addJobEntry;
        }

        private void OnDisable()
        {
            // While the game is quitting, the listener is left attached.
            if (GameController.Instance.isQuittingGame) return;

            // remove listeners

            GameController.Instance.park.jobAgency.OnNewJob.mainThreadEvent -= addJobEntry;
        }

        private void addJobEntry(Job job)
        {
            // Cancelled jobs and jobs that do not expose themselves in the UI get no row; rows
            // remove themselves later through JobEntry.
            if (job.state == Job.State.CANCELLED || ! job.exposeInUI()) return;
            var entry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.jobEntryGO);
            entry.setJob(job);
            // false keeps the entry's local layout values instead of preserving its world
            // position.
            entry.transform.SetParent(jobsContentPanel, false);
        }
    }
}
