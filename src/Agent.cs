/*
 * Links a GameObject's Mind and Body to an AgentSystem, which ticks it. Each tick first offers the
 * agent's mailbox to the Mind, then ticks the Mind and then the Body. Init must run before
 * ticking, because it registers the agent and initializes the Mind.
 */
using UnityEngine;
using System.Collections.Generic;

public class Agent : MonoBehaviour 
{
	AgentSystem m_AgentSystem = null;
	Mind m_Mind = null;
	Body m_Body = null;

	public AgentSystem AgentSystem () { return m_AgentSystem;	}
	public Body 			Body 	() { return m_Body;			}
	public Mind 			Mind 	() { return m_Mind;			}

	public void SetAgentSystem(AgentSystem system) { m_AgentSystem = system; }

	public void Init () 
	{ 
		// Reuses the system set by SetAgentSystem; the other Init unregisters from it and
		// registers again.
		Init (m_AgentSystem, GetComponent<Mind>(), GetComponent<Body>()); 
	}

	public void Init (AgentSystem agentSystem, Mind mind = null, Body body = null) 
	{
		if (m_AgentSystem != null)
			m_AgentSystem.Unregister (this);
		m_AgentSystem = agentSystem;
		m_AgentSystem.Register (this);

		if (mind == null)
			m_Mind = GetComponent<Mind> ();
		else
			m_Mind = mind;

		if (body == null)
			m_Body = GetComponent<Body> ();
		else
			m_Body = body;

		// Mind.Init reads the Body through this agent, so m_Body is assigned first.
		if (m_Mind != null)
			m_Mind.Init (this);
	}

	public void Tick (float delta) 
	{
		if (m_Mind != null)
		{
			List<AgentSystemMessage> messages = m_AgentSystem.GetMessages(this);
			for (int i = 0; i < messages.Count; ++i)
			{
				// Handled messages are removed in place from the live mailbox list, and --i
				// re-checks the shifted slot: with [a,b], handling a moves b to index 0.
				if (m_Mind.ProcessMessage(messages[i]))
				{
					messages.RemoveAt(i);
					--i;
				}
			}

			m_Mind.Tick(delta);
		}

		if (m_Body != null)
			m_Body.Tick (delta);
	}


	void OnDestroy()
	{
		OnKill ();
		if (m_AgentSystem != null) {
			m_AgentSystem.Unregister (this);
		}
	}

	protected virtual void OnKill()
	{
		if (m_Mind) {
			m_Mind.OnKill ();
		}
		if (m_Body) {
			m_Body.OnKill ();
		}
	}

	public void SendAgentMessage <T> () where T : AgentSystemMessage, new()
	{
		SendAgentMessage (new T());
	}

	public void SendAgentMessage(AgentSystemMessage message) 
	{
		if (m_AgentSystem != null)
			m_AgentSystem.SendAgentMessage (this, message);
	}
}
