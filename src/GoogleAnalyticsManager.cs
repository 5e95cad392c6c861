/*
 * Wraps a GoogleAnalyticsV4 component behind a single instance reached through the static Instance
 * field, which is set in Awake. Start opens the session and begins a coroutine that calls
 * DispatchHits every hitDispatcherTime seconds. The public Log methods build hits and hand them to
 * the component, and quitting the application stops the session.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsManager : MonoBehaviour
{
  public static GoogleAnalyticsManager Instance;
  public GoogleAnalyticsV4 googleAnalytics;
  public bool isTesting = false;
  public float hitDispatcherTime = 20.0f;

  private void Awake()
  {
    // A second copy destroys its whole GameObject, so Instance keeps pointing at the first one.
    if (Instance != null)
    {
      Destroy(gameObject);
    }
    else
    {
      Instance = this;
    }
  }

  private void Start()
  {
    googleAnalytics.StartSession();

    StartCoroutine(DispatchHits(hitDispatcherTime));

    if (isTesting)
    {
      TestLogs();
    }
  }

  private void TestLogs()
  {
    Debug.Log("Testing Google Analytics");

    LogScreen("Menu Screen");
    LogEvent("Achievement", "Unlocked", "Slay 10 dragons", 5, null);

    LogSinglePurchase("compraTestId", "ItemId", "ItemName", 30.0f, 1);
  }

  public void LogEvent(EventHitBuilder hit)
  {
    googleAnalytics.LogEvent(hit);
  }

  public void LogEvent(string category, string action, string label, long value, Dictionary<string, object> amplitudeProperties = null)
  {
    googleAnalytics.LogEvent(category, action, label, value);
  }

  public void LogScreen(string screenName)
  {
    googleAnalytics.LogScreen(screenName);
  }

  public void LogSinglePurchase(string transactionId, string boughtItemId, string boughtItemName, float price, long quanity)
  {
    googleAnalytics.LogItem(new ItemHitBuilder()
        .SetTransactionID(transactionId)
        .SetSKU(boughtItemId)
        .SetName(boughtItemName)
        .SetPrice(price)
        .SetQuantity(quanity));
  }

  public void LogException(string exceptionMessage)
  {
    googleAnalytics.LogException(new ExceptionHitBuilder().SetExceptionDescription(exceptionMessage));
  }

  /// <summary>
  /// Dispatches at once, then again every time seconds, until this component's GameObject is
  /// disabled or destroyed, which stops its coroutines.
  /// </summary>
  IEnumerator DispatchHits(float time)
  {
    while(true)
    {
      googleAnalytics.DispatchHits();
      yield return new WaitForSeconds(time);
    }
  }

  void OnApplicationQuit()
  {
    googleAnalytics.StopSession();
  }
}
