/// <summary>
/// Log flume sounds: entering a station plays an idle loop on the first car and stops run-loop
/// sounds, leaving stops the idle loop, state 0 gets no run-loop sounds, and previews stay silent.
/// </summary>
public class LogFlumeTrain : Train
{
	public CaldavoEvent bumpSmallSound;

	public CaldavoEvent bumpLargeSound;

	public CaldavoEvent idleSound;

	protected override void setRunningSound()
	{
		if (!isPreview)
		{
			switch (state)
			{
			case State.ENTERING_STATION:
				idleSound.playFlat(cars[0].transform, true);
				stopRunloopSounds();
				break;
			case State.LEAVING_STATION:
				idleSound.stop(-1f);
				break;
			default:
				base.setRunningSound();
				break;
			}
		}
	}

	protected override bool shouldBePlayingRunloopSounds()
	{
		return base.shouldBePlayingRunloopSounds() && state != 0;
	}
}
