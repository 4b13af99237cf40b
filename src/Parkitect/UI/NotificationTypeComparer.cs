/*
 * Equality comparer for the style dictionary that matches Notification.Type values directly and
 * hashes each to its integer value, so distinct types get distinct hashes.
 */
using System.Collections.Generic;

namespace Parkitect.UI
{
    internal class NotificationTypeComparer : IEqualityComparer<Notification.Type>
	{
		public static readonly NotificationTypeComparer Instance = new NotificationTypeComparer();

		public bool Equals(Notification.Type x, Notification.Type y)
		{
			return x == y;
		}

		public int GetHashCode(Notification.Type obj)
		{
			return (int)obj;
		}
	}
}
