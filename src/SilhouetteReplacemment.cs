/*
 * Draws a silhouette of the hero wherever certain sprites in the Default sorting layer sort above
 * it. Each loaded scene adds its SpriteDepthOrderRender renderers to a list, and destroyed entries
 * are pruned when a scene unloads. Every LateUpdate rebuilds a command buffer that the camera runs
 * after all other rendering. The buffer draws the hero with the mask material, then each listed
 * renderer sorted above the hero with the camera material, then the hero mask again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class SilhouetteReplacemment : MonoBehaviour
{
    public Shader silhouetteShaderMask;
    public Shader silhouetteShaderCamera;

    private Color _transparent = new Color(0, 0, 0, 0);

    private Camera _camera;
    private CommandBuffer _commandBuffer;
    private List<Renderer> _renderers;
    private Material _silhouetteMaskMat;
    private Material _silhouetteCameraMat;
    private SpriteDepthOrderRender _heroMerchantDepthOrderer;

    void Awake()
    {
        SceneManager.sceneLoaded += SceneManager_sceneLoaded;
        SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
        _renderers = new List<Renderer>();
        _commandBuffer = new CommandBuffer();
        // Both shaders must be assigned before Awake runs, because the materials are built from
        // them here.
        _silhouetteMaskMat = new Material(silhouetteShaderMask);
        _silhouetteCameraMat = new Material(silhouetteShaderCamera);

        _camera = GetComponent<Camera>();
        // A Camera component must be on this same object for the buffer to be attached.
        _camera.AddCommandBuffer(CameraEvent.AfterEverything, _commandBuffer);

    }


    private void SceneManager_sceneUnloaded(Scene scene)
    {
        // Destroyed renderers compare equal to null in Unity, so this removes the ones that went
        // away with the unloaded scene.
        _renderers.RemoveAll(x => x == null);
    }

    private void SceneManager_sceneLoaded(Scene scene, LoadSceneMode sceneLoadMode)
    {
        // Renderers already in the list and assets that belong to no scene are skipped. Each
        // renderer must have a Renderer component, or the layer check below fails.
        _renderers.AddRange(new List<SpriteDepthOrderRender>(Resources.FindObjectsOfTypeAll<SpriteDepthOrderRender>())
            .ConvertAll<Renderer>(sdor => sdor.GetComponent<Renderer>()).FindAll(x => x.sortingLayerName == "Default"
                && x.gameObject.scene.IsValid() && !_renderers.Contains(x)));
    }

    void LateUpdate()
    {
        if (!_heroMerchantDepthOrderer && HeroMerchant.Instance)
        {
            _heroMerchantDepthOrderer = HeroMerchant.Instance.depthOrderer;
        }


        // The buffer is rebuilt every frame, so current sorting orders are read fresh each time.
        _commandBuffer.Clear();

        if (_heroMerchantDepthOrderer)
        {
            _commandBuffer.DrawRenderer(_heroMerchantDepthOrderer.GetComponent<Renderer>(), _silhouetteMaskMat);

            for (int i = 0; i < _renderers.Count; ++i)
            {
                Renderer ren = _renderers[i];
                // Only renderers with a strictly higher sortingOrder get the camera material. For
                // example, with the hero at order 10, a renderer at 10 is skipped and one at 11 is
                // drawn.
                if (ren && ren.sortingOrder > _heroMerchantDepthOrderer.sortingOrder)
                {
                    _commandBuffer.DrawRenderer(_renderers[i], _silhouetteCameraMat);
                }
            }

            _commandBuffer.DrawRenderer(_heroMerchantDepthOrderer.GetComponent<Renderer>(), _silhouetteMaskMat);
        }
    }
}
