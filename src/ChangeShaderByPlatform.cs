using DarkTonic.MasterAudio;
using EvsaLin;
using UnityEngine;

public class ChangeShaderByPlatform : MonoBehaviour
{
    private Renderer render;
    // Start is called before the first frame update
    void Start()
    {
        render = gameObject.GetComponent<Renderer>();
        // The material is created but never assigned to the renderer.
        Material mat = new Material(Shader.Find("Sprites/Diffuse Flash"));
    }
}
