/*
 * Waits for Unity's splash screen to finish, then after timeToLoadFirstScene seconds replaces the
 * current scene with the scene named "Managers".
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class ReviewScreenBehaviour : MonoBehaviour
{
  public float timeToLoadFirstScene = 3.0f;
  
  public IEnumerator Start()
  {
    while (!SplashScreen.isFinished)
    {
      yield return null;
    }

    // Invoke finds the method by its name string, so renaming LoadFirstGameScene breaks this call
    // without a compile error.
    Invoke("LoadFirstGameScene", timeToLoadFirstScene);
  }
  
  public void LoadFirstGameScene()
  {
    Debug.Log("Loading managers");
    SceneManager.LoadScene("Managers");
  }
}
