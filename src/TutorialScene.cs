/*
 * Base class for tutorial scenes: subclasses implement start, interrupt and dispose, and call
 * EndScene to raise OnSceneEnd, which TutorialManager listens to.
 */
using System;
using UnityEngine;

public abstract class TutorialScene : MonoBehaviour
{
	public event Action OnSceneEnd;

	public abstract void StartScene();

	public abstract void InterruptScene();
	public abstract void Dispose();

	protected virtual void EndScene()
	{
		if(OnSceneEnd != null)
		{
			OnSceneEnd();
		}
	}
}
