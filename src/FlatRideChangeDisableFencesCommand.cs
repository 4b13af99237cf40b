/*
 * Turns a flat ride's fences on or off, with the ride looked up by object ID. triggerOnSend
 * returns true. If the ride is missing, the command returns without logging a warning.
 */
using System;
using UnityEngine;


[Serializable]
public class FlatRideChangeDisableFencesCommand : OrderedCommand
    {
        
        [SerializeField]
        private uint flatRideID;

        [SerializeField]
        private bool disableFences;

        public override bool triggerOnSend()
        {
            return true;
        }

        public FlatRideChangeDisableFencesCommand()
        {
        }
	
        public FlatRideChangeDisableFencesCommand(FlatRide flatRide, bool disableFences)
        {
            this.flatRideID = flatRide.objectID;
            this.disableFences = disableFences;
        }

        public override void run()
        {
            FlatRide flatRide = GameController.Instance.getSerializedObject<FlatRide>(this.flatRideID);
            if (flatRide == null)
            {
                return;
            }

            // True disables the fences and false enables them again.
            flatRide.setDisableFences(this.disableFences);
        }
    }
