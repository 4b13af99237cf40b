/*
 * Turns a flat ride's lights on or off, with the ride looked up by object ID. triggerOnSend
 * returns true. If the ride is missing, the command returns without logging a warning.
 */
using System;
using UnityEngine;


[Serializable]
public class FlatRideChangeDisableLightsCommand : OrderedCommand
    {
        [SerializeField]
        private uint flatRideID;

        [SerializeField]
        private bool disableLights;

        public override bool triggerOnSend()
        {
	        return true;
        }

        public FlatRideChangeDisableLightsCommand()
        {
        }
	
        public FlatRideChangeDisableLightsCommand(FlatRide flatRide, bool disableLights)
        {
            this.flatRideID = flatRide.objectID;
            this.disableLights = disableLights;
        }

        public override void run()
        {
            FlatRide flatRide = GameController.Instance.getSerializedObject<FlatRide>(this.flatRideID);
            if (flatRide == null)
            {
                return;
            }

            // True disables the lights and false enables them again.
            flatRide.setDisableLights(this.disableLights);
        }
    }
