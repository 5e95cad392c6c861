/*
 * Plain data holder that pairs world-space sprite and text targets with an InControl button, an
 * action name and an action set.
 */
using UnityEngine;

public class ButtonSpriteConfig {
	public enum TargetPlayerActionSet {
		GUI,
		Player
	}
	public SpriteRenderer targetSprite;
	public SpriteRenderer targetOutlineSprite;
	public TextMesh targetText;
	public InControl.InputControlType button;
	public string actionName;
	public TargetPlayerActionSet target;
}
