/*
 * Tracks the game objects whose colliders overlap this 2D trigger, in one list that is sorted
 * nearest first each time an object enters. The query methods walk that list in order and return
 * the first chest or the first ActionTrigger that is not blocked, with variants for any type,
 * instant or long-press triggers. ActivateTriggers and DeactivateTriggers first prune objects
 * destroyed while inside. DeactivateTriggers also calls DeactivateWithCollider on every trigger
 * component of the objects still inside.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;

public class ActionArea : MonoBehaviour {
	/// <summary>
	/// Distances are measured only when an object enters, so the order can go stale as objects move
	/// until the next enter re-sorts it.
	/// </summary>
	public List<GameObject> objectsInsideArea;
	bool _active;
	void Start () {
		// Replaces any list assigned in the Inspector, so the area always starts empty.
		objectsInsideArea = new List<GameObject>();
		_active = false;
	}
	void OnTriggerEnter2D(Collider2D other) {
		// An object with several colliders raises several enters; this check keeps each object in
		// the list once.
		if (objectsInsideArea.Contains(other.gameObject)) {
			return;
		}
		objectsInsideArea.Add(other.gameObject);
		// Destroyed entries compare as smaller and sort to the front; otherwise nearer objects
		// come first. Example: with this area at the origin, A at distance 2 and B at distance 1,
		// the order becomes B, A.
		objectsInsideArea.Sort(delegate(GameObject a, GameObject b) {
			if (!a) {
				return -1;
			}
			if (!b) {
				return 1;
			}
			return Vector3.Distance(transform.position, a.transform.position).CompareTo(Vector3.Distance(transform.position, b.transform.position));
		});
	}
	void OnTriggerExit2D(Collider2D other) {
		objectsInsideArea.Remove(other.gameObject);
	}

	public void ActivateTriggers() {
		// Unity's overloaded == treats destroyed objects as null, so this drops objects destroyed
		// without an exit event.
		objectsInsideArea.RemoveAll(x => x == null);
		_active = true;
	}

	public void DeactivateTriggers() {
		objectsInsideArea.RemoveAll(x => x == null);
		foreach (GameObject objInside in objectsInsideArea) {
			ActionTrigger[] triggers = objInside.GetComponents<ActionTrigger>();
			foreach (ActionTrigger trigger in triggers) {
				if (trigger) {
					trigger.DeactivateWithCollider();
				}
			}
		}
		_active = false;
	}

	public GameObject GetFirstChest() {
		foreach (GameObject objInside in objectsInsideArea) {
			if (objInside.CompareTag("Chest")) {
				return objInside;
			}
		}
		return null;
	}

	/// <summary>
	/// Objects are checked in distance order, and on each object the triggers are checked in
	/// GetComponents order; the first unblocked one wins.
	/// </summary>
	public ActionTrigger GetFirstActionTrigger() {
		foreach (GameObject objInside in objectsInsideArea) {
			if (objInside != null) {
				ActionTrigger[] actionTriggers = objInside.GetComponents<ActionTrigger>();
				foreach (ActionTrigger actionTrigger in actionTriggers) {
					if (!actionTrigger.IsBlocked) {
						return actionTrigger;
					}
				}
			}
		}
		return null;
	}

	public ActionTrigger GetFirstInstantActionTrigger() {
		foreach (GameObject objInside in objectsInsideArea) {
			// The single GetComponent check skips building the array for objects that have no
			// ActionTrigger.
			if (objInside != null && objInside.GetComponent<ActionTrigger>() != null) {
				ActionTrigger[] actionTriggers = objInside.GetComponents<ActionTrigger>();
				foreach (ActionTrigger actionTrigger in actionTriggers) {
					if (actionTrigger.type == ActionTrigger.ActionTriggerType.instantActionTrigger && !actionTrigger.IsBlocked) {
						return actionTrigger;
					}
				}
			}
		}
		return null;
	}

	public ActionTrigger GetFirstLongPressActionTrigger() {
		foreach (GameObject objInside in objectsInsideArea) {
			if (objInside != null && objInside.GetComponent<ActionTrigger>() != null) {
				ActionTrigger[] actionTriggers = objInside.GetComponents<ActionTrigger>();
				foreach (ActionTrigger actionTrigger in actionTriggers) {
					if (actionTrigger.type == ActionTrigger.ActionTriggerType.longPressedActionTrigger && !actionTrigger.IsBlocked) {
						return actionTrigger;
					}
				}
			}
		}
		return null;
	}
}
