using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The camera rig. Its transform is the point looked at; the main, anti-night and GUI cameras are
/// children, whose local offsets carry the shakes.
/// Each LateUpdate the rig follows followTarget (unless a scripted move runs), pulled toward a
/// secondary target when one is near and, with followForwardPlayer, led ahead of the target's
/// motion. While it follows the hero, the view is kept inside the current area (SetArea; an area's
/// position is its centre).
/// </summary>
public class CameraManager : MonoBehaviour
{
    /// <summary>
    /// Which cameras a rumble shakes: all of the rig's cameras, or only the main one.
    /// </summary>
    public enum RumblerType
    {
        All,
        MainCamera
    }

    public static CameraManager Instance;

    [Header("Cameras")]
    public Camera _camera;
    public Camera _AntiNightCamera;
    public Camera _GUICamera;
    public MorningNightFilter nightFilter;

    [Header("Following")]
    public GameObject followTarget;
    public bool followForwardPlayer;
    public float followSpeed = 8f;
    public float forwardDistance = 32f;
    public float moveCameraDuration = 1f;

    [Header("Areas")]
    public Rect townArea;
    public Rect dungeonEntrancesArea;

    [Header("Pixelated effect")]
    public int pixelatedFullWidth = 2160;
    public int pixelatedMinWidth = 48;

    /// <summary>
    /// Width and height of the main camera's view in world units.
    /// </summary>
    [HideInInspector]
    public float horizExent;
    [HideInInspector]
    public float vertExtent;

    private Rect _area;
    private bool _hasArea;

    private Transform _secondaryTarget;
    private float _secondaryWeight;
    private float _secondaryMaxDistance;

    private Vector3 _lead;
    private Vector3 _lastTargetPosition;
    private GameObject _lastTarget;

    private Tween _moveTween;
    private Tween _pixelTween;
    private PixelBoy _pixelBoy;

    private Camera[] _cameras;
    private Vector3[] _cameraOrigins;
    private float _rumbleElapsed;
    private float _rumbleDuration;
    private float _rumbleForce;
    private Vector3 _rumbleDirection;
    private int _rumbleVibrato;
    private RumblerType _rumbleType;

