/*
 * Turns Unity EventSystem select and deselect callbacks into plain C# events that other components
 * can subscribe to. The Throw methods let code raise these events directly.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonEvents : MonoBehaviour, ISelectHandler, IDeselectHandler
{
	public event System.Action OnSelected;
	public event System.Action OnDeselected;
	public void ThrowOnSelected()
	{
		if(OnSelected != null)OnSelected();
	}

	public void ThrowOnDeselected()
	{
		if(OnDeselected != null)OnDeselected();
	}

	void ISelectHandler.OnSelect(BaseEventData eventData)
	{
		ThrowOnSelected();
	}

	void IDeselectHandler.OnDeselect(BaseEventData eventData)
	{
		ThrowOnDeselected();
	}
}
