/*
 * Keeps one scene-wide GUI controller that tracks two panel slots: a main inventory panel and a
 * pop-up layered above it. It routes controller input to whichever of the two is on top. Each
 * frame OnInControlInputProccessed handles the minimap toggle, then empties a slot whose panel has
 * gone inactive, then forwards each pressed button, stick, trigger or D-pad change to the top
 * panel as its own callback. The GoTo methods fill the inventory slot, mostly only when it is
 * empty and canOpenPanels is set, and report the change through the static OnPanelChange event;
 * the pop-up methods move focus between the slots. A full-screen fade image carries the fade-out,
 * fade-in and flash transitions, with events raised when each tween completes.
 */
using System;
using UnityEngine;
using DG.Tweening;
using InControl;
using DarkTonic.MasterAudio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GUIManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; a later instance destroys its own GameObject instead
    /// of replacing it.
    /// </summary>
    public static GUIManager Instance;

    /// <summary>
    /// Taken from this same GameObject in Awake, so it stays null if no such component is attached
    /// there.
    /// </summary>
    [HideInInspector]
    public ButtonPlatformIconManager buttonPlatformManager;

    [Header("GUIManager")]
    public Panel currentInventory;
    /// <summary>
    /// Pop-up slot above currentInventory; while set, it receives all input and the inventory
    /// beneath has been told it lost focus.
    /// </summary>
    public Panel currentPopUp;

    /// <summary>
    /// True only while the fade image is partly transparent: alpha 0.5 counts as fading, but a
    /// fully black screen at 1 or a clear one at 0 does not. Flash and several GoTo methods refuse
    /// to act while this holds.
    /// </summary>
    public bool Fading
    {
        get
        {
            return fade.color.a > 0f && fade.color.a < 1f;
        }
    }

    /// <summary>
    /// The pop-up wins whenever one is set; if it is not an InventoryPanel the cast yields null and
    /// the inventory slot is not consulted, even when it holds an InventoryPanel.
    /// </summary>
    public InventoryPanel CurrentInventory
    {
        get
        {
            if (currentPopUp)
                return currentPopUp as InventoryPanel;

            if (currentInventory)
                return currentInventory as InventoryPanel;

            return null;
        }
    }

    /// <summary>
    /// Same precedence as CurrentInventory without the cast: the pop-up if any, else the inventory
    /// panel, else null.
    /// </summary>
    public Panel CurrentPanel
    {
        get
        {
            if (currentPopUp)
                return currentPopUp;

            if (currentInventory)
                return currentInventory;

            return null;
        }
    }
    /// <summary>
    /// Set by GoTo methods and MakeCurrent when a panel opens while inInput is true; the dispatch
    /// loop clears it, together with inInput, after the callback that caused it.
    /// </summary>
    public bool panelChangedDuringInput;
    /// <summary>
    /// True only while the dispatch loop is forwarding input to a panel, so panel-opening methods
    /// can tell they were reached from an input callback.
    /// </summary>
    public bool inInput;
    /// <summary>
    /// When true, skips every remaining input callback; it is reset at the end of each dispatch
    /// pass that does not leave early through the minimap branch, so it blocks at most the rest of
    /// one frame.
    /// </summary>
    public bool preventInputPropagation;
    /// <summary>
    /// Gate checked by most GoTo methods and by the minimap toggle; AllowPanelChange and
    /// PreventPanelChange flip it.
    /// </summary>
    public bool canOpenPanels;

    [Header("References")]
    public Image darkLayer;
    /// <summary>
    /// Full-screen image shared by the fade and flash methods; its alpha drives Fading.
    /// </summary>
    public Image fade;
    public HUDManager HUDSPanel;
    public DungeonLoadingPanel dungeonLoadingPanel;
    public DayAfternoonPanel dayAfternoonPanel;
    public OptionsPanel optionsPanel;
    public CreditsPanel creditsPanel;
    public ImageConfirmationPanel imageConfirmationPanel;

    [Space]
    public RectTransform content;
    public RectTransform dynamicBackground;
    public RectTransform dynamicForeground;

    [Space]
    public GUIActions input;

    /// <summary>
    /// Lets GoToPausePanel open the pause panel even while canOpenPanels is false.
    /// </summary>
    public bool canOpenPause = true;
    public bool canOpenChests = true;

    /// <summary>
    /// Each panel reference below may be left empty; its GoTo method then looks it up among this
    /// object's children with GetComponentInChildren, which finds only active components, and
    /// caches the result.
    /// </summary>
    [Header(" Panels")]
    [SerializeField]
    private ShowcaseInventoryPanel showcaseInventoryPanel;
    [SerializeField]
    private DecorativePanel decorativePanel;
    [SerializeField]
    private HeroInventoryPanel heroInventoryPanel;
    [SerializeField]
    private ChestInventoryPanel chestPanel;
    [SerializeField]
    private SalesBoxInventoryPanel salesBoxPanel;
    [SerializeField]
    private BlacksmithPanel blacksmithPanel;
    [SerializeField]
    private WitchPanel witchPanel;
    [SerializeField]
    private RivalPanel rivalPanel;
    [SerializeField]
    private HawkerPanel hawkerPanel;
    [SerializeField]
    private BankerPanel bankerPanel;
    [SerializeField]
    private DungeonResultsPanel resultsPanel;
    [SerializeField]
    private TownBoardPanel townboardPanel;
    [SerializeField]
    private QuestPanel questPanel;
    [SerializeField]
    private MinimapDetailPanel minimapDetailPanel;
    [SerializeField]
    private MinimapPanel minimapPanel;
    [SerializeField]
    private PausePanel pausePanel;
    [SerializeField]
    private DungeonWelcomeScroll dungeonWelcomeScroll;
    [SerializeField]
    private ShopResultsPanel shopResultsPanel;
    [SerializeField]
    private DiagramPanel diagramPanel;

    /// <summary>
    /// Template cloned by GetEffectTooltipParticle.
    /// </summary>
    public ParticleSystem itemEffectTooltipParticles;

    /// <summary>
    /// Registers the singleton and wires the scene's InControlInputModule to this object's actions,
    /// so EventSystem submit and cancel follow the same Submit and Action2 bindings used for panel
    /// input. Destroy is deferred, so on a duplicate the rest of this method still runs.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        buttonPlatformManager = gameObject.GetComponent<ButtonPlatformIconManager>();
        input = new GUIActions();
        InControlInputModule inputModule = FindObjectOfType<InControlInputModule>();

        if (inputModule)
        {
            inputModule.SubmitAction = input.Submit;
            inputModule.CancelAction = input.Action2;
            // Needs InputActionsManager.Instance to be set already; otherwise this line throws
            // whenever an input module exists.
            inputModule.MoveAction = InputActionsManager.Instance.actions.LeftStick;
        }
    }

    /// <summary>
    /// Input dispatch runs once per rendered frame.
    /// </summary>
    void Update()
    {
        OnInControlInputProccessed();
    }

    /// <summary>
    /// Sets the content's size delta to the part of margin above 1 times this object's own rect
    /// size. Example: margin 1.1 on a 1920 by 1080 rect gives about (192, 108); margin 1 gives
    /// zero, and a margin below 1 a negative delta.
    /// </summary>
    public void UpdateMargin(float margin)
    {
        Rect rect = gameObject.GetRectTransform().rect;
        content.sizeDelta = new Vector2((margin - 1) * rect.width, (margin - 1) * rect.height);
    }

    /// <summary>
    /// Initializes every Panel present when Start runs; FindObjectsOfType skips inactive objects,
    /// so a panel on an inactive GameObject gets no Init call here.
    /// </summary>
    private void Start()
    {
        Panel[] panels = FindObjectsOfType<Panel>();

        foreach (Panel panel in panels)
        {
            panel.Init();
        }
    }

    /// <summary>
    /// Order per frame: minimap toggle, slot cleanup, then one callback per input kind on the top
    /// panel. After each callback a set panelChangedDuringInput means a new panel opened. Both
    /// flags are then cleared, so later opens in this frame are not flagged, while later callbacks
    /// still go to the panel captured before dispatch began.
    /// </summary>
    private void OnInControlInputProccessed()
    {
        // The minimap toggle is live while the HUD minimap is shown or the detail panel holds the
        // inventory slot, and only in a dungeon whose culture is known.
        if (minimapPanel != null && (minimapPanel.IsActive() || currentInventory == minimapDetailPanel))
        {
            if (DungeonManager.Instance && DungeonManager.Instance.culture != ItemMaster.Culture.Unknown && input.ButtonSelect.WasPressed)
            {
                // Opens the detail panel only when panels may open, it is not already open and the
                // slot is empty. Every other case, including canOpenPanels being false, goes to
                // DisableMinimapDetailPanel, which itself returns early while panels are locked.
                if (canOpenPanels && (minimapDetailPanel == null || currentInventory != minimapDetailPanel))
                {
                    if (currentInventory == null)
                        GoToMinimapDetailPanel();
                }
                else
                {
                    DisableMinimapDetailPanel();
                }

                // A handled Select press consumes the frame: no other callbacks run, and
                // preventInputPropagation is not reset this frame.
                return;
            }
        }

        // Captured once, so every callback below goes to this panel even if a callback swaps the
        // slots.
        Panel currentPanel = currentPopUp ? currentPopUp : currentInventory;

        // Clears the slot of a panel that has closed itself, unless an Enable call is still
        // scheduled through Invoke. A closed pop-up hands focus back to the inventory beneath it.
        if (currentPanel != null && !currentPanel.IsActive() && !currentPanel.IsInvoking("Enable"))
        {
            if (currentPanel == currentPopUp)
            {
                currentPopUp = null;

                if (currentInventory)
                    currentInventory.RegainFocus();
            }
            else
            {
                currentInventory = null;
            }
        }

        if (currentPanel != null)
        {
            inInput = true;

            // Action2 is the same action wired as the input module's cancel action in Awake.
            bool pressB = input.Action2.WasPressed;
            bool pressX = input.Action3.WasPressed;
            // pressA holds only the auto-repeat of a held A, and pressAorRepeatedA adds the first
            // press. OnAButtonPressed receives pressA, so a fresh press arrives as false and a
            // repeat as true.
            bool pressA = input.Action1.WasRepeated;
            bool pressAorRepeatedA = input.Action1.WasPressed || pressA;
            bool releaseA = input.Action1.WasReleased;
            bool presY = input.Action4.WasPressed;
            bool pressRightBumper = input.RightBumper.WasPressed;
            bool pressLeftBumper = input.LeftBumper.WasPressed;

            bool leftStickHasChanged = input.LeftStick.HasChanged;
            bool rightStickHasChanged = input.RightStick.HasChanged;
            bool rightStickIsPressed = input.RightStick.IsPressed;
            bool leftTriggerHasChanged = input.LeftTrigger.HasChanged;
            bool rightTriggerHasChanged = input.RightTrigger.HasChanged;
            bool dPadHasChanged = input.DPad.HasChanged;

            // Start, the A release and a held right stick are not part of anyInput, so they never
            // trigger OnAnyKeyPressed.
            bool anyInput = pressB || pressX || pressAorRepeatedA || presY || pressRightBumper || pressLeftBumper || leftStickHasChanged || rightStickHasChanged || leftTriggerHasChanged || rightTriggerHasChanged || dPadHasChanged;

            // OnAnyKeyPressed runs before the specific callback for the same input.
            if (anyInput && !preventInputPropagation)
            {
                currentPanel.OnAnyKeyPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            bool pressStart = input.ButtonStart.WasPressed;
            bool releaseStart = input.ButtonStart.WasReleased;

            if (pressStart && !preventInputPropagation)
            {
                currentPanel.OnStartButtonPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (releaseStart && !preventInputPropagation)
            {
                currentPanel.OnStartButtonReleased();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (pressB && !preventInputPropagation)
            {
                currentPanel.OnBButtonPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (pressX && !preventInputPropagation)
            {
                currentPanel.OnXButtonPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            // The A press, repeat and release skip the panelChangedDuringInput check, so a panel
            // opened from them leaves that flag set for the next check that looks at it.
            if (pressAorRepeatedA && !preventInputPropagation)
            {
                currentPanel.OnAButtonPressed(pressA);
            }

            if (releaseA && !preventInputPropagation)
            {
                currentPanel.OnAButtonReleased();
            }

            if (presY && !preventInputPropagation)
            {
                currentPanel.OnYButtonPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (pressRightBumper && !preventInputPropagation)
            {
                currentPanel.OnRightBumperButtonPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (pressLeftBumper && !preventInputPropagation)
            {
                currentPanel.OnLeftBumperButtonPressed();

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (leftStickHasChanged && !preventInputPropagation)
            {
                currentPanel.OnLeftStickMove(input.LeftStick.Value);

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (rightStickHasChanged && !preventInputPropagation)
            {
                currentPanel.OnRightStickMove(input.RightStick.Value);

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            // Fires on every frame the right stick is held, not only on change, and passes the
            // stick's previous-frame value.
            if (rightStickIsPressed && !preventInputPropagation)
            {
                currentPanel.OnRightStickPressed(input.RightStick.LastValue);

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            // Both triggers also pass their previous-frame value rather than the current one.
            if (leftTriggerHasChanged && !preventInputPropagation)
            {
                currentPanel.OnLeftTriggerChange(input.LeftTrigger.LastValue);

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (rightTriggerHasChanged && !preventInputPropagation)
            {
                currentPanel.OnRightTriggerChange(input.RightTrigger.LastValue);

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            if (dPadHasChanged && !preventInputPropagation)
            {
                currentPanel.OnDPadChange(input.DPad.Value);

                if (panelChangedDuringInput)
                {
                    panelChangedDuringInput = false;
                    inInput = false;
                }
            }

            // Cleared here so no GoTo call made outside this loop is mistaken for one made from
            // input.
            inInput = false;
        }

        preventInputPropagation = false;
    }

    /// <summary>
    /// The pop-up helpers share one pattern: the inventory loses focus, the pop-up slot is set,
    /// then the panel is enabled. A pop-up already in the slot is overwritten without a Disable
    /// call, and OnPanelChange is not raised for pop-ups.
    /// </summary>
    public void ShowOptionsPopUp()
    {
        if (currentInventory)
            currentInventory.LostFocus();

        currentPopUp = optionsPanel;
        optionsPanel.Enable();

    }

    public void ShowImageConfirmationPopUp(Sprite sprite)
    {
        if (currentInventory)
            currentInventory.LostFocus();

        currentPopUp = imageConfirmationPanel;
        imageConfirmationPanel.Enable();
        // Uses 5 seconds and the same 0.785 fade default as the overloads below.
        imageConfirmationPanel.ShowImage(sprite, 5f, 0.785f);
    }

    public void ShowImageConfirmationPopUp(Sprite sprite, float duration, float fade = 0.785f)
    {
        if (currentInventory)
            currentInventory.LostFocus();

        currentPopUp = imageConfirmationPanel;
        imageConfirmationPanel.Enable();
        imageConfirmationPanel.ShowImage(sprite, duration, fade);
    }

    /// <summary>
    /// Same flow as the sprite overload, but hands the panel a prefab instead of a sprite.
    /// </summary>
    public void ShowImageConfirmationPopUp(GameObject prefab, float duration, float fade = 0.785f)
    {
        if (currentInventory)
            currentInventory.LostFocus();

        currentPopUp = imageConfirmationPanel;
        imageConfirmationPanel.Enable();
        imageConfirmationPanel.ShowPrefab(prefab, duration, fade);
    }

    /// <summary>
    /// Generic form for any Panel; panel must be non-null, since Enable is called on it directly.
    /// </summary>
    public void ShowPopUp(Panel panel)
    {
        if (currentInventory)
            currentInventory.LostFocus();

        currentPopUp = panel;
        panel.Enable();
    }

    public void ShowCreditsPopUp()
    {
        if (currentInventory)
            currentInventory.LostFocus();

        currentPopUp = creditsPanel;
        creditsPanel.Enable();
    }

    /// <summary>
    /// Unlike the per-frame cleanup, this disables the pop-up itself. With no pop-up set it only
    /// clears the slot and refocuses the inventory, if there is one.
    /// </summary>
    public void HidePopUp()
    {
        if (currentPopUp)
            currentPopUp.Disable();

        currentPopUp = null;

        if (currentInventory)
            currentInventory.RegainFocus();
    }

    /// <summary>
    /// True when no inventory panel is open, or when only the minimap detail panel is; a pop-up
    /// alone does not make this false.
    /// </summary>
    public bool CheckAbility()
    {
        return currentInventory == null || currentInventory == minimapDetailPanel;
    }

    /// <summary>
    /// Hides the HUD at once, then forces alpha to 0 and tweens to 1 over duration seconds, so a
    /// fade-out always starts from clear even if an earlier fade was midway. On completion,
    /// OnFadeOut subscribers run before callback.
    /// </summary>
    public void FadeOut(Action callback = null, float duration = 0.5f)
    {
        HUDSPanel.HideAll();

        fade.enabled = true;

        Color color = fade.color;
        color.a = 0;

        fade.color = color;
        fade.DOFade(1, duration).OnComplete(() =>
        {
            if (OnFadeOut != null)
                OnFadeOut();

            if (callback != null)
                callback();
        });
    }

    /// <summary>
    /// Tweens from the image's current alpha down to 0. The image is switched off only after the
    /// tween, and the HUD is shown first when activeHUD is true. OnFadeIn runs before callback.
    /// </summary>
    public void FadeIn(Action callback = null, float duration = 0.5f, bool activeHUD = true)
    {
        fade.DOFade(0, duration).OnComplete(() =>
        {
            if (activeHUD)
                HUDSPanel.ShowAll();

            fade.enabled = false;

            if (OnFadeIn != null)
                OnFadeIn();

            if (callback != null)
                callback();
        });
    }

    public event Action OnFadeIn;
    public event Action OnFadeBoth;
    public event Action OnFadeOut;

    /// <summary>
    /// Chains a fade-out, inCallback at full black, then a fade-in, each half taking duration
    /// seconds, so the whole takes twice duration (1 second with the default). OnFadeBoth is raised
    /// only when activeHUDOnFadeIn is true; outCallback runs either way.
    /// </summary>
    public void FadeBoth(Action inCallback = null, Action outCallback = null, float duration = 0.5f, bool activeHUDOnFadeIn = true)
    {
        FadeOut(delegate
        {
            if (inCallback != null)
                inCallback();

            FadeIn(() =>
            {
                if (OnFadeBoth != null)
                {
                    if (activeHUDOnFadeIn)
                        OnFadeBoth();
                }

                if (outCallback != null)
                    outCallback();
            }, duration, activeHUDOnFadeIn);
        }, duration);
    }

    /// <summary>
    /// Holds the fade image's color from just before the latest flash, for EndFlash to restore.
    /// </summary>
    private Color lastColor;
    /// <summary>
    /// Ignored while Fading. The end timer ignores time scale, so a flash still ends on time with
    /// Time.timeScale at 0.
    /// </summary>
    public void Flash(Color color, float duration = 0.5f)
    {
        if (!Fading)
        {
            fade.enabled = true;
            lastColor = fade.color;
            fade.color = color;
            DOVirtual.DelayedCall(duration, EndFlash, true);
        }
    }
    /// <summary>
    /// Leaves the image disabled whether or not it was enabled before the flash.
    /// </summary>
    private void EndFlash()
    {
        fade.color = lastColor;
        fade.enabled = false;
    }

    /// <summary>
    /// Receives the new inventory panel on enable and null on disable. Pop-ups and the opening of
    /// the minimap detail panel do not raise it.
    /// </summary>
    public static event Action<Panel> OnPanelChange;

    public void AllowPanelChange()
    {
        canOpenPanels = true;
    }

    public void PreventPanelChange()
    {
        canOpenPanels = false;
    }

    /// <summary>
    /// SetShowcase runs before EnablePanel, so the panel already holds its showcase when Enable is
    /// called. Unlike GoToHeroInventoryPanel, this ignores Fading.
    /// </summary>
    public void GoToShowcasePanel(Showcase showcase)
    {
        if (!showcaseInventoryPanel)
        {
            showcaseInventoryPanel = GetComponentInChildren<ShowcaseInventoryPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null && showcaseInventoryPanel != null)
        {
            currentInventory = showcaseInventoryPanel;

            showcaseInventoryPanel.SetShowcase(showcase);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Runs the panel's slot overload of Enable and then the parameterless Enable through
    /// EnablePanel, in that order; no open sound plays here.
    /// </summary>
    public void GoToDecorativePanel(DecorativeSlot slot)
    {
        if (!decorativePanel)
        {
            decorativePanel = GetComponentInChildren<DecorativePanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null && decorativePanel != null)
        {
            currentInventory = decorativePanel;

            decorativePanel.Enable(slot);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    /// <summary>
    /// Refused while a fade is in progress or another inventory panel is open; MakeCurrent does the
    /// switch and the input-flag bookkeeping.
    /// </summary>
    public void GoToHeroInventoryPanel()
    {
        if (!heroInventoryPanel)
        {
            heroInventoryPanel = GetComponentInChildren<HeroInventoryPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (!Fading && currentInventory == null)
        {
            MakeCurrent(heroInventoryPanel);

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// EnableShop runs after the generic Enable from MakeCurrent to pick the board's shop view;
    /// GoToTownboardStaffPanel differs only in calling EnableStaff.
    /// </summary>
    public void GoToTownboardShopPanel()
    {
        if (!townboardPanel)
        {
            townboardPanel = GetComponentInChildren<TownBoardPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (!Fading && currentInventory == null)
        {
            MakeCurrent(townboardPanel);

            townboardPanel.EnableShop();

            PlayOpenInventorySound();
        }
    }

    public void GoToTownboardStaffPanel()
    {
        if (!townboardPanel)
        {
            townboardPanel = GetComponentInChildren<TownBoardPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (!Fading && currentInventory == null)
        {
            MakeCurrent(townboardPanel);

            townboardPanel.EnableStaff();

            PlayOpenInventorySound();
        }
    }

    public void GoToBlacksmithPanel()
    {
        if (!blacksmithPanel)
        {
            blacksmithPanel = GetComponentInChildren<BlacksmithPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            MakeCurrent(blacksmithPanel);

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Same as GoToWitchEnchantmentPanel except for the mode call after MakeCurrent; neither checks
    /// Fading.
    /// </summary>
    public void GoToWitchPotionsPanel()
    {
        if (!witchPanel)
        {
            witchPanel = GetComponentInChildren<WitchPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            MakeCurrent(witchPanel);

            witchPanel.EnablePotions();

            PlayOpenInventorySound();
        }
    }

    public void GoToWitchEnchantmentPanel()
    {
        if (!witchPanel)
        {
            witchPanel = GetComponentInChildren<WitchPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            MakeCurrent(witchPanel);

            witchPanel.EnableEnchantments();

            PlayOpenInventorySound();
        }
    }

    public void GoToDiagramPanel()
    {
        if (!diagramPanel)
        {
            diagramPanel = GetComponentInChildren<DiagramPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            MakeCurrent(diagramPanel);

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// The only GoTo that replaces an open inventory panel: it disables the current one first and
    /// does not require an empty slot. talkingWithHelper is set before the panel is enabled, and
    /// the open sound plays whenever panels may open.
    /// </summary>
    public void GoToShopResultsPanel(bool isTalkingWithHelper = false)
    {
        if (!shopResultsPanel)
        {
            shopResultsPanel = GetComponentInChildren<ShopResultsPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        DisableCurrentPanel();

        shopResultsPanel.talkingWithHelper = isTalkingWithHelper;

        MakeCurrent(shopResultsPanel);

            PlayOpenInventorySound();
    }

    public void GoToRivalPanel()
    {
        if (!rivalPanel)
        {
            rivalPanel = GetComponentInChildren<RivalPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            MakeCurrent(rivalPanel);

            PlayOpenInventorySound();
        }
    }

    public void GoToHawkerPanel()
    {
        if (!hawkerPanel)
        {
            hawkerPanel = GetComponentInChildren<HawkerPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            MakeCurrent(hawkerPanel);

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Unlike most panels, Init(investment) runs after Enable, so the panel is configured once it
    /// is already enabled. The open sound plays even when no BankerPanel was found.
    /// </summary>
    public void GoToBankerPanel(bool investment)
    {
        if (!bankerPanel)
        {
            bankerPanel = GetComponentInChildren<BankerPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            DisableCurrentPanel();

            if (bankerPanel != null)
            {
                currentInventory = bankerPanel;

                EnablePanel(currentInventory);

                bankerPanel.Init(investment);

                if (inInput)
                {
                    panelChangedDuringInput = true;
                }
            }

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Returns only when both canOpenPanels and canOpenPause are false, so either flag alone allows
    /// pausing. No sound plays, and panelChangedDuringInput is not set.
    /// </summary>
    public void GoToPausePanel()
    {
        if (!pausePanel)
        {
            pausePanel = GetComponentInChildren<PausePanel>();
        }

        if (!canOpenPanels && !canOpenPause)
        {
            return;
        }

        if (currentInventory == null && pausePanel != null)
        {
            currentInventory = pausePanel;

            EnablePanel(currentInventory);
        }
    }

    /// <summary>
    /// canOpenPanels is not consulted here; only Fading, an occupied slot or a missing panel stop
    /// it. SetChest runs before the generic Enable.
    /// </summary>
    public void GoToChestPanel(Chest chest)
    {
        if (!chestPanel)
        {
            chestPanel = GetComponentInChildren<ChestInventoryPanel>();
        }

        if (!Fading && currentInventory == null && chestPanel != null)
        {
            currentInventory = chestPanel;

            chestPanel.SetChest(chest);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// Same flow as GoToChestPanel, with the canOpenPanels gate added and the chest handed over
    /// through the panel's Enable(chest).
    /// </summary>
    public void GoToSalesBox(Chest chest)
    {
        if (!salesBoxPanel)
        {
            salesBoxPanel = GetComponentInChildren<SalesBoxInventoryPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (!Fading && currentInventory == null && salesBoxPanel != null)
        {
            currentInventory = salesBoxPanel;

            salesBoxPanel.Enable(chest);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }

            PlayOpenInventorySound();
        }
    }

    /// <summary>
    /// The dungeon loading overloads skip the canOpenPanels gate and differ only in which Enable
    /// variant prepares the panel before the generic Enable; this one calls DummyEnable.
    /// </summary>
    public void GoToDungeonLoadingPanel()
    {
        if (currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;

            dungeonLoadingPanel.DummyEnable();

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    public void GoToDungeonLoadingPanel(bool toDungeon, GameObject prefab)
    {
        if (currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;

            dungeonLoadingPanel.Enable(toDungeon, prefab);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    public void GoToDungeonLoadingPanel(bool toDungeon, DungeonSaveInfo info, bool isTest = false)
    {
        if (currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;

            dungeonLoadingPanel.Enable(toDungeon, info, isTest);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    /// <summary>
    /// With only toDungeon passed, the defaults give a Golem culture at level 0.
    /// </summary>
    public void GoToDungeonLoadingPanel(bool toDungeon, ItemMaster.Culture culture = ItemMaster.Culture.Golem, int level = 0, bool isTest = false)
    {
        if (currentInventory == null && dungeonLoadingPanel != null)
        {
            currentInventory = dungeonLoadingPanel;

            dungeonLoadingPanel.Enable(toDungeon, culture, level, isTest);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    /// <summary>
    /// Bypasses EnablePanel, so OnPanelChange is not raised and panelChangedDuringInput is not set.
    /// The HUD minimap is hidden while the detail view holds the inventory slot, and revealMap has
    /// the panel reveal the map after it is enabled.
    /// </summary>
    public void GoToMinimapDetailPanel(bool revealMap = false)
    {
        if (!minimapDetailPanel)
        {
            minimapDetailPanel = GetComponentInChildren<MinimapDetailPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            HUDManager.Instance.DisableMinimap();

            currentInventory = minimapDetailPanel;

            minimapDetailPanel.EnableFromGUI();

            if (revealMap)
            {
                minimapDetailPanel.RevealMap();
            }
        }
    }

    /// <summary>
    /// Restores the HUD minimap, then closes the detail panel through DisableCurrentPanel, which
    /// raises OnPanelChange with null. Does nothing unless the detail panel is the current
    /// inventory.
    /// </summary>
    public void DisableMinimapDetailPanel()
    {
        if (!minimapDetailPanel)
        {
            minimapDetailPanel = GetComponentInChildren<MinimapDetailPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == minimapDetailPanel)
        {
            HUDManager.Instance.EnableMinimap();

            DisableCurrentPanel();
        }
    }

    /// <summary>
    /// Both overloads only forward to the welcome scroll, which is not tracked in either slot.
    /// </summary>
    public void HideDungeonWelcomeScrollOnBossDeath(float time)
    {
        dungeonWelcomeScroll.HideDungeonWelcomeScrollOnBossDeath(time);
    }

    public void HideDungeonWelcomeScrollOnBossDeath()
    {
        dungeonWelcomeScroll.HideDungeonWelcomeScrollOnBossDeath();
    }

    public void ShowDungeonWelcomeScroll(ItemMaster.Culture culture, int level, bool isBoss = false)
    {
        dungeonWelcomeScroll.Enable(culture, level, isBoss);
    }

    /// <summary>
    /// overridePanel replaces whatever inventory panel is open, and the previous panel is not
    /// disabled here. Neither canOpenPanels nor Fading is checked.
    /// </summary>
    public void GoToResultsPanel(bool fromEmblem, bool overridePanel = false)
    {
        if (!resultsPanel)
        {
            resultsPanel = GetComponentInChildren<DungeonResultsPanel>();
        }

        if (currentInventory == null || overridePanel)
        {
            currentInventory = resultsPanel;

            resultsPanel.Enable(fromEmblem);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    /// <summary>
    /// Enable(offeringVisitor) runs before the generic Enable; no open sound plays.
    /// </summary>
    public void GoToQuestPanel(QuestVisitor offeringVisitor)
    {
        if (!questPanel)
        {
            questPanel = GetComponentInChildren<QuestPanel>();
        }

        if (!canOpenPanels)
        {
            return;
        }

        if (currentInventory == null)
        {
            currentInventory = questPanel;

            questPanel.Enable(offeringVisitor);

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    /// <summary>
    /// DelayedCall ignores time scale by default, so the delay runs in real time. When it fires it
    /// closes whatever panel is current then, not necessarily the one current now.
    /// </summary>
    public void DisableCurrentPanelAfterTime(float delay)
    {
        DOVirtual.DelayedCall(delay, DisableCurrentPanel);
    }

    /// <summary>
    /// Only disables the panel and notifies listeners. currentInventory stays set until the
    /// per-frame check sees the panel inactive and clears it, so GoTo methods that need an empty
    /// slot still refuse until then.
    /// </summary>
    public void DisableCurrentPanel()
    {
        if (currentInventory != null && currentInventory.IsActive())
        {
            DisablePanel(currentInventory);
        }
    }

    /// <summary>
    /// On regaining focus, puts the EventSystem selection back on the inventory panel's first
    /// selected object. Pop-ups are not considered, and nothing happens if the panel is not an
    /// InventoryPanel.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && currentInventory)
        {
            InventoryPanel inventoryPanel = currentInventory as InventoryPanel;

            if (inventoryPanel && inventoryPanel.firstSelectedGameObject)
                EventSystem.current.SetSelectedGameObject(inventoryPanel.firstSelectedGameObject);
        }
    }

    /// <summary>
    /// Same reselection when the application resumes from pause.
    /// </summary>
    public void OnApplicationPause(bool pause)
    {
        if (!pause && currentInventory)
        {
            InventoryPanel inventoryPanel = currentInventory as InventoryPanel;

            if (inventoryPanel && inventoryPanel.firstSelectedGameObject)
                EventSystem.current.SetSelectedGameObject(inventoryPanel.firstSelectedGameObject);
        }
    }

    /// <summary>
    /// Closes any active inventory panel, then installs panel; a null panel leaves the slot holding
    /// the one just closed.
    /// </summary>
    void MakeCurrent(Panel panel)
    {
        DisableCurrentPanel();

        if (panel != null)
        {
            currentInventory = panel;

            EnablePanel(currentInventory);

            if (inInput)
            {
                panelChangedDuringInput = true;
            }
        }
    }

    /// <summary>
    /// Raises OnPanelChange with currentInventory, not the argument, so callers set the slot before
    /// calling this.
    /// </summary>
    void EnablePanel(Panel panel)
    {
        panel.Enable();

        if (OnPanelChange != null)
            OnPanelChange(currentInventory);
    }

    /// <summary>
    /// Notifies with null whatever panel closes, so listeners learn only that the slot is closing.
    /// </summary>
    void DisablePanel(Panel panel)
    {
        panel.Disable();

        if (OnPanelChange != null)
            OnPanelChange(null);
    }

    /// <summary>
    /// Intensity and duration are read from Constants by name, and the stop is scheduled on an
    /// unscaled timer.
    /// </summary>
    public void ButtonPressedVibration()
    {
        InputManager.ActiveDevice.Vibrate(Constants.GetFloat("buttonPressedVibrationIntensity"));

        DOVirtual.DelayedCall(Constants.GetFloat("buttonPressedVibrationDuration"), StopButtonPressedVibration);
    }

    /// <summary>
    /// An intensity of 0 stops vibration on the active device.
    /// </summary>
    public void StopButtonPressedVibration()
    {
        InputManager.ActiveDevice.Vibrate(0);
    }

    /// <summary>
    /// No handle to the sound is kept, so it cannot be stopped from here.
    /// </summary>
    public void PlayOpenInventorySound()
    {
        MasterAudio.PlaySoundAndForget("gui_inventory_open");
    }

    public void LoadCanvas()
    {
    }

    /// <summary>
    /// Returns a new clone under the template's parent; the caller is responsible for destroying
    /// it.
    /// </summary>
    public ParticleSystem GetEffectTooltipParticle()
    {
        return Instantiate(itemEffectTooltipParticles, itemEffectTooltipParticles.transform.parent);
    }
}
