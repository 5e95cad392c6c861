/*
 * Runs the tutorial as a chain of scene prefabs loaded by index from Tutorial/Scenes/SceneN.
 * Start(n) loads and starts one scene; when it ends, PlayNextScene reports it, disposes and
 * destroys it, and advances. The next scene comes from a prefab that PreloadNextScene already
 * fetched, or is otherwise loaded on demand. After SCENE_COUNT scenes the manager raises
 * OnTutorialFinished and destroys itself. Exiting to the main menu interrupts and disposes the
 * current scene.
 */
using System;
using UnityEngine;
using EvsaLin;
using EvsaLin.Resources;

public class TutorialManager : MonoBehaviour
{
	public static Action<int> OnTutorialSceneFinished;
	public static Action OnTutorialFinished;

	public const int SCENE_COUNT = 4;

	int _current = 0;
	TutorialScene _currentScene = null;
	GameObject _nextScenePrefab = null;

	public bool canAttack = false;

	void Start()
	{
		GameManager.Instance.OnExitToMainMenu += InterruptTutorial;
	}

	void InterruptTutorial()
	{
		if(_currentScene)
		{
			_currentScene.InterruptScene();
			_currentScene.Dispose();
		}

		Destroy(gameObject);
	}

	void OnDestroy()
	{
		GameManager.Instance.OnExitToMainMenu -= InterruptTutorial;

		if(_currentScene)
		{
			_currentScene.InterruptScene();
			_currentScene.Dispose();
		}
	}

	/// <summary>
	/// This overload is not Unity's Start message and must be called with a scene index; _current
	/// changes only if the prefab loads.
	/// </summary>
	public void Start(int scene)
	{
		StartCoroutine(ResourceController.LoadResourceAsync<GameObject>("Tutorial/Scenes/Scene" + scene,(GameObject scenePrefab) =>
		{
			if(!scenePrefab)
			{
				return;
			}

			_currentScene = Instantiate(scenePrefab).GetComponent<TutorialScene>();
			_currentScene.StartScene();
			_currentScene.OnSceneEnd += PlayNextScene;
			_current = scene;
		}));
	}

	void PlayNextScene()
	{
		if(OnTutorialSceneFinished != null)
		{
			OnTutorialSceneFinished(_current);
		}

		_currentScene.Dispose();

		Destroy(_currentScene.gameObject);

		_current++;

		// Starting at 0, scenes 0 to 3 run; ending scene 3 makes _current 4, which finishes the
		// tutorial.
		if(_current >= SCENE_COUNT)
		{
			if(OnTutorialFinished != null)
			{
				OnTutorialFinished();
			}

			Destroy(gameObject);

			return;
		}

		if(_nextScenePrefab)
		{
			_currentScene = Instantiate(_nextScenePrefab).GetComponent<TutorialScene>();
			_currentScene.StartScene();
			_currentScene.OnSceneEnd += PlayNextScene;
			_nextScenePrefab = null;
		}
		else
		{
			Start(_current);
		}
	}

	public void PreloadNextScene()
	{
		ThreadPriority _prev = Application.backgroundLoadingPriority;
		Application.backgroundLoadingPriority = ThreadPriority.Low;
		int next = _current + 1;

		StartCoroutine(ResourceController.LoadResourceAsync<GameObject>("Tutorial/Scenes/Scene" + (_current + 1),(GameObject scenePrefab) =>
		{
			// The loading priority is restored before any early return.
			Application.backgroundLoadingPriority = _prev;

			// A result is dropped if the tutorial moved on during the load; for example, a preload
			// started at _current 1 is ignored once _current is 2.
			if(!scenePrefab || next != _current + 1)
			{
				return;
			}

			_nextScenePrefab = scenePrefab;
		}));
	}
}
