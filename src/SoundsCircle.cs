/*
 * A MonoBehaviour whose Start and Update bodies are empty, so it plays nothing.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class SoundsCircle : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
