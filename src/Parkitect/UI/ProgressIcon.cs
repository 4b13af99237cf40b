/*
 * Shows at most one of the serialized stateObjects, picked by State, and hides the one shown
 * before; NONE leaves nothing shown.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class ProgressIcon : MonoBehaviour
    {
        public enum State
        {
            NONE,
            WORKING,
            SUCCESS,
            FAILURE
        }

        [SerializeField]
        private GameObject[] stateObjects;
        private GameObject activeStateObject;

        public void setState(State state)
        {
            if(this.activeStateObject != null)
                this.activeStateObject.SetActive(false);

            // The enum value minus one indexes stateObjects, so element 0 is WORKING, 1 SUCCESS
            // and 2 FAILURE, and NONE gives -1.
            int index = (int)state - 1;
            if(index < 0) // state none
            {
                this.activeStateObject = null;
                return;
            }

            this.activeStateObject = this.stateObjects[index];
            this.activeStateObject.SetActive(true);
        }
    }
}
