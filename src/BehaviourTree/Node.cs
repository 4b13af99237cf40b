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
