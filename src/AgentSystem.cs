/*
 * Ticks registered agents. Register only queues an agent, and Update merges the queue after
 * ticking, so a new agent starts on the next frame. Each agent's mailbox list is created on first
 * send or read. A positive TickSimulation runs fixed steps covering elapsed real time; otherwise
 * each frame ticks once with Time.deltaTime. An exception in one agent is logged and the others
 * still tick.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AgentSystem : MonoBehaviour
{
	List<Agent> m_Agents = new List<Agent>();
	List<Agent> m_AgentsToAdd = new List<Agent>();
	Dictionary<Agent, List<AgentSystemMessage> > m_Mailbox = new Dictionary<Agent, List<AgentSystemMessage>> ();

	float m_TickLapse = 0.0f;
	/// <summary>
	/// Fixed step length in seconds; zero or less switches to one tick per frame.
	/// </summary>
	public float TickSimulation = 0.04f;
	
	float m_Time;
	float m_LastTickLapse;
	int m_Steps = 0;

	public bool ShowDebugWindow = false;
	Rect m_StatsRect = new Rect (10f,10f,100f,150f);

	public List<Agent> Agents() { return m_Agents; }

	public void Register(Agent agent) 
	{ 
		m_AgentsToAdd.Add(agent); 
	}

	public void Unregister(Agent agent) 
	{ 
		// Removes the agent from the active and pending lists; its mailbox entry is kept.
		m_Agents.Remove (agent); 
		m_AgentsToAdd.Remove (agent);
	}

	public bool HasUnreadMessages(Agent agent)
	{
		bool result = false;
		if (m_Mailbox.ContainsKey (agent)) {
			foreach (AgentSystemMessage message in m_Mailbox[agent]) {
				result |= message.IsUnread ();
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the stored list itself, so Agent.Tick's removals change the mailbox.
	/// </summary>
	public List<AgentSystemMessage> GetMessages(Agent agent)
	{
		if (!m_Mailbox.ContainsKey (agent)) {
			m_Mailbox.Add (agent, new List<AgentSystemMessage> ());
		}

		List<AgentSystemMessage> messages = m_Mailbox [agent];

		return messages;
	}
	
	public void SendAgentMessage(Agent destination, AgentSystemMessage message) 
	{ 
		if (!m_Mailbox.ContainsKey (destination)) {
			m_Mailbox.Add (destination, new List<AgentSystemMessage> ());
		}

		m_Mailbox[destination].Add (message);
	}

	void Start ()
	{
		m_Time = Time.realtimeSinceStartup;
	}

	void Update () 
	{
		if (TickSimulation > 0)
		{
			float time = Time.realtimeSinceStartup;
			// Uses realtimeSinceStartup, so fixed steps follow real time and ignore
			// Time.timeScale.
			m_TickLapse += time - m_Time;
			m_Time = time;
			m_LastTickLapse = m_TickLapse;

			m_Steps = 0;
			// With step 0.04 and 0.1 accumulated, two steps run and 0.02 carries over.
			while (m_TickLapse > TickSimulation)
			{
				for(int i = 0; i < m_Agents.Count; ++i)
				{
					try {
						m_Agents[i].Tick(TickSimulation);
					} catch(Exception e) { 
						Debug.Log(e); 
					}
				}
				m_TickLapse -= TickSimulation;
				++m_Steps;
			}
		}
		else
		{
			for(int i = 0; i < m_Agents.Count; ++i)
			{
				try {
					m_Agents[i].Tick(Time.deltaTime);
				} catch(Exception e) { 
					Debug.Log(e); 
				}
			}
		}

		for (int i = 0; i < m_AgentsToAdd.Count; ++i) {
			m_Agents.Add (m_AgentsToAdd [i]);
		}
		m_AgentsToAdd.Clear ();
	}

	void OnGUI ()
	{
		if (ShowDebugWindow) {
			GUI.Window (100, m_StatsRect, OnDrawStatsWinodw, "AgentSystem");
		}
	}

	void OnDrawStatsWinodw(int id)
	{
		GUILayout.Label("TickLapse: " + m_LastTickLapse);
		GUILayout.Label("Steps    : " + m_Steps);
		GUILayout.Space (10f);
		GUILayout.Label ("Agents");
		GUILayout.Label ("Count: " + m_Agents.Count);
	}
}
