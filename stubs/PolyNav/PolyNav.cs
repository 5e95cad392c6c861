// Stand-in for PolyNav 2D (PolyNav2D, PolyNavAgent, PolyNavObstacle). The map is the master
// collider's box (no collider: the whole plane); obstacles' shapes are not known, so paths are
// straight lines. Agents walk straight to their goal in Update at maxSpeed per second and report
// their arrival; FindPath answers on the map's next Update.
using System;
using System.Collections.Generic;
using UnityEngine;

public class PolyNav2D : MonoBehaviour
{
    static PolyNav2D _current;

    /// <summary>The map in use: the last one awoken, else any live one.</summary>
    public static PolyNav2D current
    {
        get
        {
            if (_current == null)
                _current = FindObjectOfType<PolyNav2D>();
            return _current;
        }
    }

    public bool generateOnUpdate = true;
    public bool regenerateFlag;

    bool _bounded;
    Vector2 _min, _max;
    readonly List<KeyValuePair<Vector2[], Action<Vector2[]>>> _requests = new List<KeyValuePair<Vector2[], Action<Vector2[]>>>();

    public Collider2D masterCollider { get { return GetComponent<Collider2D>(); } }

    void Awake()
    {
        _current = this;
        GenerateMap(true);
    }

    void Update()
    {
        if (generateOnUpdate && (regenerateFlag || MasterChanged()))
            GenerateMap(true);

        if (_requests.Count == 0)
            return;
        var due = _requests.ToArray();
        _requests.Clear();
        foreach (var request in due)
            request.Value(request.Key);
    }

    /// <summary>Reads the walkable area again; generateMaster false keeps the master area.</summary>
    public void GenerateMap(bool generateMaster = true)
    {
        regenerateFlag = false;
        if (!generateMaster)
            return;
        Collider2D master = masterCollider;
        _bounded = master != null;
        if (_bounded)
        {
            _min = master.bounds.min;
            _max = master.bounds.max;
        }
    }

    bool MasterChanged()
    {
        Collider2D master = masterCollider;
        if (master == null)
            return _bounded;
        return !_bounded || (Vector2)master.bounds.min != _min || (Vector2)master.bounds.max != _max;
    }

    public bool PointIsValid(Vector2 point)
    {
        return !_bounded || (point.x >= _min.x && point.x <= _max.x && point.y >= _min.y && point.y <= _max.y);
    }

    /// <summary>The nearest walkable point: the point itself when valid, else its clamp into the map.</summary>
    public Vector2 GetCloserEdgePoint(Vector2 point)
    {
        if (PointIsValid(point))
            return point;
        return new Vector2(Mathf.Clamp(point.x, _min.x, _max.x), Mathf.Clamp(point.y, _min.y, _max.y));
    }

    /// <summary>Answers on the next Update with the path from start to end, both moved into the map.</summary>
    public void FindPath(Vector2 start, Vector2 end, Action<Vector2[]> callback)
    {
        _requests.Add(new KeyValuePair<Vector2[], Action<Vector2[]>>(new[] { GetCloserEdgePoint(start), GetCloserEdgePoint(end) }, callback));
    }
}

public class PolyNavAgent : MonoBehaviour
{
    public float maxSpeed = 3.5f;
    public float mass = 20f;
    public float stoppingDistance = 0.1f;

    public event Action OnNavigationStarted;
    // Raised at a path's corners; straight paths have none.
    public event Action<Vector2> OnNavigationPointReached;
    public event Action OnDestinationReached;

    bool _hasPath;
    Vector2 _goal;
    Action<bool> _reachedCallback;
    Vector2 _pathVelocity;
    Vector2 _push;

    Vector2 position { get { return transform.position; } }

    public Vector2 nextPoint { get { return _hasPath ? _goal : position; } }

    /// <summary>Path velocity plus any push added this frame; a push moves the agent once, in its next Update.</summary>
    public Vector2 velocity
    {
        get { return _pathVelocity + _push; }
        set { _push = value - _pathVelocity; }
    }

    public float currentSpeed { get { return velocity.magnitude; } }
    public Vector2 movingDirection { get { return velocity.normalized; } }

    /// <summary>Heads straight for goal (moved into the map); callback hears true on arrival, false if stopped.</summary>
    public bool SetDestination(Vector2 goal, Action<bool> callback = null)
    {
        PolyNav2D map = PolyNav2D.current;
        _goal = map != null ? map.GetCloserEdgePoint(goal) : goal;
        _hasPath = true;
        _reachedCallback = callback;
        if (OnNavigationStarted != null)
            OnNavigationStarted();
        return true;
    }

    public void Stop()
    {
        _hasPath = false;
        _pathVelocity = Vector2.zero;
        Finish(false);
    }

    void Update()
    {
        float dt = Time.deltaTime;
        Vector2 pos = position;
        _pathVelocity = Vector2.zero;
        if (_hasPath && dt > 0f)
        {
            Vector2 moved = Vector2.MoveTowards(pos, _goal, maxSpeed * dt);
            _pathVelocity = (moved - pos) / dt;
            pos = moved;
        }
        pos += _push * dt;
        _push = Vector2.zero;
        transform.position = new Vector3(pos.x, pos.y, transform.position.z);

        // Arrival within stoppingDistance of the goal, or on it.
        if (_hasPath && Vector2.Distance(pos, _goal) <= Mathf.Max(stoppingDistance, 0.0001f))
        {
            _hasPath = false;
            _pathVelocity = Vector2.zero;
            if (OnDestinationReached != null)
                OnDestinationReached();
            Finish(true);
        }
    }

    void Finish(bool reached)
    {
        Action<bool> callback = _reachedCallback;
        _reachedCallback = null;
        if (callback != null)
            callback(reached);
    }
}

public class PolyNavObstacle : MonoBehaviour
{
    public bool invertPolygon;

    void OnEnable() { FlagMap(); }
    void OnDisable() { FlagMap(); }

    static void FlagMap()
    {
        PolyNav2D map = PolyNav2D.current;
        if (map != null)
            map.regenerateFlag = true;
    }
}
