/*
 * Base movement component whose members do nothing until overridden. Agent ticks it after the Mind
 * and calls OnKill when destroyed. Subclasses raise OnObjectiveChange through
 * ThrowOnObjectiveChange, since an event can only be invoked inside its declaring class.
 */
using UnityEngine;
using System;

public class Body : MonoBehaviour 
{
	public virtual bool IsMoving { get; protected set; }
	public virtual float Speed { get; set; }

	public virtual Vector3 Direction { get; protected set; }

	public virtual Vector3 Objective { get; protected set; }
	public virtual bool ReachedObjective { get; protected set; }
	public event Action<Vector3> OnObjectiveChange;

	public virtual void Tick(float delta) {}

	public virtual void MoveTo(Vector3 pos) { }

	public virtual void Stop() { }

	public virtual void OnKill() { }

	protected void ThrowOnObjectiveChange(Vector3 newObjective) { if (OnObjectiveChange != null) OnObjectiveChange(newObjective); }

	public virtual void Jump(float v)
	{
	}
}
