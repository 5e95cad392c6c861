/*
 * Steps an Image through a list of sprites at fps frames per second, driven from Update.
 * _loopsRemaining decides how playback ends: -1 cycles forever, 0 stops after the current cycle,
 * and a positive count plays that many extra cycles. OnLoop fires at the end of each cycle after
 * which playback goes on. Start resets all state, so any Play or PlayOneShot call made before
 * Start is lost unless startPlay is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SpriteAnimation : MonoBehaviour
{
    public List<Sprite> sprites;
    public float fps = 1;
    public bool startPlay = false;
    public event Action OnLoop;
	public bool loops;
    Image _image;
    float _lapse;
    int _index;
    int _loopsRemaining;
    bool _playing;

    void OnDestroy()
    {        
    }

    void Start()
    {
        _image = GetComponent<Image>();
        _lapse = 0;
        _index = 0;
        _loopsRemaining = -1;
        _playing = false;

        if (startPlay) Play();
    }

	void Update()
    {
        float deltaTime = 0f;
        deltaTime = Time.deltaTime;

        if (_image != null && _playing)
        {
            // A frame that shows a sprite does not subtract deltaTime, so each sprite stays up for
            // about 1/fps plus one frame.
            if (_lapse <= 0)
            {
                _index %= sprites.Count;
                _image.sprite = sprites[_index];
                _index = (_index + 1) % sprites.Count;
                _lapse = (1 / fps);
                // An index of 0 here means the last sprite was just shown, so a cycle has
                // finished.
                if (_index == 0)
                {

                    if (_loopsRemaining > 0)
                    {
                        _index = 0;
                        _loopsRemaining--;
                        if (OnLoop != null)
                        {
                            OnLoop();
                        }
                    }
                    else if (_loopsRemaining == 0)
                    {
                        _playing = false;
                    }
                    else
                    {
                         if (OnLoop != null)
                        { 
                            OnLoop();
                        }
                    }
                }
            }
            else
            {
                _lapse -= deltaTime;
            }
        }
	}

    [ContextMenu("Play")]
    public void Play()
    {
        _loopsRemaining = -1;
        if (!_playing)
        {
            _playing = true;
        }
    }

    [ContextMenu("Restart")]
    public void Restart()
    {
        // The next change comes after a full 1/fps, so the current sprite stays until sprites[0]
        // replaces it.
        _index = 0;
        _lapse = 1 / fps;
    }

    [ContextMenu("PlayOneShot")]
    public void PlayOneShot()
    {
        // Adds one cycle to the count. From the -1 set by Start or Play it becomes 0, so playback
        // runs to the end of the current cycle and stops; a second call makes it 1, which adds one
        // more cycle.
        _loopsRemaining++;
        _playing = true;
    }

    /// <summary>
    /// With waitUntilEnd the current cycle finishes first. Otherwise playback pauses at once and
    /// keeps its index and timer, so Play resumes from there.
    /// </summary>
    [ContextMenu("Stop")]
    public void Stop(bool waitUntilEnd = false)
    {
        if (waitUntilEnd)
        {
            _loopsRemaining = 0;
        }
        else
        {
            _playing = false;
        }
    }

    public bool IsPlaying()
    {
        return _playing;
    }

    /// <summary>
    /// Copies only the frame position and the timer; the playing state and loop count stay as they
    /// were.
    /// </summary>
    public void SyncWith(SpriteAnimation other)
    {
        _index = other._index;
        _lapse = other._lapse;

    }
}
