/*
 * Passes an inventory slot's select and deselect events on to the callbacks given to Init.
 * Selection never completes the step; only calling Destroy does.
 */
using System;
using UnityEngine;
using EvsaLin;

public class InventorySlotSelectedChecker : TutorialChecker
{
	SelectableEvents _events = null;
	Action _selectedCallback = null;
	Action _deselectedCallback = null;

	public InventorySlotSelectedChecker()
	{}

	void Start()
	{
		// The events are hooked only when this object has an InventorySlotGUI; otherwise neither
		// callback is ever invoked.
		if(GetComponent<InventorySlotGUI>())
		{
			_events = gameObject.GetOrAddComponent<SelectableEvents>();

			_events.OnSelectEvent += OnSlotSelected;
			_events.OnDeselectEvent += OnSlotDeselected;
		}
	}

	private void OnDestroy()
	{
		if(GetComponent<InventorySlotGUI>())
		{
			_events = gameObject.GetOrAddComponent<SelectableEvents>();

			_events.OnSelectEvent -= OnSlotSelected;
			_events.OnDeselectEvent -= OnSlotDeselected;
		}
	}

	void OnSlotSelected()
	{
		// The callbacks can be null when Init was not called or was given null.
		if(_selectedCallback != null)
		{
			_selectedCallback();
		}
	}

	void OnSlotDeselected()
	{
		if(_deselectedCallback != null)
		{
			_deselectedCallback();
		}
	}

	public void Init(Action selectedCallback, Action deselectedCallback)
	{
		_selectedCallback = selectedCallback;
		_deselectedCallback = deselectedCallback;
	}

	public void Destroy()
	{
		OnCompleted();
	}
}
