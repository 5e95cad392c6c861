/*
 * Turns up and down navigation on a selectable element into amount changes: up raises OnAdd and
 * down raises OnSubtract, each with moneyToAdd. Awake makes sure a ButtonEvents component exists
 * and hooks its events to show a single arrows object, shared by all instances, on the selected
 * element. Nothing reacts until Enable is called.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ButtonPrizeHandler : MonoBehaviour, IMoveHandler {
	private static GameObject arrows;
	public System.Action<int> OnAdd;
	public System.Action<int> OnSubtract;
	public int moneyToAdd = 0;
	bool _enabled = false;

	private void Awake()
	{
		ButtonEvents _buttonEvents = this.GetComponent<ButtonEvents>();
		if(_buttonEvents == null)
		{
			_buttonEvents = this.gameObject.AddComponent<ButtonEvents>();
		}
		_buttonEvents.OnSelected += OnSlotSelected;
		_buttonEvents.OnDeselected += OnSlotDeselected;
	}

	public void OnMove(AxisEventData eventData)
	{
		if(!_enabled)return;

		SoundManager.Instance.PlayUIMovement();
		Vector2 _direction = eventData.moveVector;
		// A move with no vertical part still plays the sound but raises neither callback.
		if(_direction.y > 0)
		{
			if(OnAdd != null)OnAdd(moneyToAdd);

		}else if(eventData.moveVector.y < 0)
		{
			if(OnSubtract != null)OnSubtract(moneyToAdd);
		}
	}

	protected virtual void OnSlotSelected()
	{
		if(!_enabled)return;

		SoundManager.Instance.PlayUIMovement();
		if(arrows == null)
		{
			// The arrows are loaded on the first selection and stay hidden until they are placed.
			// Later instances reuse the same object.
			arrows = (GameObject)GameObject.Instantiate(Resources.Load("Items/Arrows"));
			arrows.gameObject.SetActive(false);
		}

		arrows.SetActive(true);
		MoveSelectorTo(this.transform);
	}

	protected virtual void OnSlotDeselected()
	{
		if(!_enabled)return;

		SoundManager.Instance.PlayUIMovement();
		if(arrows != null)
		arrows.SetActive(false);
	}

	protected void MoveSelectorTo(Transform t)
	{
		// Reparenting and then resetting the local transform puts the arrows exactly on the
		// selected element.
		arrows.transform.SetParent(t);
		arrows.transform.localPosition = Vector3.zero;
		arrows.transform.localScale = Vector3.one;
		arrows.transform.localRotation = Quaternion.identity;
	}

	public void Enable()
	{
		_enabled = true;
	}

	public void Disable()
	{
		_enabled = false;

		if(arrows != null)
		arrows.SetActive(false);
	}
}
