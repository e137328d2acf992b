// Stand-in for Google Mobile Ads' AdSize: only named by the game's own GoogleMobileAds.Common interfaces.
namespace GoogleMobileAds.Api
{
    public class AdSize
    {
    }
}
