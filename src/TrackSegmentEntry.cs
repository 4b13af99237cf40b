/*
 * Holds one track segment for a list row and shows its tracked ride's name. Focusing pans the
 * camera to the point that getPoint(0) returns, and deleting only raises onRemoveTrackSegment for
 * subscribers to act on.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class TrackSegmentEntry : MonoBehaviour
{
	public delegate void OnRemoveTrackSegmentHandler(TrackSegment4 trackSegment);
	public event OnRemoveTrackSegmentHandler onRemoveTrackSegment;

	[SerializeField]
	private TMPro.TextMeshProUGUI segmentAttractionName;
    
	public TrackSegment4 trackSegment { get; private set; }

	/// <summary>
	/// Must be called before the focus or delete actions, because both read the stored segment.
	/// </summary>
	public void Initialize(TrackSegment4 trackSegment)
	{
		this.trackSegment = trackSegment;
		updateTrackSegmentInfo();
	}

	private void updateTrackSegmentInfo()
	{
		segmentAttractionName.text = trackSegment.track.TrackedRide.getCustomizedName();
	}

	public void onFocusTrackSegment()
	{
		GameController.Instance.cameraController.panTo(trackSegment.getPoint(0));
	}

	public void onDeleteTrackSegment()
	{
		onRemoveTrackSegment?.Invoke(trackSegment);
	}
}
