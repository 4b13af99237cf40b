using UnityEngine;
using UnityEngine.Events;

namespace Parkitect.UI    {
	
/// <summary>
/// A clickable button on a map (i.e. in the campaign menu)
/// </summary>
public class MapButton : MonoBehaviour
{
	public UnityEvent onClick;
	
	private Animator animator;

	private void Awake()
	{
		animator = GetComponentInChildren<Animator>();
	}

	private void OnMouseEnter()
	{
		animator.SetBool("Hovered", true);
	}

	private void OnMouseExit()
	{
		animator.SetBool("Hovered", false);
	}

	private void OnMouseDown()
	{
		// Clicks that land on UI over the map button are ignored.
		if (UIUtility.isMouseOverUIElement())
			return;

		animator.Play("Clicked");
		
		onClick.Invoke();
	}
}

}
