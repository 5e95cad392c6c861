using UnityEngine;

/// <summary>
/// Body of a scripted character: walks in a straight line, with no pathfinding, at speed units per
/// second. On arrival ReachedObjective is set while IsMoving stays true for one more tick, so a mind
/// polling both (DummyMind) sees the arrival before the body stops.
/// </summary>
public class DummyBody : Body
{
    public float speed = 40f;

    Vector3 _objective;
    Vector3 _direction;
    float _currentSpeed;

    public override float Speed { get { return _currentSpeed; } set { speed = value; } }
    public override Vector3 Direction { get { return _direction; } }
    public override Vector3 Objective { get { return _objective; } }

    public override void MoveTo(Vector3 pos)
    {
        _objective = new Vector3(pos.x, pos.y, transform.position.z);
        IsMoving = true;
        ReachedObjective = false;
        ThrowOnObjectiveChange(_objective);
    }

    public override void Stop()
    {
        IsMoving = false;
        _currentSpeed = 0;
    }

    public override void Tick(float delta)
    {
        if (!IsMoving)
        {
            return;
        }

        if (ReachedObjective)
        {
            Stop();
            return;
        }

        Vector3 toObjective = _objective - transform.position;
        float step = speed * delta;
        if (toObjective.magnitude <= step)
        {
            transform.position = _objective;
            ReachedObjective = true;
        }
        else
        {
            _direction = toObjective.normalized;
            transform.position += _direction * step;
        }
        _currentSpeed = speed;
    }

    public override void OnKill()
    {
        Stop();
    }
}
