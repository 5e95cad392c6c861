using UnityEngine;

public class PixelGridUtilities
{
    /// <summary>
    /// Sentinel returned when no snapped position can be computed. Callers compare against it by
    /// value, as SetPositionPP does.
    /// </summary>
    public static Vector3 invalidPosition = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
    private const float epsilon = 0.00001f;
    
    public PixelGridUtilities() {}
    
    // ---------------------------------------------------
    // GetPositionPP
    
    /// <summary>
    /// Gets the given transform's TRUE position, relevant to a Sprite's width. That is, the currently set position, rounded to the nearest pixel.
    /// Setting the transform's position to the return value will result in a 0 delta when position.x % (1f / pixelsToUnits) is sampled.
    /// </summary>
    public static Vector3 GetPositionPP (Transform t, Camera relativeToCamera = null, float pixelsToUnits = 100f)
    {
        return GetPositionPP (t, GetAnchorPositionFromCamera(relativeToCamera), pixelsToUnits);
    }

    /// <summary>
    /// Similar to the other GetPositionPP variant that takes a Transform, except this variant takes a world anchor position in order to calculate where a Transform sits on a pixel grid rooted at this world point. The other GetPositionPP method uses the local orign of the camera instead.
    /// </summary>
    public static Vector3 GetPositionPP (Transform t, Vector3 anchorPosition, float pixelsToUnits = 100f)
    {
        if (t == null) {
            Debug.Log ("Transform is null when trying to get pixel perfect position. Returning invalidPosition.");
            return invalidPosition;
        }

        // If there's a Renderer attached to this object, use its bounding box to help us snap the transform to a
        //   position that retains pixel-perfect alignment between the object and the pixel grid.
        Renderer rend = t.GetComponent<Renderer>();
        if (rend != null) {
            return GetPositionPP_Renderer (t, rend, anchorPosition, pixelsToUnits);
        }
        // A Renderer takes precedence; the camera path is used only when the object has none.
        Camera cam = t.GetComponent<Camera>();
        if (cam != null) {
            return GetPositionPP_Camera(t, anchorPosition, pixelsToUnits);
        }

        // Objects with neither a Renderer nor a Camera cannot be snapped.
        return invalidPosition;
    }

    
    private static Vector3 GetPositionPP_Renderer(Transform t, Renderer renderer, Vector3 anchorPosition, float pixelsToUnits = 100f)
    {
        // World units per pixel. With the default 100 pixels per unit, one pixel is 0.01 units.
        float gridSpacing = 1 / pixelsToUnits;
        // The bounds' lower-left corner, not the pivot, is measured against a grid rooted at the
        // anchor, so the sprite's edges land on pixel lines.
        Vector3 offset = renderer.bounds.min - anchorPosition;
        // Float % keeps the sign of the left operand, so each component lies between -gridSpacing
        // and +gridSpacing. Z is zeroed so depth never changes.
        Vector3 offsetDelta = new Vector3(offset.x % gridSpacing, offset.y % gridSpacing, 0);
        return GetPositionPP_Offset(t, offsetDelta, gridSpacing);
    }


    private static Vector3 GetPositionPP_Camera(Transform t, Vector3 anchorPosition, float pixelsToUnits = 100f)
    {
        float gridSpacing = 1/pixelsToUnits;
        // Measured from the world origin; anchorPosition is not used in this variant.
        Vector3 offsetDelta = new Vector3(t.position.x % gridSpacing, t.position.y % gridSpacing, 0);
        return GetPositionPP_Offset(t, offsetDelta, gridSpacing);
    }


