/*
 * Shows a speech-bubble dialog on the GUI foreground. ShowDialog stores the text and speed and,
 * after an optional delay, wraps and colors the text, resizes the background to fit, then types
 * the text out. HideDialog cancels any pending show, fades the text and the whole group out, and
 * afterwards shrinks the background. The flip properties mirror the layout along one axis and
 * scale the first child to match. Most tweens run on unscaled time, so the dialog keeps animating
 * while the game is paused.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using EvsaLin;
using DG.Tweening;

public class TutorialDialog : MonoBehaviour
{
	public RichTextColorTable colorTable = null;

	Text _dialogText = null;
	CanvasGroup _dialogTextCanvas = null;
	RectTransform _dialogBackgroundRect = null;

	/// <summary>
	/// Holds either the delayed show or the hide fade, so each of ShowDialog and HideDialog can
	/// cancel whatever the other left running.
	/// </summary>
	Tween _tweenShow = null;

	string _textToShow = null;
	float _speed = 0;

	bool _flippedH = false;
	bool _flippedV = false;

	public bool IsFlippedHorizontal
	{
		get
		{
			return _flippedH;
		}

		set
		{
			// The setter flips only when the value differs, because FlipHorizontally toggles the
			// state rather than setting it.
			if(_flippedH != value)
			{
				FlipHorizontally();
			}
		}
	}

	public bool IsFlippedVertical
	{
		get
		{
			return _flippedV;
		}

		set
		{
			if(_flippedV != value)
			{
				FlipVertically();
			}
		}
	}

	private void Awake()
	{
		transform.SetParent(GUIManager.Instance.dynamicForeground);

		_dialogText = GetComponentInChildren<Text>();
		_dialogTextCanvas = _dialogText.GetComponent<CanvasGroup>();
		// The background is expected to be the second child; the first child is the one the flip
		// methods scale.
		_dialogBackgroundRect = transform.GetChild(1).gameObject.GetRectTransform();
		
	}

	public void ShowDialog(string text, float delay, float speed = 24)
	{
		if(_tweenShow != null)
		{
			_tweenShow.Kill();
		}

		_tweenShow = null;

		_textToShow = text;
        _speed = speed;
        transform.localScale = Vector3.one;

        if (delay > 0)
        {
			_tweenShow = DOVirtual.DelayedCall(delay,()=>
			{
				InternalShowDialog();
            },true);
		}
		else
		{
			InternalShowDialog();
		}
	}

	public void FlipHorizontally()
	{
		_flippedH = !_flippedH;

		RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform,0,false,false);
		RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect,0,false,false);
		// Each flipped axis gets a scale of -1; for example, flipped horizontally only gives (-1,
		// 1).
		transform.GetChild(0).localScale = new Vector3(_flippedH == false ? 1 : -1,_flippedV == false ? 1 : -1);
	}

	public void FlipVertically()
	{
		_flippedV = !_flippedV;

		RectTransformUtility.FlipLayoutOnAxis(transform as RectTransform,1,false,false);
		RectTransformUtility.FlipLayoutOnAxis(_dialogBackgroundRect,1,false,false);
		transform.GetChild(0).localScale = new Vector3(_flippedH == false ? 1 : -1,_flippedV == false ? 1 : -1);
	}

	void InternalShowDialog()
	{
		gameObject.SetActive(true);

		gameObject.GetComponent<CanvasGroup>().alpha = 1;

		// The text is wrapped at 25 before coloring and unescaping, so markup added later does not
		// count toward line length.
		_textToShow = string.Join("\n", _textToShow.SplitLines(25));

		if(colorTable)
		{
			_textToShow = colorTable.CheckTable(_textToShow);
		}

		_textToShow = Regex.Unescape(_textToShow);

		_dialogText.text = _textToShow;

		// Rebuilding the layout makes preferredWidth and preferredHeight reflect the new text
		// before they are measured.
		LayoutRebuilder.ForceRebuildLayoutImmediate(_dialogText.rectTransform);

		Vector2 size;
		// Adds 13+15 of horizontal and 13+13 of vertical padding; for example, 200x40 of text
		// gives a 228x66 background, reached over 0.2 s.
		size.x = _dialogText.preferredWidth +  13 + 15;
		size.y = _dialogText.preferredHeight + 13 + 13;
		_dialogBackgroundRect.DOSizeDelta(size,0.2f,false).OnComplete(() => {
            _dialogText.enabled = true;
        }).SetUpdate(true);
		// The text fades in only after the 0.2 s resize has finished.
		_dialogTextCanvas.DOFade(1,0.1f).SetDelay(0.2f).SetUpdate(true);

		// The text is cleared after measuring, so DOText types it from empty; the full string was
		// needed only to size the background.
		_dialogText.text = string.Empty;

		_dialogText.DOKill(false);
		// Killing any earlier typing tween first keeps two from writing at once; the speed-based
		// DOText treats _speed (24 by default) as characters per second.
		_dialogText.DOText(_textToShow,_speed,true,ScrambleMode.None).SetEase(Ease.Linear).SetSpeedBased(true).SetUpdate(true);
	}

	public void HideDialog(Action callback = null)
	{
		if(_tweenShow != null)
		{
			_tweenShow.Kill();
		}

		_tweenShow = null;

		_dialogTextCanvas.DOFade(0,0.1f);

		_dialogText.DOKill(false);

		var _group = gameObject.GetComponent<CanvasGroup>();

		// Without a CanvasGroup no fade runs, and the callback is never called.
		if(_group)
		{
			_tweenShow = _group.DOFade(0,0.2f).OnComplete(()=>
			{
				if(callback != null)
				{
					callback();
				}

				// Resets the background to 32x32, so the next show grows from a small bubble.
				_dialogBackgroundRect.sizeDelta = Vector2.one * 32;
			}).SetDelay(0.1f).SetUpdate(true);
		}
	}
}
