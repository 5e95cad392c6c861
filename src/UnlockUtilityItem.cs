/*
 * Component whose Start and Update are empty, so it adds no behaviour.
 */
using DarkTonic.MasterAudio;
using EvsaLin;
using UnityEngine;

public class UnlockUtilityItem : MonoBehaviour {

	void Start () {
	}
	
	void Update () {
	}
}
