/*
 * Drives scripted tutorial steps: multi-part dialogs, moving an agent along a path, waiting for a
 * visitor's price opinion, and blinking outline highlights. Dialogs, moves and the opinion wait
 * all report completion through one static end callback, and they share token and path state, so
 * starting a new step overwrites whatever the previous one stored. Dialogs and moves advance by
 * creating a checker on a game object whose completion calls back into the next step, chaining
 * token by token or waypoint by waypoint until the list runs out. Highlights record each changed
 * renderer and its former material in parallel lists, which the matching stop method restores.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUtils {
private static int _tokenIndex;
private static List<Vector2> _path;
private static int _pathIndex;
private static ItemPriceValoration _opinion;

private static List<string> _tokens = new List<string>();
/// <summary>
/// With StringSplitOptions.None empty pieces are kept, so "Hi(n)(n)Bye" yields three tokens, the
/// middle one empty.
/// </summary>
private static string[] _tokenSeparator = new[] {"(n)"};
private static CitizenDialog _dialog;
private static DummyMind _agentMind;
private static System.Action _endConversationCallback;


public static void StartConversation(string text, CitizenDialog dialog, System.Action callback) {
	_endConversationCallback = callback;
	_dialog = dialog;
	// Token 0 is shown at once and the index starts at 1; for "A(n)B", ending A shows B and sets
	// the index to 2, and ending B finds 2 >= 2 and runs the end callback.
	_tokens = new List<string>(text.Split(_tokenSeparator, System.StringSplitOptions.None));
	_dialog.ShowDialog(_tokens[0]);
	TutorialChecker.Create<DialogEndedChecker>(_dialog.gameObject, ShowNextTokenDialog);
	_tokenIndex = 1;
}

public static void StartConversation(string text, DummyMind agentMind, System.Action endCallback) {
	_agentMind = agentMind;
	_endConversationCallback = endCallback;
	_tokens = new List<string>(text.Split(_tokenSeparator, System.StringSplitOptions.None));
	_agentMind.Owner.SendAgentMessage(new ShowTextDialogMessage(_tokens[0]));
	TutorialChecker.Create<DialogEndedChecker>(_agentMind.Dialog.gameObject, ShowNextTokenAgent);
	_tokenIndex = 1;
}

public static void SpawnVisitorAndWaitToOpinion(GameObject visitorPrefab, System.Action endCallback, ItemPriceValoration opinion) {
	_endConversationCallback = endCallback;
	_opinion = opinion;
	Object.FindObjectOfType<VisitorGenerator>().SpawnVisitor(visitorPrefab, false);
	// The handler unsubscribes itself only when the awaited opinion arrives; other opinions leave
	// the subscription in place.
	ItemPriceManager.Instance.OnValorationMade += Instance_OnValorationMade;
}

public static void MoveAgentTo(Vector3 endPos, DummyMind agent, System.Action endCallback) {
	_agentMind = agent;
	_endConversationCallback = endCallback;
	SetAgentLookAtFree(_agentMind, 0.15f);

	// A target outside the navigable area is moved to the nearest edge point so pathfinding has a
	// valid goal.
	if (!PolyNav2D.current.PointIsValid(endPos)) {
		endPos = PolyNav2D.current.GetCloserEdgePoint(endPos);
	}

	// The path arrives through SetPathToAgent, which starts the waypoint chain.
	PolyNav2D.current.FindPath(_agentMind.transform.position, endPos, SetPathToAgent);
	Debug.DrawLine(_agentMind.transform.position, endPos, Color.red, 10000);
}

public static void MoveAgentToNoPathfinding(Vector3 endPos, DummyMind agent, System.Action endCallback = null) {
	_agentMind = agent;
	_endConversationCallback = endCallback;
	SetAgentLookAtFree(_agentMind, 0.15f);
	
	// A one-point path reuses the waypoint chain, so the callback runs once the agent reaches
	// endPos.
	_path = new List<Vector2> {endPos};
	_pathIndex = 0;
	MoveToNextPoint();
	Debug.DrawLine(_agentMind.transform.position, endPos, Color.red, 10000);
}

public static void PreventWillMovement() {
	HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
	HeroMerchant.Instance.heroMerchantController.ForbidMovement();
}
public static void AllowWillMovement() {
	HeroMerchant.Instance.heroMerchantController.AllowMovement();
	HeroMerchant.Instance.heroMerchantController.EnableMoveInput();
}

private static List<Material> _previousMaterial = new List<Material>();
private static List<Material> _previousSpriteMaterial = new List<Material>();
private static List<Image> _outlinedImage = new List<Image>();
private static List<SpriteRenderer> _outlinedSprite = new List<SpriteRenderer>();
public static Tweener HighlightSprite(SpriteRenderer sprite, Color32 start, Color32 end, float blinkTime) {
	// An already outlined sprite returns null without saving its outline material as a "previous"
	// one, so callers must allow a null tweener.
	if (_outlinedSprite.Contains(sprite)) {
		return null;
	}

	_previousSpriteMaterial.Add(sprite.material);
	_outlinedSprite.Add(sprite);
	sprite.material = new Material(Shader.Find("Custom/Outline"));
	sprite.material.SetColor("_Color", start);
	
	// The tween loops forever between start and end; it carries the same id as image highlights,
	// so stopping either kind kills both kinds of tween.
	var tweener = DOTween.To(() => sprite.material.GetColor("_Color"), c => sprite.material.SetColor("_Color", c), end, blinkTime).SetLoops(-1,LoopType.Yoyo).SetId("TutorialHighlight");

	return tweener;
}

public static void StopHighlightingSprite() {
	DOTween.Kill("TutorialHighlight", true);
	// Index i pairs each sprite with the material saved at the same position when it was
	// highlighted.
	for (int i = 0; i < _outlinedSprite.Count; i++) {
		_outlinedSprite[i].material = _previousSpriteMaterial[i];
	}
	_outlinedSprite.Clear();
	_previousSpriteMaterial.Clear();
}

public static Tweener HighlightImage(Image image, Color32 start, Color32 end, float blinkTime) {
	if (_outlinedImage.Contains(image)) {
		return null;
	}

	_previousMaterial.Add(image.material);
	_outlinedImage.Add(image);
	image.material = new Material(Shader.Find("Custom/Outline"));
	image.material.SetColor("_Color", start);
	
	var tweener = DOTween.To(() => image.material.GetColor("_Color"), c => image.material.SetColor("_Color", c), end, blinkTime).SetLoops(-1,LoopType.Yoyo).SetId("TutorialHighlight");

	return tweener;
}

public static void StopHighlightingImage() {
	DOTween.Kill("TutorialHighlight", true);
	// Restores each image's saved material by matching index, then empties both lists so images
	// can be highlighted again.
	for (int i = 0; i < _outlinedImage.Count; i++) {
		_outlinedImage[i].material = _previousMaterial[i];
	}
	_outlinedImage.Clear();
	_previousMaterial.Clear();
}

public static void SetAgentLookAtDirection(Vector3 dir, DummyMind mind) {
	mind.VisitorAnimations.LookTo(mind.transform.position + dir, true);
	// Only exact unit directions force a facing override; any other vector just sets the look
	// target.
	if (dir == Vector3.left) {
		mind.VisitorAnimations.OverrideFacingLeft();
	}
	if (dir == Vector3.right) {
		mind.VisitorAnimations.OverrideFacingRight();
	}
	if (dir == Vector3.down) {
		mind.VisitorAnimations.OverrideFacingDown();
	}
	if (dir == Vector3.up) {
		mind.VisitorAnimations.OverrideFacingUp();
	}
}

public static void SetAgentLookAtFree(DummyMind mind, float delay = 0f) {
	mind.VisitorAnimations.StopOverridingFacing(delay);
}

private static void ShowNextTokenDialog() {
	// Reaching the token count means every piece has been shown.
	if (_tokenIndex >= _tokens.Count) {
		_endConversationCallback();
	}
	else {
		_dialog.ShowDialog(_tokens[_tokenIndex]);
		TutorialChecker.Create<DialogEndedChecker>(_dialog.gameObject, ShowNextTokenDialog);

		_tokenIndex++;
	}
}

private static void ShowNextTokenAgent() {
	// The click sound plays whenever an agent dialog piece ends, including the last.
	PlayCompleteDialogSound();
	
	if (_tokenIndex >= _tokens.Count) {
		_endConversationCallback();
	}
	else {
		_agentMind.Owner.SendAgentMessage(new ShowTextDialogMessage(_tokens[_tokenIndex]));
		TutorialChecker.Create<DialogEndedChecker>(_agentMind.Dialog.gameObject, ShowNextTokenAgent);

		_tokenIndex++;
	}
}

private static void SetPathToAgent(Vector2[] obj) {
	_path = new List<Vector2>(obj);
	_pathIndex = 0;
	MoveToNextPoint();
}

private static void MoveToNextPoint() {
	// Each PositionChecker calls this method again on arrival, walking the path one waypoint at a
	// time until the index passes the end.
	if (_pathIndex < _path.Count) {
		var pos = (Vector3) _path[_pathIndex];
		_agentMind.Owner.Body().MoveTo(pos);
		TutorialChecker.Create<PositionChecker>(_agentMind.gameObject, MoveToNextPoint).Init(pos, 1f);

		_pathIndex++;
	}
	else {
		_endConversationCallback();
	}
}

private static void Instance_OnValorationMade(ItemMaster arg1, int arg2, ItemPriceValoration arg3) {
	if (_opinion == arg3) {
		_endConversationCallback();
		ItemPriceManager.Instance.OnValorationMade -= Instance_OnValorationMade;
	}
}

public static void PlayCompleteDialogSound() {
	MasterAudio.PlaySound("gui_press_button");
}
}
