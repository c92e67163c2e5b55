namespace GoogleMobileAds.Api
{
    // The request's user gender to be sent to the mediation adapters.
    public enum Gender
    {
        /// <summary>
        /// Zero, so an unset Gender value reads as Unknown.
        /// </summary>
        Unknown = 0,
        Male = 1,
        Female = 2,
    }
}