    /// <summary>
    /// Turns a remainder into the nearest correction. A remainder within epsilon of 0 or of
    /// ±gridSpacing counts as already aligned, absorbing float error, and the position is returned
    /// unchanged.
    /// </summary>
    private static Vector3 GetPositionPP_Offset(Transform t, Vector3 offset, float gridSpacing)
    {
        // If all the bounds coordinates are already pixel perfect, we don't need any correction:
        if (gridSpacing - Mathf.Abs(offset.x) < epsilon || Mathf.Abs(offset.x) < epsilon)
        {
            if (gridSpacing - Mathf.Abs(offset.y) < epsilon || Mathf.Abs(offset.y) < epsilon)
            {
                return t.position;
            }
        }

        // wrap offset if below -0.5 or above +0.5
        if (Mathf.Abs(offset.x) > gridSpacing * 0.5f)
        {
            // Keeps the correction within half a pixel, so the result rounds to the nearest line
            // instead of truncating. With spacing 0.01, a remainder of 0.007 becomes -0.003,
            // moving the object 0.003 forward.
            offset.x += Mathf.Sign(offset.x) * -1f * gridSpacing;
        }
        if (Mathf.Abs(offset.y) > gridSpacing * 0.5f)
        {
            offset.y += Mathf.Sign(offset.y) * -1f * gridSpacing;
        }

        // Only x and y change. The whole transform shifts so that the measured point sits on the
        // grid.
        return t.position - offset;
    }
    
    
    
    // ---------------------------------------------------
    // SetPositionPP


    public static void MakePositionPP(Transform t, Camera relativeToCamera = null, float pixelsToUnits = 100f)
    {
        SetPositionPP(t, t.position, relativeToCamera, pixelsToUnits);
    }
    
    public static void MakePositionPP(Transform t, Vector3 anchorPosition, float pixelsToUnits = 100f)
    {
        SetPositionPP(t, t.position, anchorPosition, pixelsToUnits);
    }
    
    /// <summary>
    /// Sets the given Transform's position to a pixel-perfect position relative to the given camera.
    /// </summary>
    public static void SetPositionPP (Transform t, Vector3 position, Camera relativeToCamera = null, float pixelsToUnits = 100f)
    {
        SetPositionPP(t, position, GetAnchorPositionFromCamera(relativeToCamera), pixelsToUnits);
    }

    
    /// <summary>
    /// Sets the given Transform's position to a PixelPerfect position. Uses the anchorPosition which can be determined from the camera.
    /// </summary>
    public static void SetPositionPP (Transform t, Vector3 position, Vector3 anchorPosition, float pixelsToUnits = 100f)
    {
        if (t == null) {
            Debug.Log ("Transform is null when trying to set pixel perfect position");
            return;
        }

        // set to preferred position
        t.position = position;

        // adjust position until it is pixel perfect
        Vector3 pp_pos = GetPositionPP(t, anchorPosition, pixelsToUnits);
        // The position was assigned first because GetPositionPP reads the renderer bounds from the
        // live transform. On invalidPosition, the requested position is kept unsnapped.
        if (pp_pos != invalidPosition) {
            t.position = pp_pos;
        }
    }
    

    // ---------------------------------------------------
    // FixChildrenPositionsPP


    /// <summary>
    /// Finds all Renderers in children and sets their position to a pixel perfect position. Use sparingly, backup your work before use.
    /// Uses GetComponentsInChildren and should be pretty fast, but no guarantees.
    /// </summary>
    public static void FixChildrenPositionPP(Transform t, Camera relativeToCamera = null, bool includeInactive = false, float pixelsToUnits = 100f)
    {
        if (t == null) {
            Debug.Log("Transform is null when trying to set children's pixel perfect position");
            return;
        }

        // Also returns a Renderer on t itself. Each one is snapped on its own.
        Renderer[] renderers = t.GetComponentsInChildren<Renderer>(includeInactive);
        foreach (Renderer rend in renderers)
        {
            MakePositionPP(rend.transform, relativeToCamera, pixelsToUnits);
        }
    }


    // ---------------------------------------------------
    // Misc helpers


    static Vector3 GetAnchorPositionFromCamera(Camera camera)
    {
        // Without a camera argument, the grid is rooted at Camera.main's view.
        if (camera == null) { // We got Null for the relativeToCamera parameter, so let's find a camera
            camera = Camera.main; // Do a Camera.Main on it
            if (camera == null) { // If there are no cameras with the Main tag, bail out
                Debug.LogError("No camera parameter given and main camera could not be found. Can't get pixel-perfect position. Returning invalidPosition.");
                return invalidPosition;
            }
        }

        // Find our offset from the camera
        Vector3 cameraOffset = camera.ViewportToWorldPoint(Vector3.zero);
        // Viewport (0,0) is the camera's bottom-left corner in world space, so the grid lines up
        // with the screen's pixel columns.
        return cameraOffset;
    }
}
