/*
 * Analytics entry points; CallAndroidMethod has an empty body, so the timing call forwards to
 * nothing and AnalyticLogEvents does nothing.
 */
using UnityEngine;

public class TrackingService
{
    public static void CallAndroidMethod(string methodName, params object[] args)
    {
    }

    public static void AnalyticLogEvents(string category, string action, string label, long logValue)
    {
    }

    public static void AnalyticLogTiming(string category, long logValue, string name, string label)
    {
        CallAndroidMethod("analyticLogTiming", category, logValue, name, label);   
	}
}
