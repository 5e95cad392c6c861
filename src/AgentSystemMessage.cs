/*
 * Base mailbox message with an unread flag and an id taken from a shared static counter.
 */
using UnityEngine;

public class AgentSystemMessage
{
	protected int m_Id;
	protected bool m_Unread = true;
	static int m_LastId = 0;

	public AgentSystemMessage() 
	{
		m_Id = m_LastId++;
	}

	public bool IsUnread() { return m_Unread; }
	public void MarkAsReaded() { m_Unread = false; }
}
