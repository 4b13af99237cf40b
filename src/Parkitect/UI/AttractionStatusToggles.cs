/*
 * Keeps three exclusive toggles (opened, testing, closed) in step with an attraction's state and
 * turns user clicks into state-change commands. setAttraction drops handlers from the previous
 * attraction, then subscribes to state changes and open failures; OnDestroy unsubscribes. A click
 * only queues a command, and the toggles are redrawn when the state-changed event comes back. They
 * are reset at once when a multiplayer edit lock blocks the change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class AttractionStatusToggles : MonoBehaviour 
	{
		[SerializeField] private Toggle openedToggle;
		[SerializeField] private Toggle testingToggle;
		[SerializeField] private Toggle closedToggle;

		private Attraction attraction;

		public void setAttraction(Attraction attraction)
		{
			// Unbind runs before the field is replaced, so handlers come off the old attraction
			// and not the new one.
			this.unbind();
			this.attraction = attraction;
			
			// The testing toggle is hidden for attractions without a test mode.
			testingToggle.gameObject.SetActive(attraction.hasTestMode);
			updateStateUI();

			attraction.OnStateChanged.mainThreadEvent += onStateChanged;
			attraction.OnOpenFailed.immediateEvent += onOpenFailed;
		}

		void OnDestroy()
		{
			unbind();
		}

		private void unbind()
		{
			if (attraction != null)
			{
				attraction.OnStateChanged.mainThreadEvent -= onStateChanged;
				attraction.OnOpenFailed.immediateEvent -= onOpenFailed;
			}
		}

		private void onStateChanged(Attraction.State previousState)
		{
			updateStateUI();
		}

		private void updateStateUI()
		{
			// Any state other than these three leaves the toggles as they are.
			switch (this.attraction.state)
			{
				case Attraction.State.OPENED:
					this.openedToggle.isOn = true;
					this.testingToggle.isOn = false;
					this.closedToggle.isOn = false;
					break;
				case Attraction.State.TESTING:
					this.testingToggle.isOn = true;
					this.openedToggle.isOn = false;
					this.closedToggle.isOn = false;
					break;
				case Attraction.State.CLOSED:
					this.closedToggle.isOn = true;
					this.testingToggle.isOn = false;
					this.openedToggle.isOn = false;
					break;
			}
		}

		private bool testTrackedRidePlayerLock()
		{
			AbstractNetworkClient.INetworkPlayer locker;

			// The change is blocked only when all four conditions hold: the attraction is a
			// tracked ride, the game is multiplayer, the ride is locked, and the lock holder is
			// another player. Single player and non-tracked attractions always pass.
			if ((attraction is TrackedRide) && CommandController.Instance.isInMultiplayerMode() && GameController.Instance.park.lockManager.isLocked(attraction, out locker) && locker != CommandController.Instance.multiplayerController.networkClient.getOwnPlayer())
			{
				NetworkState owner;
				// When no network state exists for the lock holder, the error message is shown
				// without a player name.
				if (CommandController.Instance.multiplayerController.tryGetStateForNetworkID(locker.getID(), out owner))
				{
					ErrorMessageController.showErrorMessage(GlobalStrings.getTrackAlreadyBeingEditedString(owner.formattedPlayerName));
				}
				else
				{
					ErrorMessageController.showErrorMessage(GlobalStrings.getTrackAlreadyBeingEditedString());
				}
				
				return false;
			}

			return true;
		}

		public void onChangeOpened(bool opened)
		{
			Attraction.State state = Attraction.State.OPENED;
			// A toggle group also calls these handlers with false when a toggle is switched off.
			// Those calls, and picking the state already active, are ignored, so only a real
			// change queues a command.
			if (opened && state != attraction.state)
			{
				if (!testTrackedRidePlayerLock())
				{
					// Set the choice back, because we did not take the action.
					updateStateUI();
					return;
				}
				CommandController.Instance.addCommand<AttractionChangeStateCommand>(new AttractionChangeStateCommand(attraction, state));
			}
		}

		public void onChangeTesting(bool testing)
		{
			Attraction.State state = Attraction.State.TESTING;
			if (testing && state != attraction.state)
			{
				if (!testTrackedRidePlayerLock())
				{
					// Set the choice back, because we did not take the action.
					updateStateUI();
					return;
				}
				CommandController.Instance.addCommand<AttractionChangeStateCommand>(new AttractionChangeStateCommand(attraction, state));
			}
		}

		public void onChangeClosed(bool closed)
		{
			Attraction.State state = Attraction.State.CLOSED;
			if (closed && state != attraction.state)
			{
				if (!testTrackedRidePlayerLock())
				{
					// Set the choice back, because we did not take the action.
					updateStateUI();
					return;
				}
				
				CommandController.Instance.addCommand<AttractionChangeStateCommand>(new AttractionChangeStateCommand(attraction, state));
			}
		}
		/// <summary>
		/// Only the closed toggle is switched on here; the other toggles are not touched by this
		/// method.
		/// </summary>
		private void onOpenFailed()
		{
			// Opening failed, roll back the selection.
			closedToggle.isOn = true;
		}
	}
}
