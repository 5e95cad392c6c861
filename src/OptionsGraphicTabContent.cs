/*
 * Graphics tab of the options menu. It lists the distinct screen resolutions, widest first, and
 * applies resolution, fullscreen and vsync changes immediately, recording them under the SCREEN
 * region. _availableResolutions and _availableAR are parallel lists, so a list index, a selector
 * index and _resIndex all name the same entry.
 */
using EvsaLin.Languages;
using EvsaLin.Languages.I2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class OptionsGraphicTabContent : OptionsTabContent
{
    public HorizontalOptionSelector dropdownResolution;

    public HorizontalOptionSelector dropdownFullscreen;

    public HorizontalOptionSelector dropdownVSync;

    public HorizontalOptionSelector dropdownReflexions;

    public HorizontalOptionSelector dropdownParticles;

    private List<Resolution> _availableResolutions;
    private List<float> _availableAR;
    /// <summary>
    /// Width/height ratio that marks an entry pixel perfect; 1920/1080 gives 1.7777778.
    /// </summary>
    private readonly float _pixelPerfectAR = 1.7777778f;
    private bool _isPixelPerfect;
    private bool _isChangingResolution;

    #region UNITY CALLS
    private void Awake()
    {
        CheckResolutions();
    }

    private void Start()
    {
        dropdownResolution.OnIndexChange += DropdownResolution_OnIndexChange;
        dropdownFullscreen.OnIndexChange += DropdownFullscreen_OnIndexChange;
        dropdownVSync.OnIndexChange += DropdownVSync_OnIndexChange;
    }

    /// <summary>
    /// Builds each list only when it is null, so later calls keep the first snapshot. The HashSet
    /// drops duplicates, and the sort compares widths only, so entries of equal width have no set
    /// order.
    /// </summary>
    private void CheckResolutions()
    {
        if (_availableResolutions == null)
        {
            _availableResolutions = new HashSet<Resolution>(Screen.resolutions).ToList();
            _availableResolutions.Sort((x, y) => y.width - x.width);
        }

        if (_availableAR == null)
        {
            _availableAR = new List<float>();
            foreach (Resolution res in _availableResolutions)
            {
                // One ratio per resolution, in the same order; 1280x1024 gives 1.25.
                _availableAR.Add((float)res.width / (float)res.height);
            }
        }
    }

    private void DropdownVSync_OnIndexChange(int obj)
    {
        SoundManager.Instance.PlayUIMovement();

        // Index 0 turns vsync off and any other index sets one blank per frame; the stored value
        // is a bool.
        QualitySettings.vSyncCount = obj == 0 ? 0 : 1;
        OptionsManager.Set("SCREEN", "VSync", obj == 1);
    }

    private void DropdownFullscreen_OnIndexChange(int obj)
    {
        SoundManager.Instance.PlayUIMovement();

        Screen.fullScreen = obj == 1;
        OptionsManager.Set("SCREEN", "Fullscreen", obj);
    }

    private int _resIndex;

    /// <summary>
    /// Applies the chosen entry at once, keeping the current fullscreen state, then stores its
    /// width, height and refresh rate.
    /// </summary>
    private void DropdownResolution_OnIndexChange(int index)
    {
        SoundManager.Instance.PlayUIMovement();

        _isChangingResolution = true;
        _resIndex = index;

        Resolution res = _availableResolutions[_resIndex];
        Screen.SetResolution(res.width, res.height, Screen.fullScreen, res.refreshRate);

        _isPixelPerfect = IsPixelPerfect(index, _pixelPerfectAR);

        _isChangingResolution = false;

        OptionsManager.Set("SCREEN", "Width", res.width);
        OptionsManager.Set("SCREEN", "Height", res.height);
        OptionsManager.Set("SCREEN", "Refresh", res.refreshRate);
    }
    #endregion

    /// <summary>
    /// Rebuilds the labels each time, adding the localized pixel-perfect note on a new line where
    /// the ratio equals _pixelPerfectAR exactly. It then selects the entry matching the current
    /// width, height and refresh rate, and FindIndex gives -1 if none matches.
    /// </summary>
    public override void Select()
    {
        CheckResolutions();

        #region MAKE COPY
        List<string> resolutionStrings = _availableResolutions.ConvertAll(x => $"{x.width} x {x.height} ({x.refreshRate})");
        for (int i = 0; i < resolutionStrings.Count; i++)
        {
            resolutionStrings[i] += _availableAR[i] != _pixelPerfectAR ? string.Empty : "\n" + Localization.Get("GUI/OPTIONS_PIXEL_PERFECT");
        }
        #endregion

        dropdownResolution.SetOptions(resolutionStrings, 0);

        Resolution currRes = Screen.currentResolution;
        _resIndex = _availableResolutions.FindIndex(res => res.width == currRes.width && res.height == currRes.height && res.refreshRate == currRes.refreshRate);

        dropdownResolution.SetIndex(_resIndex);
        dropdownFullscreen.Index = Screen.fullScreen ? 1 : 0;

        // Applied from the stored value, default 1, before the selector shows it.
        QualitySettings.vSyncCount = OptionsManager.Get("SCREEN", "VSync", 1);
        dropdownVSync.SetIndex(QualitySettings.vSyncCount);
    }

    public override void Load()
    {
        QualitySettings.vSyncCount = OptionsManager.Get("SCREEN", "VSync", 1);
        dropdownVSync.SetIndex(QualitySettings.vSyncCount);
    }

    /// <summary>
    /// Saves what the screen currently reports, not the selector values.
    /// </summary>
    public override void Save()
    {
        Resolution currRes = Screen.currentResolution;
        OptionsManager.Set("SCREEN", "Width", currRes.width);
        OptionsManager.Set("SCREEN", "Height", currRes.height);
        OptionsManager.Set("SCREEN", "Refresh", currRes.refreshRate);

        OptionsManager.Set("SCREEN", "Fullscreen", Screen.fullScreen ? 1 : 0);
        OptionsManager.Set("SCREEN", "VSync", QualitySettings.vSyncCount == 1);
    }

    private int GetNearestPixelPerfectResolutionIndex(int index)
    {
        for (int i = index; i >= 0; i--)
        {
            Resolution current = _availableResolutions[i];

            if (IsPixelPerfect(i, _pixelPerfectAR))
                return index;
        }

        return 0;
    }

    private bool IsPixelPerfect(int index, float pixelPerfectAr)
    {
        // True when the ratio is within 0.001 of the target: 1920x1080 passes, and 1280x1024
        // (1.25) does not.
        return Mathf.Abs(_availableAR[index] - pixelPerfectAr) * 1000.0f * 0.001f <= 0.001;
    }
}
