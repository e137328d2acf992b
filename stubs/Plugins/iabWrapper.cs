// Stand-in for the Google Play in-app billing plug-in (the AppPlugin/iabWrapper object): no billing service here,
// so every purchase is answered unpaid (ret[0] == false). Only a test's own call to SetPaidForTest makes the next one paid.
using System;
using System.Collections.Generic;
using UnityEngine;

public class iabWrapper : MonoBehaviour
{
    private static readonly object gate = new object();
    private static bool nextPaid;
    private static readonly HashSet<string> paidTokens = new HashSet<string>();

    // The plug-in's object lives across scenes, as the real plug-in keeps it (the game finds it after "MainMenu" loads).
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    // For tests only: the next purchase is answered paid, with a purchase token that consume_inapp accepts once.
    public static void SetPaidForTest()
    {
        lock (gate)
        {
            nextPaid = true;
        }
    }

    // Answers { paid, sku, purchaseToken } at once; unpaid unless a test armed SetPaidForTest.
    public static void purchase(string sku, int id, string payload, Action<object[]> callback)
    {
        string token = string.Empty;
        bool paid;
        lock (gate)
        {
            paid = nextPaid;
            nextPaid = false;
            if (paid)
            {
                token = "test-" + Guid.NewGuid().ToString("N");
                paidTokens.Add(token);
            }
        }
        Debug.Log("iabWrapper: purchase " + sku + " (" + payload + ") " + (paid ? "paid by a test" : "unpaid, no billing service"));
        if (callback != null)
        {
            callback(new object[] { paid, sku, token });
        }
    }

    // Answers { consumed, sku }: true only for a token a paid purchase gave out and not yet consumed.
    public static void consume_inapp(string sku, string purchaseToken, Action<object[]> callback)
    {
        bool consumed;
        lock (gate)
        {
            consumed = purchaseToken != null && paidTokens.Remove(purchaseToken);
        }
        Debug.Log("iabWrapper: consume_inapp " + sku + (consumed ? " consumed" : " refused, not a paid purchase"));
        if (callback != null)
        {
            callback(new object[] { consumed, sku });
        }
    }

    // Logs the purchase message the game has committed (or given up on); there is nothing to consume here.
    public void iabConsume(string msg)
    {
        Debug.Log("iabWrapper: iabConsume " + msg);
    }
}
