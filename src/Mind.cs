/*
 * Base decision component; Init caches the owner, its system and its Body. ProcessMessage
 * returning true by default makes Agent remove every message.
 */
using UnityEngine;

public class Mind : MonoBehaviour
{
	protected Agent m_Owner;
	protected AgentSystem m_AgentSystem;
	protected Body m_OwnerBody;

	public Agent Owner { get { return m_Owner; } }

	public void Init (Agent agent)
	{
		m_Owner = agent;
		m_AgentSystem = agent.AgentSystem();
		m_OwnerBody = agent.Body ();
	}

	public virtual void 	Tick 			(float delta)							{ }
	public virtual bool 	ProcessMessage 	(AgentSystemMessage message) 	{ return true; }
	public virtual void 	OnKill 			() { }
}
