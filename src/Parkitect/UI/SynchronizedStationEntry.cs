/*
 * One row of a synchronized-stations editor that links a station of this attraction to a station
 * on another attraction. The dropdown picks this attraction's station and the button arms a
 * StationPickerTool that lets the player click the other station in the world. Every link change
 * is sent through CommandController as a remove of the old pair followed by an add of the new
 * pair. StationPickerTool maps a clicked object to its StationController, highlights that
 * station's track pieces or the whole attraction, raises OnStationPicked and then removes itself
 * as the active mouse tool.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SynchronizedStationEntry : MonoBehaviour
    {
        [SerializeField] private TMP_Dropdown attractionStationSelectDropdown;
        [SerializeField] private Button otherStationSelectButton;

        public StationController attractionStation { get; private set; }
        public StationController otherStation { get; private set; }
        private Attraction attraction;

        private StationPickerTool stationPickerTool;

        
        /// <summary>
        /// Rebuilds the dropdown from the attraction's stations and selects the index of
        /// attractionStation; if that station isn't in the list, index 0 is selected. E.g. stations
        /// A, B, C with B passed in select index 1.
        /// </summary>
        public void setAttractionAndStations(Attraction attraction, StationController attractionStation, StationController otherStation = null)
        {
            this.attraction = attraction;
            this.attractionStation = attractionStation;
            this.otherStation = otherStation;
            updateOtherStationSelectButtonLabel();

            attractionStationSelectDropdown.ClearOptions();
            int i = 0;
            int j = 0;
            foreach (StationController stationController in attraction.getStationControllers())
            {
                attractionStationSelectDropdown.options.Add(new TMP_Dropdown.OptionData(stationController.getName()));
                if (stationController == attractionStation)
                    i = j;
                j++;
            }
            attractionStationSelectDropdown.RefreshShownValue();
            attractionStationSelectDropdown.value = i;
        }

        /// <summary>
        /// The entry ticks its own picker tool each frame, and only while that tool is the active
        /// mouse tool.
        /// </summary>
        void Update()
        {
            if (GameController.Instance.isActiveMouseTool(stationPickerTool))
                stationPickerTool.tick();
        }

        /// <summary>
        /// With no other station linked yet, only the local choice changes. With a link in place,
        /// the old pair is removed and a pair from the new index to the same other station is
        /// added, both as commands.
        /// </summary>
        public void onChangeAttractionStation(int stationIndex)
        {
            var newStation = attraction.getStationControllers()[stationIndex];
            if (newStation == this.attractionStation)
                return;

            if (otherStation == null)
            {
                this.attractionStation = newStation;
            }
            else
            {
                if (otherStation != null)
                    CommandController.Instance.addCommand(new AttractionRemoveSynchronizedStationCommand(attraction, this.attractionStation.stationIndex, otherStation.getAttraction(), otherStation.stationIndex));
                CommandController.Instance.addCommand(new AttractionAddSynchronizedStationCommand(attraction, stationIndex, otherStation.getAttraction(), otherStation.stationIndex));
            }
        }

        /// <summary>
        /// Selecting the station that is already linked does nothing. Otherwise any old link is
        /// removed before the new one is added, so at most one link per row is kept.
        /// </summary>
        public void onOtherStationSelected(StationController newOtherStation)
        {
            if (newOtherStation == otherStation)
                return;

            if (otherStation != null)
                CommandController.Instance.addCommand(new AttractionRemoveSynchronizedStationCommand(attraction, this.attractionStation.stationIndex, this.otherStation.getAttraction(), this.otherStation.stationIndex));
            CommandController.Instance.addCommand(new AttractionAddSynchronizedStationCommand(attraction, this.attractionStation.stationIndex, newOtherStation.getAttraction(), newOtherStation.stationIndex));

            updateOtherStationSelectButtonLabel();
        }

        /// <summary>
        /// The station name is appended only when the other attraction has more than one station,
        /// e.g. a name alone for a single-station ride, or name plus ", " plus station name for a
        /// ride with two stations.
        /// </summary>
        private void updateOtherStationSelectButtonLabel()
        {
            if (otherStation != null)
            {
                string stationName = otherStation.getAttraction().getCustomizedName();
                if (otherStation.getAttraction().getStationControllersCount() > 1)
                    stationName += ", " + otherStation.getName();

                otherStationSelectButton.GetComponentInChildren<TextMeshProUGUI>().text = stationName;
            }
            else
            {
                otherStationSelectButton.GetComponentInChildren<TextMeshProUGUI>().text = I18N.GetString("Select station");
            }
        }

        /// <summary>
        /// Removes the link through a command before destroying the row, so the link doesn't
        /// outlive the UI.
        /// </summary>
        public void onDelete()
        {
            if (otherStation != null)
                CommandController.Instance.addCommand(new AttractionRemoveSynchronizedStationCommand(attraction, this.attractionStation.stationIndex, otherStation.getAttraction(), otherStation.stationIndex));

            Destroy(this.gameObject);
        }

        /// <summary>
        /// The tool is created and subscribed once and then reused, so OnStationPicked never gets a
        /// second handler. Calling again while it is active turns it off.
        /// </summary>
        public void onStartSelectingOtherStation()
        {
            if (stationPickerTool == null)
            {
                stationPickerTool = new StationPickerTool();
                stationPickerTool.OnStationPicked += onOtherStationSelected;
            }

            if (!GameController.Instance.isActiveMouseTool(stationPickerTool))
            {
                GameController.Instance.enableMouseTool(stationPickerTool);
            }
            else
            {
                GameController.Instance.removeMouseTool(stationPickerTool);
            }
        }
        
        /// <summary>
        /// Removes the tool so it doesn't stay the active mouse tool after the row is gone.
        /// </summary>
        private void OnDestroy()
        {
            GameController.Instance.removeMouseTool(stationPickerTool);
        }
    }

    internal class StationPickerTool : AbstractPipetteTool
    {
        public event OnStationPickedHandler OnStationPicked;
        public delegate void OnStationPickedHandler(StationController pickedStation);

        private HighlightOverlayController.HighlightHandle highlightHandle;
        private BuildableObject previousHighlightedObject;

        /// <summary>
        /// Attaches the selection handler only while enabled and detaches it on disable, so
        /// repeated enable and disable cycles never stack handlers.
        /// </summary>
        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();
            this.OnObjectSelected += onSelectedObject;
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            this.OnObjectSelected -= onSelectedObject;
        }

        /// <summary>
        /// Clicks that resolve to no station are ignored and the tool stays active; a valid pick
        /// raises the event and then ends the tool.
        /// </summary>
        private void onSelectedObject(BuildableObject buildableObject)
        {
            StationController stationController = getStationController(buildableObject.gameObject);

            if (stationController != null)
            {
                if (OnStationPicked != null)
                    OnStationPicked(stationController);

                GameController.Instance.removeMouseTool(this);
            }
        }

        /// <summary>
        /// Checked in order: an attraction platform or entrance/exit block gives its own station;
        /// otherwise a tracked ride needs a Station segment among the parents (other track pieces
        /// give null), and any other attraction gives its first station controller.
        /// </summary>
        private StationController getStationController(GameObject gameObject)
        {
            StationController ownerStationController = null;
            var block = gameObject.GetComponentInParent<Block>();
            if (block as AttractionPlatform != null)
            {
                ownerStationController = ((AttractionPlatform) block).getStationController();
            }
            else if (block as EntranceExit != null)
            {
                ownerStationController = ((EntranceExit) block).getStationController();
            }
            else
            {
                Attraction attraction = gameObject.GetComponentInParent<Attraction>();
                if (attraction != null)
                {
                    if (attraction is TrackedRide)
                    {
                        Station station = gameObject.GetComponentInParent<Station>();
                        if (station != null)
                        {
                            ownerStationController = station.stationController;
                        }
                    }
                    else
                    {
                        ownerStationController = attraction.getStationControllers()[0];
                    }
                }
            }
            return ownerStationController;
        }

        protected override bool isPickableObject(BuildableObject buildableObject)
        {
            if (buildableObject == null)
                return false;

            return getStationController(buildableObject.gameObject) != null;
        }

        /// <summary>
        /// For tracked rides, walks forward from the station start segment, wrapping with modulo,
        /// and stops at the first segment that is not a station of this controller. E.g. with 10
        /// segments and a start index of 8, it checks 8, 9, 0, 1 and so on. The loop runs at most
        /// once round the track. Other attractions are highlighted as a whole.
        /// </summary>
        protected override List<Renderer> findHighlightedRenderers(BuildableObject buildableObject)
        {
            List<Renderer> highlightedRenderers = new List<Renderer>();

            StationController stationController = getStationController(buildableObject.gameObject);
            if (stationController as TrackedRideStationController != null)
            {
                var station = ((TrackedRideStationController)stationController).getStationStartSegment();

                //search for station track pieces
                List<SerializedMonoBehaviour> objectsOnTrack = new List<SerializedMonoBehaviour>();
                for (int n = 0; n < station.track.trackSegments.Count; n++)
                {
                    var trackPieceIndex = (station.index + n) % station.track.trackSegments.Count;
                    if (!(station.track.trackSegments[trackPieceIndex] is Station) || ((Station)station.track.trackSegments[trackPieceIndex]).stationController != stationController)
                        break;
                    // The list is reused for each segment, so it is cleared first so that each
                    // pass gathers only that segment's objects.
                    objectsOnTrack.Clear();
                    station.track.trackSegments[trackPieceIndex].retrieveObjectsBelongingToThis(objectsOnTrack);
                    foreach (var o in objectsOnTrack)
                    {
                        if (o is BuildableObject)
                            getRenderersBelongingTo((BuildableObject)o, highlightedRenderers);
                    }
                }

                return highlightedRenderers;
            }

            getRenderersBelongingTo(stationController.getAttraction(), highlightedRenderers);
            return highlightedRenderers;
        }

        /// <summary>
        /// Called on objects that the tool can pick, so the station controller is expected to be
        /// non-null; the text is the attraction's custom name followed by the station name.
        /// </summary>
        protected override string getTooltipText(BuildableObject buildableObject)
        {
            var stationController = getStationController(buildableObject.gameObject);
            return stationController.getAttraction().getCustomizedName() + ", " + stationController.getName();
        }

        protected override BuildableObject getBuildableObjectBelowMouse()
        {
            Utility.ObjectBelowMouseInfo mouseInfo = Utility.getObjectBelowMouse<BuildableObject>(512);
            if (mouseInfo.hitSomething)
                return (BuildableObject)mouseInfo.hitObject;

            return null;
        }
    }
}
