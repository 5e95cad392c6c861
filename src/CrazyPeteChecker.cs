/*
 * Relays clicks on Pete or his minion as static events. It also acts as an interactable whose
 * instant action shows the localized read prompt and is never blocked; long-press queries throw
 * NotSupportedException.
 */
using EvsaLin.Languages.I2;
using System;
using UnityEngine;

public class CrazyPeteChecker : MonoBehaviour, IActionable
{
    public static Action OnClickPete;
    public static Action OnClickMinion;


    public void SendOnClickPete()
	{
        OnClickPete?.Invoke();
    }

    public void SendOnClickMinion()
    {
        OnClickMinion?.Invoke();
    }

    public string GetInstantActionText()
    {
        return Localization.Get("GUI/ACTION_TRIGGER_READ");
    }

    public string GetLongPressedActionText()
    {
        throw new NotSupportedException();
    }

    public bool IsInstantActionBlocked()
    {
        return false;
    }

    public bool IsLongPressedActionBlocked()
    {
        throw new NotSupportedException();
    }    
}
