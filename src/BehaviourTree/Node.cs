namespace BehaviourTree
{
	/// <summary>
	/// A step of a behaviour tree: each tick it runs and reports running, success or failure.
	/// Handlers registered with the with*Handler methods are called after a run with that result.
	/// </summary>
	public abstract class Node : SerializedRawObject
	{
		public enum Result
		{
			RUNNING,
			SUCCESS,
			FAILED
		}

		public delegate void OnRunningHandler();
		public delegate void OnSuccessHandler();
		public delegate void OnFailedHandler();

		private OnRunningHandler runningHandler;
		private OnSuccessHandler successHandler;
		private OnFailedHandler failedHandler;

		/// <summary>
		/// Seconds left of the animation the node waits for; saved only in multiplayer, like the
		/// behaviours' timers, so a joining peer resumes the same wait.
		/// </summary>
		[Serialized, DontSerializeIfValue(0.0f), OnlySerializeIn(SerializationContext.Context.Multiplayer)]
		private float waitingForAnimationDuration;

		public virtual void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
		{
		}

		public Result triggerRun(float deltaTime, DataContext dataContext)
		{
			Result result = run(deltaTime, dataContext);
			if (result == Result.RUNNING)
			{
				runningHandler?.Invoke();
			}
			else if (result == Result.SUCCESS)
			{
				successHandler?.Invoke();
			}
			else
			{
				failedHandler?.Invoke();
			}
			return result;
		}

		protected abstract Result run(float deltaTime, DataContext dataContext);

		/// <summary>
		/// Waits for the baked length of the animation (fallback seconds when it has none), played at
		/// the given speed from statePosition seconds into it.
		/// </summary>
		protected void waitForAnimation(int animationHash, float fallback = 1f, float speed = 1f, float statePosition = 0f)
		{
			float duration = ScriptableSingleton<AssetManager>.Instance.peepBakedDurations.getDuration(animationHash, fallback);
			waitingForAnimationDuration = UnityEngine.Mathf.Max(duration - statePosition, 0f) / speed;
		}

		protected void tickWaitingForAnimation(float deltaTime)
		{
			waitingForAnimationDuration = UnityEngine.Mathf.Max(waitingForAnimationDuration - deltaTime, 0f);
		}

		protected bool isWaitingForAnimation()
		{
			return waitingForAnimationDuration > 0f;
		}

		public Node withRunningHandler(OnRunningHandler handler)
		{
			runningHandler += handler;
			return this;
		}

		public Node withSuccessHandler(OnSuccessHandler handler)
		{
			successHandler += handler;
			return this;
		}

		public Node withFailedHandler(OnFailedHandler handler)
		{
			failedHandler += handler;
			return this;
		}
	}
}
