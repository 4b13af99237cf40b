using System.Collections.Generic;
using UnityEngine;

namespace BehaviourTree
{
	/// <summary>
	/// The named values the nodes of one person's tree hand to each other (blocks, positions,
	/// paths...), one node writing under a key what a later node reads.
	/// </summary>
	public class DataContext : SerializedRawObject
	{
		public Person person { get; private set; }

		[Serialized]
		private Dictionary<string, object> values = new Dictionary<string, object>();

		public DataContext()
		{
		}

		public DataContext(Person person)
		{
			this.person = person;
		}

		public GameController gameController
		{
			get { return GameController.Instance; }
		}

		public void set(string key, object value)
		{
			values[key] = value;
		}

		/// <summary>
		/// The value under key, or the type's default if there is none or it has another type.
		/// </summary>
		public T get<T>(string key)
		{
			object value;
			if (values.TryGetValue(key, out value) && value is T)
			{
				return (T)value;
			}
			return default(T);
		}

		public Vector3 getVector3(string key)
		{
			return get<Vector3>(key);
		}

		public float getFloat(string key)
		{
			return get<float>(key);
		}

		public bool containsFloat(string key)
		{
			object value;
			return values.TryGetValue(key, out value) && value is float;
		}

		public void reset()
		{
			values.Clear();
		}
	}
}
