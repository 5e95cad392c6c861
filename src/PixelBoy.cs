/*
 * Pixelates the camera image by copying it into a small point-filtered buffer that is w pixels
 * wide and stretching that buffer back over the screen.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/PixelBoy")]
public class PixelBoy : MonoBehaviour
{
	public int w = 720; int h;
	
	// Use this for initialization
	protected void Start () {
		if(!SystemInfo.supportsImageEffects)
		{
			this.enabled=false;
			return;
		}
	}
	
	void Update () {
		float ratio = (float)Camera.main.pixelHeight / (float)Camera.main.pixelWidth;
		// Keeps the screen's aspect ratio. For example, with w at 720 on a 1920×1080 view, the
		// ratio is 0.5625 and h becomes 405.
		h = Mathf.RoundToInt(w * ratio);
	}
	
	// Postprocess the image.
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		source.filterMode = FilterMode.Point;
		RenderTexture buffer = RenderTexture.GetTemporary(w, h, -1);
		buffer.filterMode = FilterMode.Point;


		Graphics.Blit(source, buffer);
		Graphics.Blit(buffer, destination);
		
		RenderTexture.ReleaseTemporary(buffer);
	}
}
