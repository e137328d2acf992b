// Stand-in for the Google Play in-app billing plug-in (the AppPlugin/iabWrapper object): no billing service here,
// so every purchase is answered unpaid (ret[0] == false).
using System;
using UnityEngine;

public class iabWrapper : MonoBehaviour
{
    // The plug-in's object lives across scenes, as the real plug-in keeps it (the game finds it after "MainMenu" loads).
    // The iab_* prefs are the plug-in's: with none written, there is no pending purchase (iab_id -1).
    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        if (!PlayerPrefs.HasKey("iab_id"))
        {
            PlayerPrefs.SetInt("iab_id", -1);
        }
    }

    // Answers { paid, sku, purchaseToken } at once: unpaid, with no purchase token.
    public static void purchase(string sku, int id, string payload, Action<object[]> callback)
    {
        Debug.Log("iabWrapper: purchase " + sku + " (" + payload + ") unpaid, no billing service");
        if (callback != null)
        {
            callback(new object[] { false, sku, string.Empty });
        }
    }

    // Answers { consumed, sku }: never consumed, as no purchase is paid.
    public static void consume_inapp(string sku, string purchaseToken, Action<object[]> callback)
    {
        Debug.Log("iabWrapper: consume_inapp " + sku + " refused, not a paid purchase");
        if (callback != null)
        {
            callback(new object[] { false, sku });
        }
    }

    // Logs the purchase message the game has committed (or given up on); there is nothing to consume here.
    public void iabConsume(string msg)
    {
        Debug.Log("iabWrapper: iabConsume " + msg);
    }
}
