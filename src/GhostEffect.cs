using DG.Tweening;
using UnityEngine;

/// <summary>
/// Afterimage trail: while enabled, every interval seconds it leaves a copy of the source sprite
/// where it stands, which fades out over fadeTime and is destroyed.
/// </summary>
public class GhostEffect : MonoBehaviour
{
    public SpriteRenderer source;
    public float interval = 0.05f;
    public float fadeTime = 0.25f;
    public Color color = new Color(1f, 1f, 1f, 0.5f);

    private float _elapsed;

    private void Awake()
    {
        if (!source)
        {
            source = transform.parent ? transform.parent.GetComponentInChildren<SpriteRenderer>() : GetComponent<SpriteRenderer>();
        }
    }

    private void OnEnable()
    {
        // The first copy is left on the first frame after enabling.
        _elapsed = interval;
    }

    private void Update()
    {
        _elapsed += Time.deltaTime;
        if (_elapsed < interval || !source || !source.sprite)
        {
            return;
        }
        _elapsed = 0f;

        GameObject ghost = new GameObject("Ghost");
        ghost.transform.position = source.transform.position;
        ghost.transform.rotation = source.transform.rotation;
        ghost.transform.localScale = source.transform.lossyScale;

        SpriteRenderer ghostRenderer = ghost.AddComponent<SpriteRenderer>();
        ghostRenderer.sprite = source.sprite;
        ghostRenderer.flipX = source.flipX;
        ghostRenderer.flipY = source.flipY;
        ghostRenderer.sortingLayerName = source.sortingLayerName;
        ghostRenderer.sortingOrder = source.sortingOrder - 1;
        ghostRenderer.color = color;
        ghostRenderer.DOFade(0f, fadeTime).OnComplete(() => Destroy(ghost));
    }
}
