/*
 * Lists ownership states: none, owned, for sale and support rights.
 */
using UnityEngine;

public enum OwnershipState
{
	NONE,
	OWNED,
	FOR_SALE,
	SUPPORT_RIGHTS
}
