// Stand-in for the Google Analytics v4 Unity plug-in (GoogleAnalyticsV4 and its hit builders):
// hits are taken into a queue while a session is open and DispatchHits empties it; nothing is
// sent anywhere.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    readonly List<string> pendingHits = new List<string>();
    bool sessionOpen;

    public void StartSession()
    {
        sessionOpen = true;
        Take("session start");
    }

    public void StopSession()
    {
        Take("session end");
        sessionOpen = false;
    }

    public void LogScreen(string title) { Take("screen " + title); }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        LogEvent(new EventHitBuilder().SetEventCategory(eventCategory).SetEventAction(eventAction).SetEventLabel(eventLabel).SetEventValue(value));
    }

    public void LogEvent(EventHitBuilder builder) { Take("event " + builder); }
    public void LogItem(ItemHitBuilder builder) { Take("item " + builder); }
    public void LogException(ExceptionHitBuilder builder) { Take("exception " + builder); }

    /// <summary>"Sends" the queued hits: they are dropped, as there is no service to reach.</summary>
    public void DispatchHits() { pendingHits.Clear(); }

    void Take(string hit)
    {
        if (sessionOpen)
            pendingHits.Add(hit);
    }
}

public class EventHitBuilder
{
    string category, action, label;
    long value;

    public EventHitBuilder SetEventCategory(string eventCategory) { category = eventCategory; return this; }
    public EventHitBuilder SetEventAction(string eventAction) { action = eventAction; return this; }
    public EventHitBuilder SetEventLabel(string eventLabel) { label = eventLabel; return this; }
    public EventHitBuilder SetEventValue(long eventValue) { value = eventValue; return this; }

    public override string ToString() { return category + "/" + action + "/" + label + "/" + value; }
}

public class ItemHitBuilder
{
    string transactionID, sku, name;
    double price;
    long quantity;

    public ItemHitBuilder SetTransactionID(string id) { transactionID = id; return this; }
    public ItemHitBuilder SetSKU(string itemSku) { sku = itemSku; return this; }
    public ItemHitBuilder SetName(string itemName) { name = itemName; return this; }
    public ItemHitBuilder SetPrice(double itemPrice) { price = itemPrice; return this; }
    public ItemHitBuilder SetQuantity(long itemQuantity) { quantity = itemQuantity; return this; }

    public override string ToString() { return transactionID + "/" + sku + "/" + name + "/" + price + "x" + quantity; }
}

public class ExceptionHitBuilder
{
    string description;

    public ExceptionHitBuilder SetExceptionDescription(string exceptionDescription) { description = exceptionDescription; return this; }

    public override string ToString() { return description; }
}
