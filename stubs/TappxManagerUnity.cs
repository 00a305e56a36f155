// A stand-in for the ad SDK, not the SDK itself: each call writes one line to standard output.
using System;

public class TappxManagerUnity
{
    public static TappxManagerUnity instance = new TappxManagerUnity();

    public void loadInterstitial() => Console.WriteLine("ad: interstitial loaded");

    public void showInterstitial() => Console.WriteLine("ad: interstitial shown");
}
