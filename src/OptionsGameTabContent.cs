/*
 * Game tab of the options menu. It builds its language list from the enabled I2 localization
 * languages and loads stored values into its selectors on Select. Each change is written at once
 * to OptionsManager under the GAME region, and Save writes all of them again.
 */
using EvsaLin.Languages;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class OptionsGameTabContent : OptionsTabContent
{
    public StepSlider stepSliderScreenshake;

    public HorizontalOptionSelector dropdownRumble;

    public HorizontalOptionSelector dropdownLanguages;

    public HorizontalOptionSelector dropdownTextSpeed;

    public HorizontalOptionSelector dropdownDifficulty;

    public SelectableEvents buttonCredits;

    private List<string> languageCodes;
    private string region = "GAME";

    #region UNITY CALLS
    /// <summary>
    /// Collects the name of each enabled language from every source, in source order, without
    /// removing repeats. FindIndex gives -1 if the current language is not among them.
    /// </summary>
    private void Awake()
    {
        List<LanguageSource> sources = LocalizationManager.Sources;
        languageCodes = new List<string>();
        for (int i = 0; i < sources.Count; i++)
        {
            for (int j = 0; j < sources[i].mLanguages.Count; j++)
            {
                if (sources[i].mLanguages[j].IsEnabled())
                {
                    languageCodes.Add(sources[i].mLanguages[j].Name);
                }
            }
        }

        dropdownLanguages.SetOptions(languageCodes, languageCodes.FindIndex(x => x == LocalizationManager.CurrentLanguage));
    }

    /// <summary>
    /// Handlers are attached here, after Awake has filled the language selector, so no change event
    /// raised by that initial SetOptions reaches them.
    /// </summary>
    private void Start()
    {
        dropdownRumble.OnIndexChange += DropdownRumble_OnIndexChange;

        dropdownLanguages.OnOptionChange += DropdownLanguages_OnOptionChange;
        dropdownTextSpeed.OnIndexChange += DropdownTextSpeed_OnIndexChange;

        stepSliderScreenshake.OnStepChange += StepSliderScreenshake_OnStepChange;

        dropdownDifficulty.OnIndexChange += DropdownDifficulty_OnIndexChange;

        buttonCredits.OnClickEvent += ButtonCredits_OnClickEvent;
    }

    private void ButtonCredits_OnClickEvent()
    {
        GameManager.Instance.GoToCredits();
    }

    private void DropdownDifficulty_OnIndexChange(int obj)
    {
        OptionsManager.Set(region, "Difficulty", obj);
    }

    private void DropdownTextSpeed_OnIndexChange(int obj)
    {
        OptionsManager.Set(region, "TextSpeed", obj);
    }

    /// <summary>
    /// The stored value is read back from LocalizationManager after assignment, not taken from the
    /// option string.
    /// </summary>
    private void DropdownLanguages_OnOptionChange(string obj)
    {
        LocalizationManager.CurrentLanguage = obj;
        OptionsManager.Set(region, "Language", LocalizationManager.CurrentLanguage);
    }

    private void DropdownRumble_OnIndexChange(int obj)
    {
        SoundManager.Instance.PlayUIMovement();

        OptionsManager.Set(region, "Rumble", obj);
    }

    private void StepSliderScreenshake_OnStepChange(int obj)
    {
        SoundManager.Instance.PlayUIMovement();

        OptionsManager.Set(region, "Screenshake", obj);
    }

    #endregion

    /// <summary>
    /// Loads stored values, with defaults of TextSpeed 1, Screenshake 4, Rumble 1 and Difficulty 0.
    /// Difficulty can't be changed while a DungeonManager instance exists.
    /// </summary>
    public override void Select()
    {
        dropdownTextSpeed.Index = OptionsManager.Get(region, "TextSpeed", 1);

        stepSliderScreenshake.Step = OptionsManager.Get(region, "Screenshake", 4);
        dropdownRumble.Index = OptionsManager.Get(region, "Rumble", 1);

        dropdownDifficulty.Index = OptionsManager.Get(region, "Difficulty", 0);
        dropdownDifficulty.interactable = !DungeonManager.Instance;

        dropdownLanguages.Index = languageCodes.FindIndex(x => x == LocalizationManager.CurrentLanguage);
    }

    public override void Load()
    {
        
    }

    /// <summary>
    /// Writes the current widget values; the language comes from LocalizationManager, which the
    /// language handler already updated.
    /// </summary>
    public override void Save()
    {
        OptionsManager.Set(region, "TextSpeed", dropdownTextSpeed.Index);
        OptionsManager.Set(region, "Screenshake", stepSliderScreenshake.Step);
        OptionsManager.Set(region, "Rumble", dropdownRumble.Index);
        OptionsManager.Set(region, "Difficulty", dropdownDifficulty.Index);
        OptionsManager.Set(region, "Language", LocalizationManager.CurrentLanguage);
    }
}
