using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Singleton loaded on first access from a Resources asset named FakeIdleOffsetDatabase; stays null
/// if that asset is absent.
/// </summary>
public class FakeIdleOffsetDatabase : ScriptableObject
{
	private static FakeIdleOffsetDatabase _instance;

	public List<FakeIdleOffset> data;

	// Static Instance Getter
	public static FakeIdleOffsetDatabase instance
	{
		get
		{
			// Do we already have an instance in memory?
			if (_instance == null)
			{
				// Try finding the instance in the assets folder
				_instance = Resources.Load("FakeIdleOffsetDatabase") as FakeIdleOffsetDatabase;
			}

			return _instance;
		}
	}

    [System.Serializable]
    public class FakeIdleOffset
	{
        public RuntimeAnimatorController controller;
        public float offset1 = 27f;
        public float offset2 = 34f;
    }

}
