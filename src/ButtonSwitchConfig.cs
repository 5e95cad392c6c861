/*
 * Serializable data holder that pairs UI Image and Text targets with an InControl button, an
 * action name and an action set.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ButtonSwitchConfig {
	public enum TargetPlayerActionSet {
		GUI,
		Player
	}
	public Image targetImage;
	public Text targetText;
	public InControl.InputControlType button;
	public string actionName;
	public TargetPlayerActionSet target;
}
