/*
 * Shows one job as a row with a description, an icon, state text and a button that points the
 * camera at the assigned employee. setJob must be called first; it subscribes to the job's
 * state-changed and removed events. The row destroys itself when the job is removed, and OnDestroy
 * drops both handlers. OnEnable and OnDisable toggle the state handler so a hidden row does no
 * updates.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class JobEntry : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI jobDescriptionText;
        [SerializeField]
        private Image jobIcon;
        [SerializeField]
        private GameObject jobStateIcon;
        [SerializeField]
        private TextMeshProUGUI jobStateText;
        [SerializeField]
        private Button jobEntryButton;

        private Job job;

        public void setJob(Job job)
        {
            this.job = job;

            job.OnStateChanged.mainThreadEvent += updateEntry;
            job.OnRemoved.mainThreadEvent += onJobRemoved;

            jobIcon.sprite = job.getIcon();

            updateEntry();
        }

        void OnEnable()
        {
            // The null check covers the enable that happens on instantiation, before setJob runs.
            // Later enables refresh at once, because state changes made while the row was hidden
            // were missed.
            if (job != null)
            {
                updateEntry();
                job.OnStateChanged.mainThreadEvent += updateEntry;
            }
        }

        void OnDisable()
        {
            job.OnStateChanged.mainThreadEvent -= updateEntry;
        }

        private void onJobRemoved(bool finished)
        {
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (job != null)
            {
                job.OnStateChanged.mainThreadEvent -= updateEntry;
                job.OnRemoved.mainThreadEvent -= onJobRemoved;
            }
        }

        private void updateEntry()
        {
            jobDescriptionText.text = job.getDescription();

            // Stops any earlier refresh loop so that at most one coroutine writes the state text.
            StopAllCoroutines();
            // Waiting or unassigned jobs get state text that is re-read every 60 seconds; other
            // states are written once per state change.
            if (job.state == Job.State.WAITING || job.assignedTo == null)
            {
                StartCoroutine(updateCreatedAtTime());
            }
            else
            {
                jobStateText.text = job.getStateDescription();
            }

            // The state icon and the clickable button are active only when someone is assigned,
            // matching onClickJobState's check.
            jobStateIcon.SetActive(job.assignedTo != null);
            jobEntryButton.interactable = job.assignedTo != null;
        }

        private IEnumerator updateCreatedAtTime()
        {
            while (true)
            {
                jobStateText.text = job.getStateDescription();
                yield return new WaitForSeconds(60f);
            }
        }

        public void onClickJobState()
        {
            if (job.assignedTo != null)
            {
                GameController.Instance.cameraController.lockOnto(job.assignedTo.gameObject);
            }
        }
    }
}
