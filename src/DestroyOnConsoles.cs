using UnityEngine;

public class DestroyOnConsoles : MonoBehaviour {
	void Start () {
#if UNITY_PS3 || UNITY_PSMOBILE || UNITY_PSP2
        this.gameObject.SetActive (false);
#endif
	}

}
