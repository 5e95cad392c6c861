using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script lang para sa pang-play ng trail animation na may gradient color para salita salin na rin mga circle.
/// </summary>
public class DungeonTrailGizmo : MonoBehaviour
{
    [Header("DungeonTrailGizmo")]
    /// <summary>
    /// Main gradient image
    /// </summary>
    public Image imageProgress;

    /// <summary>
    /// Ito ang mga Sprite Object na dapat lumabas
    /// </summary>
    public List<Transform> transformCircles;

    /// <summary>
    /// Sequence holder
    /// </summary>
    Sequence _firstSeq;
    Sequence _secondSeq;
    Sequence _thirdSeq;
    Sequence _bossSeq;

    /// <summary>
    /// Tween parameters na ginagamit ng bawat sequence
    /// </summary>
    TweenParams _tweenParams;

    /// <summary>
    /// gizmo store
    /// </summary>
    Image _imageFirstHalfCircle;
    Image _imageFirstFullCircle;
    Image _imageSecondHalfCircle;
    Image _imageSecondFullCircle;
    Image _imageThirdHalfCircle;
    Image _imageThirdFullCircle;

    /// <summary>
    /// Ang sequence na kasalukuyang tumatakbo
    /// </summary>
    Sequence _playingSequence;

    /// <summary>
    /// This is the sequence most recently built by UpdateProgress, so callers can wait on it or
    /// kill it.
    /// </summary>
    public Sequence PlayingSequence
    {
        get
        {
            return _playingSequence;
        }
    }

    /// <summary>
    /// Simple testing para sa level details at pag babago ng prograss ng animation.
    /// </summary>
    [Header("Test")]
    public bool testImmediate;

    /// <summary>
    /// The progress levels, each mapped to one trail animation in UpdateProgress.
    /// </summary>
    public enum Progress
    {
        FirstLevel,
        SecondLevel,
        ThirdLevel,
        Boss,
    }

    void Awake()
    {
    }

    /// <summary>
    /// Pang-update ng animation base sa Progress; kina-clear muna ang dating progress bago mag-play.
    /// </summary>
    /// <param name="progress"></param>
    public void UpdateProgress(Progress progress, bool immediate = false)
    {
        // Every level rebuilds the trail from empty rather than resuming, so earlier segments
        // replay from zero each time.
        ClearProgress();
        switch (progress)
        {
            case Progress.FirstLevel:
                PlayFirstLevelAnims(immediate);
                break;
            case Progress.SecondLevel:
                PlaySecondLevelAnims(immediate);
                break;
            case Progress.ThirdLevel:
                PlayThirdLevelAnims(immediate);
                break;
            case Progress.Boss:
                PlayBossLevelAnims(immediate);
                break;
        }
    }

    /// <summary>
    /// Pang-setup ng tween parameters at pang-cache ng mga circle image.
    /// </summary>
    public void Init()
    {
        // Independent update lets the trail keep animating while Time.timeScale is zero, for
        // example when the game is paused behind the entry screen.
        _tweenParams = new TweenParams()
            .SetEase(Ease.Linear)
            .SetUpdate(isIndependentUpdate: true);

        // transformCircles needs at least three entries, each with children named exactly "Image -
        // HalfCircle" and "Image - FullCircle". Otherwise Find returns null and GetComponent
        // throws.
        _imageFirstHalfCircle = transformCircles[0].Find("Image - HalfCircle").GetComponent<Image>();
        _imageFirstFullCircle = transformCircles[0].Find("Image - FullCircle").GetComponent<Image>();
        _imageSecondHalfCircle = transformCircles[1].Find("Image - HalfCircle").GetComponent<Image>();
        _imageSecondFullCircle = transformCircles[1].Find("Image - FullCircle").GetComponent<Image>();
        _imageThirdHalfCircle = transformCircles[2].Find("Image - HalfCircle").GetComponent<Image>();
        _imageThirdFullCircle = transformCircles[2].Find("Image - FullCircle").GetComponent<Image>();

        // ClearProgress writes to the cached circle images, so it has to run after they are looked
        // up.
        ClearProgress();
    }

