namespace GoogleMobileAds.Api
{
    // The native ad type that will be requested by the ad loader.
    public enum NativeAdType
    {
        /// <summary>
        /// The only type defined; as 0 it is also the default value.
        /// </summary>
        CustomTemplate = 0,
    }
}