    private void Awake()
    {
        Instance = this;
        _pixelBoy = _camera.GetComponent<PixelBoy>();
        _cameras = new Camera[] { _camera, _AntiNightCamera, _GUICamera };
        _cameraOrigins = new Vector3[_cameras.Length];
        for (int i = 0; i < _cameras.Length; i++)
        {
            if (_cameras[i]) _cameraOrigins[i] = _cameras[i].transform.localPosition;
        }
        UpdateExtents();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void LateUpdate()
    {
        UpdateExtents();
        if (followTarget && !_moveTween.IsActive())
        {
            Follow();
        }
        else
        {
            _lastTarget = null;
        }
        UpdateRumble();
    }

    private void UpdateExtents()
    {
        vertExtent = _camera.orthographicSize * 2f;
        horizExent = vertExtent * _camera.aspect;
    }

    #region Following

    /// <summary>
    /// Follows the target; null follows the hero.
    /// </summary>
    public void SetFollowTarget(Transform target)
    {
        if (target)
        {
            followTarget = target.gameObject;
        }
        else
        {
            followTarget = HeroMerchant.Instance ? HeroMerchant.Instance.gameObject : null;
        }
    }

    public void StopFollowingTarget()
    {
        followTarget = null;
    }

    /// <summary>
    /// While the target is within maxDistance of the followed one, the view moves toward it: weight
    /// 1 centres the view between both. A null target ends it.
    /// </summary>
    public void SetSecondaryFollowTarget(Transform target, float weight, float maxDistance)
    {
        _secondaryTarget = target;
        _secondaryWeight = weight;
        _secondaryMaxDistance = maxDistance;
    }

    private void Follow()
    {
        Vector3 targetPosition = followTarget.transform.position;
        bool followsHero = HeroMerchant.Instance && followTarget == HeroMerchant.Instance.gameObject;

        if (_lastTarget != followTarget)
        {
            _lastTarget = followTarget;
            _lastTargetPosition = targetPosition;
            _lead = Vector3.zero;
        }

        Vector3 desired = targetPosition;

        if (_secondaryTarget)
        {
            Vector3 toSecondary = _secondaryTarget.position - targetPosition;
            toSecondary.z = 0f;
            if (toSecondary.magnitude <= _secondaryMaxDistance)
            {
                desired += toSecondary * 0.5f * _secondaryWeight;
            }
        }

        float blend = 1f - Mathf.Exp(-followSpeed * Time.deltaTime);

        if (followForwardPlayer)
        {
            Vector3 motion = targetPosition - _lastTargetPosition;
            motion.z = 0f;
            Vector3 lead = motion.sqrMagnitude > 0.0001f ? motion.normalized * forwardDistance : Vector3.zero;
            _lead = Vector3.Lerp(_lead, lead, blend);
            desired += _lead;
        }
        else
        {
            _lead = Vector3.zero;
        }
        _lastTargetPosition = targetPosition;

        if (followsHero)
        {
            desired = ClampToArea(desired);
        }

        Vector3 position = Vector3.Lerp(transform.position, desired, blend);
        position.z = transform.position.z;
        transform.position = position;
    }

    #endregion

    #region Areas

    public void SetArea(Rect area)
    {
        _area = area;
        _hasArea = true;
    }

    /// <summary>
    /// With instant, a view that follows the hero is put inside the area at once.
    /// </summary>
    public void SetArea(Vector2 center, Vector2 size, bool instant = false)
    {
        SetArea(new Rect(center, size));
        if (instant && followTarget && HeroMerchant.Instance && followTarget == HeroMerchant.Instance.gameObject)
        {
            Vector3 position = ClampToArea(followTarget.transform.position);
            position.z = transform.position.z;
            transform.position = position;
        }
    }

    public void SetTownArea()
    {
        SetArea(townArea);
    }

    public void SetDungeonEntrancesArea()
    {
        SetArea(dungeonEntrancesArea);
    }

    /// <summary>
    /// Keeps the whole view inside the area; on an axis where the area is smaller than the view, the
    /// view is centred on it.
    /// </summary>
    private Vector3 ClampToArea(Vector3 position)
    {
        if (!_hasArea)
        {
            return position;
        }

        float halfWidth = horizExent * 0.5f;
        float halfHeight = vertExtent * 0.5f;
        Vector2 center = _area.position;
        Vector2 halfSize = _area.size * 0.5f;

        position.x = halfSize.x < halfWidth ? center.x : Mathf.Clamp(position.x, center.x - halfSize.x + halfWidth, center.x + halfSize.x - halfWidth);
        position.y = halfSize.y < halfHeight ? center.y : Mathf.Clamp(position.y, center.y - halfSize.y + halfHeight, center.y + halfSize.y - halfHeight);
        return position;
    }

    #endregion

    #region Scripted moves

    /// <summary>
    /// Moves the view to the position over duration seconds of unscaled time; following pauses
    /// while it runs. stopFollowing drops the follow target; useTargetZ moves the rig to the
    /// position's z too, else its z is kept. The mouse has no part in this camera, so allowMouse
    /// changes nothing.
    /// </summary>
    public Tweener MoveTo(Vector3 position, float duration = 1f, bool stopFollowing = true, bool allowMouse = true, bool useTargetZ = false)
    {
        if (stopFollowing)
        {
            followTarget = null;
        }
        if (!useTargetZ)
        {
            position.z = transform.position.z;
        }

        _moveTween.Kill();
        Tweener tween = transform.DOMove(position, duration).SetEase(Ease.InOutSine).SetUpdate(true);
        _moveTween = tween;
        return tween;
    }

    /// <summary>
    /// Moves the view to the target, then follows it when follow is set, then calls back.
    /// </summary>
    public void MoveCamera(Transform target, Action callback = null, bool follow = true)
    {
        MoveTo(target.position, moveCameraDuration, false).OnComplete(() =>
        {
            if (follow && target)
            {
                followTarget = target.gameObject;
            }
            if (callback != null)
            {
                callback();
            }
        });
    }

    /// <summary>
    /// Puts the view on the point at once. moveCharacterToOrigin also takes the cameras back to
    /// their rest place in the rig, ending any lead or shake.
    /// </summary>
    public void TeleportCameraToPoint(Vector3 point, bool moveCharacterToOrigin = true)
    {
        _moveTween.Kill();
        transform.position = new Vector3(point.x, point.y, transform.position.z);
        _lastTarget = null;
        if (moveCharacterToOrigin)
        {
            _lead = Vector3.zero;
            _rumbleDuration = 0f;
            RestoreCameraOrigins();
        }
    }

    public void TeleportCameraToPoint(GameObject target, bool moveCharacterToOrigin = true)
    {
        TeleportCameraToPoint(target.transform.position, moveCharacterToOrigin);
    }

    #endregion

    #region Rumble

    /// <summary>
    /// Shakes along direction for duration seconds, fading out: vibrato swings back and forth, 0 a
    /// single push that eases back. A new rumble replaces the running one.
    /// </summary>
    public void Rumble(float duration, float force, Vector3 direction, int vibrato = 10, RumblerType rumbleParameters = RumblerType.All)
    {
        RestoreCameraOrigins();
        _rumbleElapsed = 0f;
        _rumbleDuration = duration;
        _rumbleForce = force;
        _rumbleDirection = direction.normalized;
        _rumbleVibrato = vibrato;
        _rumbleType = rumbleParameters;
    }

    private void UpdateRumble()
    {
        if (_rumbleDuration <= 0f)
        {
            return;
        }

        _rumbleElapsed += Time.deltaTime;
        if (_rumbleElapsed >= _rumbleDuration)
        {
            _rumbleDuration = 0f;
            RestoreCameraOrigins();
            return;
        }

        float t = _rumbleElapsed / _rumbleDuration;
        float swing = _rumbleVibrato > 0 ? Mathf.Cos(t * _rumbleVibrato * Mathf.PI * 2f) : 1f;
        Vector3 offset = _rumbleDirection * _rumbleForce * (1f - t) * swing;

        for (int i = 0; i < _cameras.Length; i++)
        {
            if (_cameras[i] && (i == 0 || _rumbleType == RumblerType.All))
            {
                _cameras[i].transform.localPosition = _cameraOrigins[i] + offset;
            }
        }
    }

    private void RestoreCameraOrigins()
    {
        for (int i = 0; i < _cameras.Length; i++)
        {
            if (_cameras[i]) _cameras[i].transform.localPosition = _cameraOrigins[i];
        }
    }

    #endregion

    #region Day time and effects

    /// <summary>
    /// Puts the night filter at the given day time.
    /// </summary>
    public void TimeManagerV2_OnDayTimeChange(DayTime dayTime)
    {
        nightFilter.currentDayTime = dayTime;
    }

    /// <summary>
    /// Reapplies the night filter for where the hero is now (town, shop or dungeon).
    /// </summary>
    public void RefreshDayTime()
    {
        nightFilter.UpdateTime();
    }

    /// <summary>
    /// Pixelates the view over duration seconds (the main camera's PixelBoy buffer shrinks).
    /// </summary>
    public void PlayPixelatedEffect(float duration)
    {
        _pixelBoy.enabled = true;
        TweenPixelWidth(pixelatedMinWidth, duration, false);
    }

    /// <summary>
    /// Brings the view back to full resolution over duration seconds, then turns the effect off.
    /// </summary>
    public void RewindPixelatedEffect(float duration = 0.5f)
    {
        TweenPixelWidth(pixelatedFullWidth, duration, true);
    }

    /// <summary>
    /// Sets the pixelation at once: 0 is off, 1 the coarsest.
    /// </summary>
    public void SetPixelBoyShaderValue(float value)
    {
        _pixelTween.Kill();
        value = Mathf.Clamp01(value);
        _pixelBoy.w = Mathf.RoundToInt(Mathf.Lerp(pixelatedFullWidth, pixelatedMinWidth, value));
        _pixelBoy.enabled = value > 0f;
    }

    private void TweenPixelWidth(int width, float duration, bool disableOnEnd)
    {
        _pixelTween.Kill();
        _pixelTween = DOTween.To(() => _pixelBoy.w, x => _pixelBoy.w = x, width, duration).SetUpdate(true).OnComplete(() =>
        {
            _pixelTween = null;
            if (disableOnEnd)
            {
                _pixelBoy.enabled = false;
            }
        });
    }

    #endregion
}
