/*
 * Runs a scripted room that unlocks the emblem on dungeon level 2 and the mirror otherwise. Start
 * places the item at a random spot, scatters paper sprites around it, and locks the room, the
 * panels, the pendant and the mirror. Each interaction plays the next localized dialog line. When
 * the keys run out, FinishedDialog animates the item flying to the hero, grants it, and briefly
 * opens and highlights its inventory slot before ShowImageGUI shows a confirmation image.
 * Confirming that image calls FinishedSequence, which lifts the locks set in Start.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using EvsaLin;
using EvsaLin.Languages.I2;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UnlockUtilityCampGenerator : MonoBehaviour {

	public List<Sprite> papers;
	public Transform utilityItem;
	public SpriteRenderer utilityItemSprite;
	public I2Conversation conversation;
    public ActionTrigger trigger;

	[Header("Papers")]
	public int numberOfPapers = 20;
	public float papersProbability = 0.5f;
	public Sprite emblemSprite;
	public Sprite mirrorSprite;
    public Sprite emblemGUISprite;
    public Sprite mirrorGUISprite;
    public SpriteRenderer utilitySprite;
    private Rect spawnArea = new Rect(-242, -134, 484, 268);

    private CitizenDialog _dialog;
    private bool _isEmblem;
    private string _emblemText = "TUTORIAL/EMBLEM_UNLOCK_";
    private string _mirrorText = "TUTORIAL/MIRROR_UNLOCK_";
    private DungeonRoom myRoom;
    
    private int _count;

    
	void Start () {
        // Scales the area to 80% and recentres it on zero, so 484×268 becomes 387.2×214.4 and the
        // item lands within ±193.6 in x and ±107.2 in y.
        spawnArea.size *= 0.8f;
        spawnArea.center = Vector2.zero;
        _count = 1;
        _isEmblem = DungeonManager.Instance.level == 2;
        _dialog = ((GameObject)Instantiate(Resources.Load("Citizen/CitizenDialog"))).GetComponent<CitizenDialog>();
        myRoom = DungeonManager.Instance.currentDungeonRoom;
        utilityItem.transform.localPosition = new Vector2(UnityEngine.Random.Range(spawnArea.xMin, spawnArea.xMax), UnityEngine.Random.Range(spawnArea.yMin, spawnArea.yMax));
        utilityItemSprite.sprite = _isEmblem ? emblemSprite : mirrorSprite;
        // Each of the numberOfPapers slots rolls independently, so the defaults give about 10
        // papers, each within 50 units of the item.
        for(int i = 0; i < numberOfPapers; i++) {
			if(UnityEngine.Random.Range(0f, 1f) < papersProbability) {
                GameObject paper = new GameObject();
                paper.transform.parent = transform;
                SpriteRenderer paperSprite = paper.AddComponent<SpriteRenderer>();
                paperSprite.sortingLayerName = "Background";
                paperSprite.sortingOrder = 5;
                paperSprite.sprite = papers.GetRandom();
				paper.transform.localPosition = utilityItem.transform.localPosition + (Vector3)(UnityEngine.Random.insideUnitCircle * 50f);
			}
		}
        // These locks stay in place until FinishedSequence releases them after the confirmation
        // image.
        myRoom.isLocked = true;
        GUIManager.Instance.canOpenPanels = false;
        HeroMerchant.Instance.canUsePendant = false;
        HeroMerchant.Instance.canUseMirror = false;
    }

    public void OnInteract() {
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.ForbidMovement();
        controller.DisableMoveInput();
        trigger.BlockInteraction();
        // Keys are numbered from 1, as in TUTORIAL/EMBLEM_UNLOCK_1. StartConversation is given
        // OnInteract as its callback, so lines play in order until a key yields no text.
        string text = Localization.Get(_isEmblem ? _emblemText + _count : _mirrorText + _count);
        if(string.IsNullOrEmpty(text)) {
            _dialog.HideDialog();
            FinishedDialog();
        } else {
            _dialog.transform.position = utilityItem.transform.position;
            _dialog.CheckOrientation();
            _dialog.transform.position = utilityItem.transform.position;
            TutorialUtils.StartConversation(text, _dialog, OnInteract);
            _count++;
        }
    }

    private void FinishedDialog() {
        utilityItemSprite.sprite = null;
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.ForbidMovement();
        controller.DisableMoveInput();

        utilitySprite.sprite = _isEmblem ? emblemSprite : mirrorSprite;
        // A fresh material lets _FlashAmount be animated on this sprite alone; it starts white
        // with no flash.
        Material flashMaterial = new Material(Shader.Find("Sprites/Diffuse Flash"));
        flashMaterial.SetColor("_Color", new Color(1,1,1,1));
        flashMaterial.SetFloat("_FlashAmount", 0);
        utilitySprite.material = flashMaterial;
        utilitySprite.transform.position = utilityItem.transform.position + Vector3.up * 16f;

        // The sprite flies from 16 above the item to 32 above the hero in 1 s, flashes to full
        // over 0.5 s and fades out over 1.5 s. Only then is the item granted and its inventory
        // slot shown.
        utilitySprite.transform.DOMove(HeroMerchant.Instance.transform.position + Vector3.up * 32f, 1f, false).OnComplete(() => {

            DOVirtual.Float(0f, 1f, 0.5f, (f) => {
                flashMaterial.SetFloat("_FlashAmount", f);
            }).SetEase(Ease.OutSine).OnComplete(() => {
                utilitySprite.DOFade(0f, 1.5f).OnComplete(()=> {
                    
                    GUIManager.Instance.AllowPanelChange();
                    if(_isEmblem) {
                        HeroMerchant.Instance.canUseEmblem = true;
                    } else {
                        HeroMerchant.Instance.canUseMirror = true;
                    }
                    HeroInventoryPanel inventoryPanel = UnityEngine.Object.FindObjectOfType<HeroInventoryPanel>();
                    // Input is blocked and panel changes are prevented, so the player only watches
                    // the highlighted slot.
                    inventoryPanel.blockInput = true;
                    inventoryPanel.firstSelectedGameObject = null;
                    GUIManager.Instance.GoToHeroInventoryPanel();
                    GUIManager.Instance.PreventPanelChange();
                    GUIManager.Instance.currentInventory.DisableInput();

                    // Slot index 2 holds the emblem and slot 0 the mirror. The mirror slot's
                    // canvas group is made fully visible.
                    UtilityInventorySlot utilitySlot = UnityEngine.Object.FindObjectOfType<HeroInventoryPanel>().utilitySlots[_isEmblem ? 2 : 0];
                    if(!_isEmblem) {
                        utilitySlot.GetComponent<CanvasGroup>().alpha = 1;
                    }
                    Color greenColor = Constants.GetColor("greenMoonlighter");
                    TutorialUtils.HighlightImage(utilitySlot.imageUtility, Color.white, greenColor, 3f).SetDelay(2.5f);

                    // The trailing true makes the call ignore time scale. When it fires, input and
                    // panel changes are restored, the selection is reset to the first slot, the
                    // panel is closed and the confirmation image is shown.
                    DOVirtual.DelayedCall(3, () => {
                        TutorialUtils.StopHighlightingImage();
                        EventSystem.current.SetSelectedGameObject(UnityEngine.Object.FindObjectOfType<HeroInventoryPanel>().firstSelectedGameObject);
                        GUIManager.Instance.currentInventory.EnableInput();
                        GUIManager.Instance.AllowPanelChange();
                        GUIManager.Instance.DisableCurrentPanel();
                        inventoryPanel.blockInput = false;
                        inventoryPanel.firstSelectedGameObject = inventoryPanel.slots[0].gameObject;
                        ShowImageGUI();
                    }, true).SetDelay(2.5f);
                });
            });
        });

 
    }

    private void ShowImageGUI() {
        Sprite sprite = _isEmblem ? emblemGUISprite : mirrorGUISprite;
        HUDManager.Instance.HideAll();
        // OnImageConfirmed is static, so the handler is removed again both in FinishedSequence and
        // in OnDestroy.
        ImageConfirmationPanel.OnImageConfirmed += FinishedSequence;
        GUIManager.Instance.ShowImageConfirmationPopUp(sprite, 4f, 0.785f);
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.DisableMoveInput();
        controller.ForbidMovement();
    }

    private void FinishedSequence() {
        HUDManager.Instance.ShowAll();
        ImageConfirmationPanel.OnImageConfirmed -= FinishedSequence;
        HeroMerchantController controller = HeroMerchant.Instance.heroMerchantController;
        controller.EnableMoveInput();
        controller.AllowMovement();
        myRoom.isLocked = false;
        // Pendant and mirror use are re-enabled whichever item was unlocked.
        HeroMerchant.Instance.canUsePendant = true;
        HeroMerchant.Instance.canUseMirror = true;
        GUIManager.Instance.canOpenPanels = true;
    }

    private void OnDestroy() {
        ImageConfirmationPanel.OnImageConfirmed -= FinishedSequence;
        // The dialog was instantiated in Start without a parent, so it is destroyed here
        // explicitly.
        if(_dialog.gameObject) {
            Destroy(_dialog.gameObject);
        }
    }

}
