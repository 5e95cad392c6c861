/*
 * The helper runs a two-level state machine that Tick drives: a top state (Init, Guard, Leaving)
 * and, under Guard, a guard sub-state. ProcessMessage feeds it by queuing robbing thieves by
 * distance, recording caught ones, clearing the fight flag and marking the shop closed. Patrol
 * walks toward interesting points and pauses in Checking to look both ways, while any queued
 * robber turns Init, Patrol or Checking into a pursuit. Thieves removed through VisitorGenerator
 * drop from the caught list. Once closed, the helper walks to the shop exit and destroys itself on
 * arrival.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class ShopHelperMind : CommonVisitorMind
{

	private enum State
	{
		Init = 0,
		Guard,
		Leaving,
	}

	private enum GuardState
	{
		Init = 0,
		Patrol,
		Pursue,
		Checking,
		Fight,

	}

	private State _state;
	private GuardState _guardState;

	/// <summary>
	/// Thieves reported as robbing, sorted nearest first on each add; the head is taken as the next
	/// target and removed.
	/// </summary>
	private List<Thief> _thiefsRobbing = new List<Thief>();
	/// <summary>
	/// Pursue abandons its target once the target appears here.
	/// </summary>
	private List<Thief> _thiefsCaught = new List<Thief>();
	private Thief _target;

	/// <summary>
	/// Seconds left to look around in Checking, set to 2 when a patrol move ends.
	/// </summary>
	private float _lapse;

	/// <summary>
	/// Tells Patrol, when the body stops, whether a move just finished (go to Checking) or a new
	/// one must start.
	/// </summary>
	private bool _movingToInteresting;
	private bool _movingToTarget;
	private bool _movingToExit;

	private bool _fighting;
	private bool _shopClosed;

	void Start()
	{
		VisitorGenerator.OnVisitorLeft += VisitorGenerator_OnVisitorLeft;
	}

	/// <summary>
	/// The next Tick passes through Init and enters Guard with the guard sub-state reset.
	/// </summary>
	public void Restart()
	{
		_state = State.Init;
	}

	void VisitorGenerator_OnVisitorLeft (Agent agent)
	{
		_thiefsCaught.Remove(agent.GetComponent<Thief>());
	}


	public override bool ProcessMessage(AgentSystemMessage message)
	{
		if ( message is ThiefStartRobbing)
		{
			_thiefsRobbing.Add((message as ThiefStartRobbing).thief);
			// Each add re-sorts by distance from the helper's current position, so index 0 is the
			// nearest robber at that moment.
			_thiefsRobbing.Sort((Thief x, Thief y)=> 
			                    (int)(Vector3.Distance(transform.position, x.transform.position) - Vector3.Distance(transform.position, y.transform.position)));

		}
		if ( message is StopFighting)
		{
			_fighting = false;
		}

		if (message is ThiefWasCaught)
		{
			Thief thief = (message as ThiefWasCaught).thief;
			_thiefsRobbing.Remove(thief);
			_thiefsCaught.Add(thief);
		}
		if (message is CloseShopMessage)
		{
			_shopClosed = true;
		}
		// Every message is reported as handled.
		return true;
	}


	#region Brain
	public override void Tick(float delta)
	{
		switch (_state) 
		{
			case State.Init:
				InitStep(delta);
				break;
			case State.Guard:
				GuardStep(delta);
				break;
			case State.Leaving:
				LeavingStep(delta);
				break;
		}
	}

	void ChangeToGuardState()
	{
		_state = State.Guard;
		_guardState = GuardState.Init;
	}

	void InitStep(float delta)
	{
		ChangeToGuardState();
	}

	void GuardStep (float delta)
	{
		// Closing overrides any guard sub-state, even Fight; clearing _movingToExit makes
		// LeavingStep issue the exit move first.
		if (_shopClosed)
		{
			_state = State.Leaving;
			_movingToExit = false;
			return;
		}
		switch (_guardState) 
		{
			case GuardState.Init:
				GuardState_Init(delta);
				break;
			case GuardState.Patrol:
				GuardState_Patrol(delta);
				break;
			case GuardState.Pursue:
				GuardState_Pursue(delta);
				break;
			case GuardState.Checking:
				GuardState_Checking(delta);
				break;
			case GuardState.Fight:
				GuardState_Fight(delta);
				break;
		}
	}


	void GuardState_Init(float delta)
	{
		if (_thiefsRobbing.Count > 0)
		{
			_guardState = GuardState.Pursue;
			_target = _thiefsRobbing[0];
			_thiefsRobbing.RemoveAt(0);
		}
		else
		{
			_guardState = GuardState.Patrol;
		}
	}

	void GuardState_Patrol(float delta)
	{
		DrawDebugCircle(transform.position, 10);
		if (_thiefsRobbing.Count > 0)
		{
			_guardState = GuardState.Pursue;
			_target = _thiefsRobbing[0];
			_thiefsRobbing.RemoveAt(0);
		}
		else if(!m_OwnerBody.IsMoving)
		{
			// The body has stopped, so a move toward a point either just ended or none was started
			// yet.
			if (_movingToInteresting)
			{
				_movingToInteresting = false;
				_guardState = GuardState.Checking;
				_lapse = 2;
			}
			else
			{
				_movingToInteresting = true;
				// The helper checks a point in use. When there is no previous point, or none in use, this
				// pick is replaced by one among points not in use.
				TargetPoint chosenPoint = _interestingPoints.GetRandom( x=> x.InUse && x!=_lastTargetPoint);
				if (_lastTargetPoint == null || chosenPoint == null)
				{
					chosenPoint = _interestingPoints.GetRandom( x=> !x.InUse && x!=_lastTargetPoint);
				}

				_lastTargetPoint = chosenPoint;
				Vector2 centerPoint = chosenPoint.transform.position;
				Vector2 objective = transform.position;
				float checkMaxDistance = 20;
				Vector2 dir = objective - centerPoint;
				// The target lies checkMaxDistance from the point, on the helper's side. With a
				// zero-length dir the target is the point itself.
				float scaleFactor = dir.magnitude;
				// Example: helper at (0,0), point at (30,0): dir is (-30,0) with magnitude 30, so
				// the target is (30,0) + (-1,0)*20 = (10,0).
				Vector2 target = scaleFactor > 0 ? centerPoint + dir / scaleFactor * checkMaxDistance : centerPoint;
				m_OwnerBody.MoveTo(target);
			}
		}
	}

	void GuardState_Checking (float delta)
	{
	
		if (_thiefsRobbing.Count > 0)
		{
			_visitorAnimations.StopOverridingFacing();
			_guardState = GuardState.Pursue;
			_target = _thiefsRobbing[0];
			_thiefsRobbing.RemoveAt(0);
		}
		else if (_lapse>0)
		{
			_lapse -= delta;
			// The integer flips parity every half second: _lapse 1.9 gives 3 (face right), 1.4
			// gives 2 (face left), so facing alternates over the two seconds.
			int value = (int)(_lapse/0.5f);
			if (value%2==0)
			{
				_visitorAnimations.OverrideFacingLeft();
			}
			else
			{
				_visitorAnimations.OverrideFacingRight();
			}
		}
		else
		{
			_visitorAnimations.StopOverridingFacing();
			_guardState = GuardState.Patrol;
		}
	}

	void GuardState_Pursue (float delta)
	{
		// A caught target or a null one sends the helper back to Patrol.
		if ( _thiefsCaught.Contains(_target) || _target == null)
		{
			_guardState =  GuardState.Patrol;
			return;
		}

		// Within 10 units the helper stops chasing, enters Fight and tells the thief it was
		// caught; a StopFighting message later clears _fighting.
		if (Vector3.Distance(_target.transform.position, transform.position) <= 10)
		{
			_guardState = GuardState.Fight;
			_fighting = true;
			_target.SendAgentMessage<ThiefCaughtByHelperMessage>();
		}
		else
		{
			// Lerp moves 30% of the way from the thief toward its destination: thief at (0,0)
			// heading to (10,0) gives a goal of (3,0), leading the thief.
			m_OwnerBody.MoveTo(Vector3.Lerp(_target.transform.position, _target.Body().Objective, 0.3f));
		}

	}
	
	void DrawDebugCircle(Vector3 position, float radius, int sections = 32){
	
		Vector3 firstPoint = new Vector3(Mathf.Sin(0), Mathf.Cos(0)) + position;
		Vector3 secondPoint;
		
		for(int i = 1; i < sections; i++){
			// The value is in radians, i/sections of a full turn, as Mathf.Sin expects.
			float angleInDeg = (2*Mathf.PI)*((float)i/(float)sections);
			secondPoint = new Vector3(Mathf.Sin(angleInDeg), Mathf.Cos(angleInDeg)) + position;
			
			Debug.DrawLine(firstPoint, secondPoint, Color.red);
		}
		
	}
	
	
	/// <summary>
	/// Fight just waits until StopFighting clears the flag, then resumes patrolling.
	/// </summary>
	void GuardState_Fight(float delta)
	{
		if (!_fighting)
		{
			_guardState = GuardState.Patrol;
		}
	}




	/// <summary>
	/// The first stop starts the walk to the exit; the next stop, after that walk, destroys the
	/// helper.
	/// </summary>
	void LeavingStep(float delta)
	{
		if (!m_OwnerBody.IsMoving)
		{
			if (!_movingToExit)
			{
				m_OwnerBody.MoveTo(ShopManager.Instance.references.shopExit.transform.position);
				_movingToExit = true;
			}
			else
			{
				GameObject.Destroy(gameObject);
			}
		}

	}


	#endregion

	#region IShopHelper

	internal void ChangeToGuardMode()
	{
		_visitorAnimations.SetTrigger("Topknot");

	}

	/// <summary>
	/// Binds the Agent on this object to the scene's AgentSystem, setting the system before calling
	/// Init.
	/// </summary>
	public void GuardModeChanged()
	{
		m_Owner = GetComponent<Agent>();
		m_Owner.SetAgentSystem(FindObjectOfType<AgentSystem>());
		m_Owner.Init();
	}



	/// <summary>
	/// Besides the animation trigger, this shows the helper's chest, plays its spawn animation and
	/// enables its collider.
	/// </summary>
	public void ChangeToSellMode()
	{
		_visitorAnimations.SetTrigger("Apron");

		Chest chest = ShopManager.Instance.references.shopHelperChest;
		Animator animator = chest.GetComponent<Animator>();
		chest.gameObject.SetActive (true);
		animator.SetTrigger("Spawn");
		chest.GetComponent<Collider2D>().enabled = true;
	}



	#endregion






}
