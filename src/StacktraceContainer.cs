/*
 * Collects stack trace strings for multiplayer debugging in six containers: one each for the AI
 * thread, the pathfinding thread and all others, plus a second such set reached through
 * RandomInstance. Instance and RandomInstance choose by the calling thread's name. Each container
 * double-buffers: add appends to current, flip swaps current and previous, clear empties current,
 * and reset or the static cleanup empties both. Calls to add are compiled away unless
 * MULTIPLAYER_DEBUG is defined.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

public class StacktraceContainer
{
	private const int stackframeCount = 10;

	public static StacktraceContainer Instance
	{
		get
		{
			// Any thread not named exactly "AI Thread" or "Pathfinding", an unnamed one included,
			// gets the main container.
			switch (Thread.CurrentThread.Name)
			{
				case "AI Thread":
					return ai;
				case "Pathfinding":
					return pathfinding;
				default:
					return main;
			}
		}
	}

	public static StacktraceContainer RandomInstance
	{
		get
		{
			switch (Thread.CurrentThread.Name)
			{
				case "AI Thread":
					return randomAi;
				case "Pathfinding":
					return randomPathfinding;
				default:
					return randomMain;
			}
		}
	}

	private static StacktraceContainer ai = new StacktraceContainer();
	private static StacktraceContainer pathfinding = new StacktraceContainer();
	private static StacktraceContainer main = new StacktraceContainer();

	private static StacktraceContainer randomAi = new StacktraceContainer();
	private static StacktraceContainer randomPathfinding = new StacktraceContainer();
	private static StacktraceContainer randomMain = new StacktraceContainer();

	/// <summary>
	/// cleanup walks these values, so a container not listed here would never be reset.
	/// </summary>
	public static Dictionary<string, StacktraceContainer> all = new Dictionary<string, StacktraceContainer>
	{
		{"AI", ai},
		{"Pathfinding", pathfinding},
		{"Main", main},
		{"RANDOM:AI", randomAi},
		{"RANDOM:Pathfinding", randomPathfinding},
		{"RANDOM:Main", randomMain}
	};

	private List<string> stacktracesA = new List<string>();
	private List<string> stacktracesB = new List<string>();

	private bool flipped;

	public static void cleanup()
	{
		
		foreach (var container in all.Values)
			container.reset();
	}

	public List<string> current
	{
		get { return flipped ? stacktracesA : stacktracesB; }
	}

	public List<string> previous
	{
		get { return flipped ? stacktracesB : stacktracesA; }
	}

	[Conditional("MULTIPLAYER_DEBUG")]
	public void add(string stack, int additionalFrameOffset = 0)
	{
		if(!CommandController.Instance.isInMultiplayerMode() || !Global.MULTIPLAYER_STORE_STACKTRACES)
			return;

		if (Global.MULTIPLAYER_STORE_STACKTRACES_DEEP)
		{
			stack += "\n";
			for (int i = 0; i < stackframeCount; i++)
			{
				// Frame index 1 + offset skips add itself, and callers raise additionalFrameOffset
				// to skip their own wrapper frames. Ten frames are appended with newlines between
				// them.
				stack += new StackFrame(i + 1 + additionalFrameOffset, true);
				if (i < stackframeCount - 1)
					stack += "\n";
			}
		}

		current.Add(stack + "\n");
	}

	public void flip()
	{
		flipped = !flipped;
	}

	public void clear()
	{
		current.Clear();
	}

	public void reset()
	{
		current.Clear();
		previous.Clear();
	}
}
