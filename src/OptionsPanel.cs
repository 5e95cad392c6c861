using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The options pop-up: its tabs (game, graphics, controls) are shown one at a time and switched with the
/// bumpers. A tab stores its values when it is left, and closing with B stores the open tab and writes the
/// options file. OptionsManager calls Load whenever new options data has been read.
/// </summary>
public class OptionsPanel : Panel
{
    private static OptionsPanel _instance;

    public List<OptionsTabContent> tabs;

    private int _currentTab;

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Every tab applies the options just read; an open panel shows them at once.
    /// </summary>
    public static void Load()
    {
        if (!_instance)
            return;

        foreach (OptionsTabContent tab in _instance.tabs)
        {
            tab.Load();
        }

        if (_instance.IsActive())
            _instance.tabs[_instance._currentTab].Select();
    }

    public override void Enable()
    {
        base.Enable();

        receiveInput = true;
        ShowTab(0);
    }

    public override void Disable()
    {
        base.Disable();

        EventSystem.current.SetSelectedGameObject(null);
    }

    public override bool OnBButtonPressed()
    {
        if (base.OnBButtonPressed())
        {
            tabs[_currentTab].Save();
            OptionsManager.Save();

            GUIManager.Instance.HidePopUp();
            return true;
        }
        return false;
    }

    public override bool OnRightBumperButtonPressed()
    {
        if (base.OnRightBumperButtonPressed())
        {
            ChangeTab(1);
            return true;
        }
        return false;
    }

    public override bool OnLeftBumperButtonPressed()
    {
        if (base.OnLeftBumperButtonPressed())
        {
            ChangeTab(-1);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Moves to the next (1) or previous (-1) tab, wrapping round, after storing the tab that is left.
    /// </summary>
    void ChangeTab(int step)
    {
        tabs[_currentTab].Save();

        ShowTab((_currentTab + step + tabs.Count) % tabs.Count);
    }

    /// <summary>
    /// Only the shown tab is active. Its first selectable takes the focus before the tab's own Select, which
    /// may move it elsewhere.
    /// </summary>
    void ShowTab(int index)
    {
        _currentTab = index;

        for (int i = 0; i < tabs.Count; i++)
        {
            tabs[i].gameObject.SetActive(i == index);
        }

        OptionsTabContent tab = tabs[index];

        Selectable first = tab.GetComponentInChildren<Selectable>();
        if (first)
            first.Select();

        tab.Select();
    }
}