    /// <summary>
    /// Animation lang na para ito sa pag-play lang circle sa tabi ng gradient transform.
    /// </summary>
    private void PlayFirstLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);

        // The first level only fades in the first half circle. The gradient fill stays at 0.
        _playingSequence.Insert(0, _imageFirstHalfCircle.DOFade(1, 0.1f));

        // Complete jumps straight to the end state, so nothing is seen animating.
        if (immediate)
            _playingSequence.Complete();
    }

    private void PlaySecondLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);

        float totalDuration0 = 0;

        _playingSequence.Insert(totalDuration0, _imageFirstFullCircle.DOFade(1, 0.1f)); // finish FIRST

        // The first full circle and the first fill segment start together. The fill reaches 0.33
        // over 1 second.
        _playingSequence.Insert(totalDuration0, imageProgress.DOFillAmount(0.33f, 1));

        // The insertion time moves forward by the 1 second fill length, so the next circle appears
        // once this segment has filled. Here the second half circle starts at t=1.
        totalDuration0++;

        _playingSequence.Insert(totalDuration0, _imageSecondHalfCircle.DOFade(1, 0.1f));

        if (immediate)
            _playingSequence.Complete();
    }

    private void PlayThirdLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);

        float totalDuration0 = 0;

        _playingSequence.Insert(totalDuration0, _imageFirstFullCircle.DOFade(1, 0.1f)); // finish FIRST

        _playingSequence.Insert(totalDuration0, imageProgress.DOFillAmount(0.33f, 1));

        totalDuration0++;

        _playingSequence.Insert(totalDuration0, _imageSecondFullCircle.DOFade(1, 0.1f));

        // The fill goes from 0.33 to 0.66 between t=1 and t=2. The third half circle then starts
        // at t=2.
        _playingSequence.Insert(totalDuration0, imageProgress.DOFillAmount(0.66f, 1));

        totalDuration0++;

        _playingSequence.Insert(totalDuration0, _imageThirdHalfCircle.DOFade(1, 0.1f));

        if (immediate)
            _playingSequence.Complete();
    }

    private void PlayBossLevelAnims(bool immediate)
    {
        _playingSequence = DOTween.Sequence().SetAs(_tweenParams);

        float totalDuration0 = 0;

        _playingSequence.Insert(totalDuration0, _imageFirstFullCircle.DOFade(1, 0.1f)); // finish FIRST

        _playingSequence.Insert(totalDuration0, imageProgress.DOFillAmount(0.33f, 1));

        totalDuration0++;

        _playingSequence.Insert(totalDuration0, _imageSecondFullCircle.DOFade(1, 0.1f));

        _playingSequence.Insert(totalDuration0, imageProgress.DOFillAmount(0.66f, 1));

        totalDuration0++;

        _playingSequence.Insert(totalDuration0, _imageThirdFullCircle.DOFade(1, 0.1f));

        // The boss trail ends full (fill 1) at t=3 with all three full circles shown. No half
        // circle appears at this level.
        _playingSequence.Insert(totalDuration0, imageProgress.DOFillAmount(1, 1));

        if (immediate)
            _playingSequence.Complete();
    }

    /// <summary>
    /// Pang-clear ng mga changes cause by animation: walang laman ang gradient at transparent ang lahat ng circle.
    /// </summary>
    public void ClearProgress()
    {
        imageProgress.fillAmount = 0;

        // The circles are reset to transparent white. DOFade raises only alpha, so they reappear
        // with their sprite colours untinted.
        Color emptyColor = new Color32(255, 255, 255, 0);

        _imageFirstFullCircle.color = emptyColor;
        _imageFirstHalfCircle.color = emptyColor;
        _imageSecondFullCircle.color = emptyColor;
        _imageSecondHalfCircle.color = emptyColor;
        _imageThirdFullCircle.color = emptyColor;
        _imageThirdHalfCircle.color = emptyColor;

        _firstSeq.Rewind();
        _secondSeq.Rewind();
        _thirdSeq.Rewind();
        _bossSeq.Rewind();
    }

    /// <summary>
    /// Ang test lang kapag naglaro or willing lang din para sa pasok na di na kinakailang ng data sa Game Manager.
    /// </summary>

    [ContextMenu("Play First Seq")]
    void TestFirstSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.FirstLevel, testImmediate);
    }

    [ContextMenu("Play Second Seq")]
    void TestSecondSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.SecondLevel, testImmediate);
    }

    [ContextMenu("Play Third Seq")]
    void TestThirdSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.ThirdLevel, testImmediate);
    }

    [ContextMenu("Play Boss Seq")]
    void TestBossSeq()
    {
        ClearProgress();
        UpdateProgress(Progress.Boss, testImmediate);
    }
}
