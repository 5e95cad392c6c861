/*
 * Plays the intro cutscene. StartScene builds the GUI, and 1.5 s later Scene01 splits a localized
 * text into segments and starts loading sprite animations. Each PlayNextScene call shows one text
 * segment and plays one animation on the background with timed fades, then waits for its duration
 * and for the next animation's load before calling itself again. After the last segment, Scene02
 * shows a pulsing continue prompt and ends the scene on an Action1 press. _currentScene indexes
 * both sceneAnimations and _tokens, so the two lists are expected to line up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin;
using EvsaLin.Languages.I2;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class TutorialScene0 : TutorialScene
{
	public GameObject GUIPrefab = null;
	public GameObject TextPrefab = null;

	public List<IntroSceneAnimation> sceneAnimations = null;

	public Text text = null;
	public Text centerText = null;

	public List<Sprite> introSprites = null;

	GameObject GUIInstance = null;
	Image fade = null;
	Image background = null;
	Image textImage = null;
	CanvasGroup containerGroup = null;
	CanvasGroup continueGroup = null;

	List<string> _tokens = null;
	int _currentScene = 0;

	/// <summary>
	/// Editor context-menu helper that puts an empty entry at the front of sceneAnimations.
	/// </summary>
	[ContextMenu("Insert")]
	private void Insert()
	{
		sceneAnimations.Insert(0,new IntroSceneAnimation());
	}

	/// <summary>
	/// Timing for one segment, in seconds: text and image fade in after textDelay and imageDelay
	/// and fade out near duration, which also decides when the next segment starts.
	/// animationDuration goes to a speed-based sprite tween.
	/// </summary>
	[Serializable]
	public class IntroSceneAnimation
	{
		public SpriteAnimationData animationData = null;
		public bool isLoop = false;
		public bool isCenterText = false;
		public float textDelay = 0;
		public float imageDelay = 0;
		public float animationDelay = 0;
		public float animationDuration = 0;
		public float duration = 0;
		/// <summary>
		/// Set by LoadAnimation; WaitUntilAnimationIsLoaded polls this flag every frame.
		/// </summary>
		public bool animationLoaded = false;
	}

	public override void StartScene()
	{
		HUDManager.Instance.HideAll();

		AmbientSoundManager.PlayDungeonEntranceAmbient(false);

		GUIInstance = Instantiate(GUIPrefab) as GameObject;
		Canvas canvas = GUIInstance.GetComponent<Canvas>();
		canvas.worldCamera = CameraManager.Instance._GUICamera;

		CameraManager.Instance.TeleportCameraToPoint(Vector2.zero,true);

		// The GUI prefab is laid out by position: child 1 is the container, child 2 the background
		// image and child 3 the continue prompt.
		continueGroup = GUIInstance.transform.GetChild(3).GetComponent<CanvasGroup>();
		background = GUIInstance.transform.GetChild(2).GetComponent<Image>();

		// The call runs later on unscaled time, after the loop below has already found the texts.
		DOVirtual.DelayedCall(1.5f,() =>
		{
			Scene01();
		},true);

		// The texts are found by object name; textImage, the Image on LowerText's parent, fades
		// together with either text.
		Text[] _texts = GUIInstance.GetComponentsInChildren<Text>();
		foreach (var item in _texts)
		{
			if(item.gameObject.name == "CenterText")
			{
				centerText = item;
			}

			if(item.gameObject.name == "LowerText")
			{
				text = item;
			}
		}
		textImage = text.transform.parent.GetComponent<Image>();
	}

	void Scene01()
	{
		// Demo mode forces English before the text is fetched.
		if(Constants.GetBool("demoModeEnabled"))
		{
			I2.Loc.LocalizationManager.CurrentLanguageCode = "en-US";
		}

		string str = Localization.Get("TUTORIAL/INTRODUCTION_SCENE_0");

		// "(nl)" becomes a line break inside a segment, and "(n)" separates segments; for example,
		// "A(nl)B(n)C" gives the segments "A\nB" and "C".
		str = str.Replace("(nl)","\n");

		_tokens = new List<string>(str.Split(
			new[] { "(n)" },
			StringSplitOptions.None
		));

		Transform container = GUIInstance.transform.GetChild(1);
		containerGroup = container.GetComponent<CanvasGroup>();

		background.sprite = introSprites[0];
		// A zero-length fade hides both texts at once.
		centerText.DOFade(0, 0.0f);
		text.DOFade(0, 0.0f);

		PlaylistManager.Instance.mainMenuPlaylistController.StopPlaylist(false);

		if(HeroMerchant.Instance)
		{
			HeroMerchant.Instance.canUseEmblem = false;
			HeroMerchant.Instance.heroMerchantController.DisableMoveInput();
			HeroMerchant.Instance.heroMerchantController.ForbidMovement();
			HeroMerchant.Instance.heroMerchantController.DisableAttackInput();
		}

		// Starts loading the first two animations; the intro waits only for animation 1 to report
		// loaded.
		StartCoroutine(LoadAnimation(0));
		StartCoroutine(LoadAnimation(1));

		StartCoroutine(WaitUntilAnimationIsLoaded(1,() =>
		{
				// The main menu is unloaded and the loading panel closed only once the animations
				// are ready; showHUDSOnDisable is off just around DisableCurrentPanel, so closing
				// the panel does not show the HUDs.
				GameManager.Instance.UnloadMainMenuScene();

				GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = false;
				GUIManager.Instance.DisableCurrentPanel();
				GUIManager.Instance.dungeonLoadingPanel.showHUDSOnDisable = true;

				PlayNextScene();
		}));
	}

	IEnumerator WaitUntilAnimationIsLoaded(int scene, Action callback)
	{
		while(!sceneAnimations[scene].animationLoaded)
		{
			yield return null;
		}

		if(callback != null)
		{
			callback();
		}
	}

	IEnumerator LoadAnimation(int i)
	{
		// The path is TutorialScene0/Scene plus the index; a missing asset leaves animationData
		// null but still sets the flag.
		ResourceRequest req = Resources.LoadAsync<SpriteAnimationData>("TutorialScene0/Scene" + i);
		yield return req;

		sceneAnimations[i].animationData = req.asset as SpriteAnimationData;
		sceneAnimations[i].animationLoaded = true;
	}

	/// <summary>
	/// Loads every entry in turn, each load waiting for the one before it.
	/// </summary>
	IEnumerator LoadAnimations()
	{
		for(int i = 0; i < sceneAnimations.Count; i ++)
		{
			yield return StartCoroutine(LoadAnimation(i));
		}
	}

	void PlayNextScene()
	{
		// The index is captured before _currentScene is incremented below, so the fades and
		// closures use this segment's data.
		int _localScene = _currentScene;

		// The intro music starts with segment 1, not with segment 0.
		if(_localScene == 1)
		{
			PlaylistManager.Instance.introPlaylistController.StartPlaylist("IntroPlaylist");
			PlaylistManager.Instance.introPlaylistController.FadeToVolume(1f,0);
		}

		IntroSceneAnimation _localAnimData = sceneAnimations[_localScene];
		Text currentText = _localAnimData.isCenterText ? centerText : text;

		string _currentTextDialog = _tokens[_localScene];
		// Literal backslash-n sequences are removed, while real line breaks made from "(nl)"
		// remain.
		_currentTextDialog = _currentTextDialog?.Replace("\\n",string.Empty);

		// The text changes 0.5 s in, on unscaled time, while its fade-in starts at textDelay.
		DOVirtual.DelayedCall(0.5f,() =>
		{
			currentText.text = _currentTextDialog;
		},true);
		currentText.DOFade(1, 1).SetDelay(_localAnimData.textDelay);
		textImage.DOFade(1,0.8f).SetDelay(_localAnimData.textDelay);
		// With a duration of 6, the text fades out from 5.5 to 6.5, the text box from 5.2 to 6.0
		// and the background from 5.4 to 6.0.
		currentText.DOFade(0, 1).SetDelay(_localAnimData.duration-0.5f);
		textImage.DOFade(0, 0.8f).SetDelay(_localAnimData.duration - 0.8f);

		Tweener animation;

		animation = background.DOSprite(_localAnimData.animationData.sprites, _localAnimData.animationDuration).SetSpeedBased(true).SetDelay(_localAnimData.imageDelay);

		if(_localAnimData.isLoop)
		{
			// -1 loops forever; the background fade-out's OnComplete pauses the animation.
			animation.SetLoops(-1);
		}

		background.DOFade(1,0.8f).SetDelay(_localAnimData.imageDelay);
		background.DOFade(0,0.6f).SetDelay(_localAnimData.duration-0.6f).SetEase(Ease.OutExpo).OnComplete(()=>
		{
			animation.Pause();
		});

		// Increase scene
		_currentScene++;

		// After the last segment, Scene02 runs once that segment's duration has passed; otherwise
		// the next segment starts only after both the duration has passed and its animation has
		// loaded.
		if(_currentScene >= sceneAnimations.Count)
		{
			DOVirtual.DelayedCall(_localAnimData.duration,Scene02);
		}
		else
		{
			Resources.UnloadAsset(sceneAnimations[_currentScene-1].animationData);

			StartCoroutine(LoadAnimation(_currentScene));
			DOVirtual.DelayedCall(_localAnimData.duration, () =>
			{
				// _currentScene is read when the delay fires, and by then it already holds the
				// incremented value, for example 2 after segment 1.
				StartCoroutine(WaitUntilAnimationIsLoaded(_currentScene,PlayNextScene));
			},true);
		}
	}

	void Scene01Old()
	{
		string str = Localization.Get("TUTORIAL/INTRODUCTION_SCENE_0");

		str = str.Replace("(nl)","\n");

		List<string> _texts = new List<string>(str.Split(
			new[] { '\n' }, 
			StringSplitOptions.None
		));

		Transform container = GUIInstance.transform.GetChild(1);
		containerGroup = container.GetComponent<CanvasGroup>();

		float fadeDelay = 2.5f;
		float nextDelay = 2f;
		float waitTime = 1.5f;

		Color invisible = new Color(1,1,1,0);

		for(int i = 0; i < _texts.Count; i ++)
		{
			string text = _texts[i];
			GameObject _textGO = Instantiate(TextPrefab,container) as GameObject;
			Text textComponent = _textGO.GetComponent<Text>();

			textComponent.rectTransform.localScale = Vector2.one;

			text = text.Replace("\\n",string.Empty);

			textComponent.text = text;
			textComponent.color = invisible;

			textComponent.DOFade(1,fadeDelay).SetDelay(nextDelay);

			nextDelay = nextDelay + fadeDelay + waitTime;
		}

		DOVirtual.DelayedCall(nextDelay+1,Scene02);
	}

	void Scene02()
	{
		// Yoyo loops fade the prompt in and out without end.
		continueGroup.DOFade(1,1.5f).SetLoops(-1,LoopType.Yoyo).SetEase(Ease.OutExpo);

		HUDManager.Instance.HideAll();

		// The lambda fades out the text box, container and prompt, plays a click and calls
		// EndScene, so TutorialManager can move on.
		TutorialChecker.Create<KeyPressedChecker>(gameObject,() =>
		{
			// Go to next scene
			textImage.DOFade(0,1);

			containerGroup.DOFade(0,0.5f);
			continueGroup.DOFade(0,0.5f);

			MasterAudio.PlaySound("gui_press_button");

			EndScene();
		}).Init(GUIManager.Instance.input.Action1);
	}

	public override void InterruptScene()
	{
	}

	protected override void EndScene()
	{
		base.EndScene();
	}

	/// <summary>
	/// Only the GUI instance is destroyed here; when a scene ends, TutorialManager destroys the
	/// scene object itself after Dispose.
	/// </summary>
	public override void Dispose()
	{
		Destroy(GUIInstance);
	}
}
