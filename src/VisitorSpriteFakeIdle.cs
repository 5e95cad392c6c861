using UnityEngine;

/// <summary>
/// Has no behaviour of its own; both lifecycle methods are empty.
/// </summary>
public class VisitorSpriteFakeIdle : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
