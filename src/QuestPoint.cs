/*
 * Spot where a quest visitor can be talked to; executing its ActionTrigger opens the quest panel
 * for offeringVisitor.
 */
using UnityEngine;
using EvsaLin.Languages.I2;

public class QuestPoint : TargetPoint, IActionable
{
	public QuestVisitor offeringVisitor;
	ActionTrigger _actrionTrigger;

	void Start()
	{
		_actrionTrigger = GetComponent<ActionTrigger>();
		// The listener is added in Start, so the ActionTrigger must be on the same GameObject.
		_actrionTrigger.onExecuteAction.AddListener(OnWillInteract);
	}

	void OnWillInteract()
	{
		GUIManager.Instance.GoToQuestPanel(offeringVisitor);
	}

	public bool IsInstantActionBlocked()
	{
		// Blocked when no visitor is offering a quest.
		return !offeringVisitor;
	}

	public string GetInstantActionText()
	{
		return Localization.Get("GUI/ACTION_TRIGGER_TALK");
	}

	public string GetLongPressedActionText()
	{
		return string.Empty;
	}

	public bool IsLongPressedActionBlocked()
	{
		return true;
	}
}
