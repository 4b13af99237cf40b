/// <summary>
/// Random event lifecycle: start, stop, trigger checks and chance, ticking and ending.
/// </summary>
public interface IRandomEvent
{
	void init();

	void stop();

	bool canTrigger();

	float triggerChance();

	void trigger();

	void tick();

	bool mayStop();

	void end();

	void notifyStart();

	string getDebugName();
}
