/*
 * Asset holding thirteen named CaldavoEvent sound references, one per reaction such as cheer,
 * cough or scream, assigned in the editor.
 */
using UnityEngine;

public class VOContainer : ScriptableObject
{
	public CaldavoEvent barf;
	public CaldavoEvent barfLong;
	public CaldavoEvent buildup;
	public CaldavoEvent cheer;
	public CaldavoEvent cough;
	public CaldavoEvent disappointed;
	public CaldavoEvent feelingSick;
	public CaldavoEvent gottaPee;
	public CaldavoEvent happy;
	public CaldavoEvent huh;
	public CaldavoEvent laugh;
	public CaldavoEvent murmur;
	public CaldavoEvent scream;
}
