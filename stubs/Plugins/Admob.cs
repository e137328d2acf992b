// Stand-in for the Admob plug-in (the AppPlugin/AdMob object): no ad service here, so it shows and hides nothing, and logs.
using UnityEngine;

public class Admob : MonoBehaviour
{
    public void ShowAdView()
    {
        Debug.Log("Admob: ShowAdView (stand-in, nothing shown)");
    }

    public void HideAdView()
    {
        Debug.Log("Admob: HideAdView (stand-in, nothing hidden)");
    }
}
