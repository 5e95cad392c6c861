/*
 * Serializable 2D box wrapping a Bounds that encloses the SpriteRenderers under a transform; every
 * accessor drops z.
 */
using UnityEngine;

[System.Serializable]
public class BoundingBox2D {
	private Bounds bounds;
	
	public BoundingBox2D() {}
	
	public BoundingBox2D(Transform parent) {
		bool first = true;
		// GetComponentsInChildren also returns a renderer on the parent itself.
		SpriteRenderer[] sprites = parent.GetComponentsInChildren<SpriteRenderer>();
		foreach(SpriteRenderer sprite in sprites) {
			// The first renderer seeds the box even without a sprite; later ones count only if
			// they have one. With no renderers the box stays at zero size at the origin.
			if(first) {
				bounds = new Bounds(sprite.bounds.center, sprite.bounds.size);
				first = false;
			} else {
				if (sprite.sprite != null) {
                    bounds.Encapsulate(sprite.bounds);
                }
			}
		}
	}
	
	public Vector2 Min {
		get {
			return (Vector2)bounds.min;
		}
	}
	
	public Vector2 Max {
		get {
            return (Vector2)bounds.max;
		}
	}
	
	public Vector2 Center {
		get {
			return GetCenter();
		}
	}
	
	public Vector2 Size {
		get {
			return GetSize();
		}
	}
	
	public Vector2 GetMin() {
		return (Vector2)bounds.min;
	}
	
	public Vector2 GetMax() {
		return (Vector2)bounds.max;
	}
	
	public Vector2 GetCenter() {
		return (Vector2)bounds.center;
	}
	
	public Vector2 GetSize() {
		return (Vector2)bounds.size;
	}
	
	/// <summary>
	/// The point becomes a Vector3 with z 0, so the test also depends on the bounds' z extent.
	/// </summary>
	public bool Contains(Vector2 point) {
        return bounds.Contains(point);
	}
}
