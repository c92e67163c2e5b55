using System;
using System.Collections.Generic;

using GoogleMobileAds.Api;
using GoogleMobileAds.Common;
using UnityEngine;

namespace GoogleMobileAds.Common
{
    // Constructs and loads ads.
    public interface IAdLoaderClient
    {
        // Called when an ad request failed to load.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        /// <summary>
        /// Called when a custom native template ad requested through LoadAd has loaded; a failed
        /// request raises OnAdFailedToLoad instead.
        /// </summary>
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        // Loads an ad.
        void LoadAd(AdRequest request);
    }

    // Defines the native custom template ad client interface.
    public interface ICustomNativeTemplateClient
    {
        // Gets the id of the native custom template used by the native custom template ad.
        string GetTemplateId();

        // Retrieves the image for the given key as a byte array.
        byte[] GetImageByteArray(string key);

        // Gets the list of available custom asset names.
        List<string> GetAvailableAssetNames();

        // Retrieves the text associated with this native custom template ad given the asset key.
        string GetText(string key);

        // Performs the click action for the asset with the given name.
        void PerformClick(string assetName);

        // Records an impression for the given native custom template ad.
        void RecordImpression();
    }

    // Defines the mobile ads client interface.
    public interface IMobileAdsClient
    {
        // Initializes the MobileAds with the given app ID.
        void Initialize(string appId);

        // Sets the application volume to a value between 0.0f(silent) to 1.0f(current device volume).
        void SetApplicationVolume(float volume);

        // Mutes or unmutes application volume.
        void SetApplicationMuted(bool muted);

    }
}
