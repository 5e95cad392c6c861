/*
 * Plays a platform-specific series of video prefabs one after another on a stretched RawImage
 * child, and raises OnSequenceFinished after the last one. Init runs once, on the first call to
 * Prepare, Play or PlayNextVideo; it picks a VideoPlatform and builds the Current image. Play
 * calls PlayNextVideo, which replaces the previous player object with a new instance of the next
 * prefab. Each player's loopPointReached then calls PlayNextVideo again. Each new player takes the
 * camera that SetCamera last stored.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EvsaLin.Platforms;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class VideoSequence : MonoBehaviour
{
	[Serializable]
	public class VideoPlatform
	{
		public List<string> videoAssets;

		public List<GameObject> videoAssetPrefabs;

		public int AllocatedWidth;

		public int AllocatedHeight;
	}

	private Action _sequnceFinished;

	public UnityEngine.Audio.AudioMixerGroup mixer;

	private List<string> videoAssets;

	private int videoWitdh;

	private int videoHeight;

	private VideoPlatform videoPlatform;

	public VideoPlatform SteamVideos;

	public VideoPlatform DRMFreeVideos;

	public VideoPlatform PS4Videos;

	public VideoPlatform UniversalAppVideos;

	public VideoPlatform XboxVideos;

	public VideoPlatform NintendoSwitch1080Videos;

	public VideoPlatform NintendoSwitch720Videos;

	private VideoPlayer _current;

	private GameObject _lastVideoPlayerGameObject;

	private Camera _camera;

	private RawImage _currentImage;

	private Sprite _currentSprite;

	public bool isPlaying;

	private bool _init;

	private int _index;

	public event Action OnSequenceFinished
	{
		add
		{
			Action action = _sequnceFinished;
			Action action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref _sequnceFinished, (Action)System.Delegate.Combine(action2, value), action);
			}
			while ((object)action != action2);
		}
		remove
		{
			Action action = _sequnceFinished;
			Action action2;
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref _sequnceFinished, (Action)System.Delegate.Remove(action2, value), action);
			}
			while ((object)action != action2);
		}
	}

	public void Reset()
	{
	}

	public void Init()
	{
		if (_init)
		{
			return;
		}
		SupportedPlatforms currentPlatform = Platform.CurrentPlatform;
		// Platforms not listed fall back to the Steam set. On Switch the set follows the screen
		// height, 1080 or 720; any other height leaves videoPlatform unchanged.
		switch (currentPlatform)
		{
		default:
			videoPlatform = SteamVideos;
			break;
		case SupportedPlatforms.STEAM:
			videoPlatform = SteamVideos;
			break;
		case SupportedPlatforms.DRM_FREE:
			videoPlatform = DRMFreeVideos;
			break;
		case SupportedPlatforms.PS4:
			videoPlatform = PS4Videos;
			break;
		case SupportedPlatforms.UNIVERSAL_APP:
			videoPlatform = UniversalAppVideos;
			break;
		case SupportedPlatforms.XBOX:
			videoPlatform = XboxVideos;
			break;
		case SupportedPlatforms.SWITCH:
		{
			Resolution currentResolution = Screen.currentResolution;
			int height = currentResolution.height;
			if (height != 1080)
			{
				currentResolution = Screen.currentResolution;
				if (currentResolution.height == 720)
				{
					videoPlatform = NintendoSwitch720Videos;
				}
			}
			else
			{
				videoPlatform = NintendoSwitch1080Videos;
			}
			break;
		}
		}
		videoHeight = videoPlatform.AllocatedHeight;
		videoWitdh = videoPlatform.AllocatedWidth;
		_init = true;
		// The 0 to 1 anchors stretch the image over this object. DOFade makes it transparent over
		// 0.2 seconds, and the started handler fades it back in.
		_currentImage = Extensions.AddChild(base.gameObject, "Current", changeLayer: false, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
		_currentImage.rectTransform.anchorMin = new Vector2(0f, 0f);
		_currentImage.rectTransform.anchorMax = new Vector2(1f, 1f);
		_currentImage.rectTransform.anchoredPosition = new Vector2(0f, 0f);
		_currentImage.rectTransform.sizeDelta = new Vector2(1f, 1f);
		_currentImage.rectTransform.localScale = new Vector2(1f, 1f);
		_currentImage.DOFade(0f, 0.2f);
		// Takes the absolute difference of the screen and video height-to-width ratios and turns
		// it into a negative height inset. Example: a 1920x1200 screen and a 1920x1080 video give
		// 0.625 - 0.5625 = 0.0625, and 0.0625 × 2 × 1200 = 150, so the image is 150 units shorter
		// than this object. Matching ratios give 0 and full size.
		float num = (float)Screen.height / (float)Screen.width - (float)videoPlatform.AllocatedHeight / (float)videoPlatform.AllocatedWidth;
		if (num < 0f)
		{
			num *= -1f;
		}
		_currentImage.rectTransform.sizeDelta = new Vector2(0f, 0f - (num * 2f * (float)Screen.height));
	}

	public void SetCamera(Camera camera)
	{
		_camera = camera;
	}

	public void Prepare()
	{
		if (!_init)
		{
			Init();
		}
	}

	public void Play()
	{
		if (!_init)
		{
			Init();
		}
		Debug.Log("Play");
		isPlaying = true;
		// Starting at -1 lets the increment in PlayNextVideo land on index 0.
		_index = -1;
		PlayNextVideo();
	}

	private void VideoPlayer_LoopPointReached(VideoPlayer source)
	{
		Debug.LogFormat("VideoSequence.VideoPlayer_LoopPointReached - Texture: {0}", (!_current.texture) ? "NULL" : _current.texture.name);
		_current.loopPointReached -= VideoPlayer_LoopPointReached;
		PlayNextVideo();
	}

	private void Prepare(int index)
	{
		GameObject gameObject = UnityEngine.Object.Instantiate(videoPlatform.videoAssetPrefabs[index], base.transform);
		_current = gameObject.GetComponent<VideoPlayer>();
	}

	private void PlayNextVideo()
	{
		if (!_init)
		{
			Init();
		}
		Debug.Log("PlayNextVideo");
		_index++;
		// Past the last prefab, or at once for an empty list, the sequence ends: isPlaying goes
		// false and subscribers are told. Before the next player is created, the previous player
		// object is destroyed.
		if (_index < videoPlatform.videoAssetPrefabs.Count)
		{
			if ((bool)_lastVideoPlayerGameObject)
			{
				UnityEngine.Object.Destroy(_lastVideoPlayerGameObject);
			}
			Prepare(_index);
			_lastVideoPlayerGameObject = _current.gameObject;
			_current.targetCamera = _camera;
			_current.errorReceived += delegate(VideoPlayer source, string message)
			{
				Debug.LogFormat("VideoSequence.PlayNextVideo - {0} Error: {1}", _current.name, message);
			};
			_current.started += delegate
			{
				// The image is faded in and given the texture only if the player has produced one.
				if ((bool)_current.texture)
				{
					_currentImage.DOFade(1f, 0.2f);
					_currentImage.texture = _current.texture;
				}
			};
			// Chains playback: the end of each clip fades the image out and starts the next
			// prefab.
			_current.loopPointReached += delegate
			{
				_currentImage.DOFade(0f, 0.2f);
				PlayNextVideo();
			};
			_current.Play();
		}
		else
		{
			isPlaying = false;
			if (_sequnceFinished != null)
			{
				_sequnceFinished();
			}
			Debug.Log("VideoSequence.PlayNextVideo - Sequence Finished");
		}
	}

	/// <summary>
	/// Joins streamingAssetsPath, the directory separator and relativePath, then adds .mp4. For
	/// example, intro gives streamingAssetsPath/intro.mp4 where the separator is a slash.
	/// </summary>
	public string GetFullPathOfVideo(string relativePath)
	{
		string result = string.Empty;
		string text = "{0}{1}{2}.mp4";
		string streamingAssetsPath = Application.streamingAssetsPath;
		char directorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
		result = string.Format(text, streamingAssetsPath, directorySeparatorChar.ToString(), relativePath);
		Debug.Log(result);
		return result;
	}

	/// <summary>
	/// Stops the current player and advances as if it had ended. Before Init it does nothing.
	/// </summary>
	public void SkipCurrent()
	{
		if (_init)
		{
			Debug.Log("Skip");
			_current.Stop();
			PlayNextVideo();
		}
	}
}
