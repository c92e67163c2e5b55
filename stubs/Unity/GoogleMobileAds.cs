// Stand-in for the Google Mobile Ads types that src/GoogleMobileAds/Common/IAdLoaderClient.cs names.
// No ad is ever shown.
using System;

namespace GoogleMobileAds.Api
{
    public class AdRequest
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class CustomNativeEventArgs : EventArgs
    {
    }
}
