/*
 * Static hub in which onUpdateSample forwards an int to every subscriber of
 * OnSampleUpdatedHandler, and ResetEvents drops all subscribers.
 */
using UnityEngine;

public static class EventDispatcher
{
    public delegate void OnAttributeUpdatedDelegate(int new_value);
    public static OnAttributeUpdatedDelegate OnSampleUpdatedHandler;

    public static void ResetEvents()
    {
        OnSampleUpdatedHandler = null;
    }

    public static void onUpdateSample(int new_sample_value)
    {
        // Skips the call when nobody has subscribed.
        if (OnSampleUpdatedHandler != null)
            OnSampleUpdatedHandler(new_sample_value);
    }
}
