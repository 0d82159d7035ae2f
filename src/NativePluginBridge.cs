/*
 * Proxies for two Android plugin Java interfaces: Java calls the private methods by name, and each
 * forwards to a public delegate that must be assigned before the call.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AlarmCallback : AndroidJavaProxy
{
    public Action<string> onAlarmLoadComplete;
    public Action onAlarmLoadFail;

    public AlarmCallback() : base("com.gigadrillgames.androidplugin.alarm.IAlarmCallback")
    {
    }

    /// <summary>
    /// Method names must match the Java interface, since the proxy dispatches calls by name.
    /// </summary>
    void AlarmLoadComplete(string notifications)
    {
        onAlarmLoadComplete(notifications);
    }

    void AlarmLoadFail()
    {
        onAlarmLoadFail();
    }
}

public class CustomCameraCallback : AndroidJavaProxy
{
    public Action<string> onCaptureImageComplete;
    public Action onCaptureImageCancel;
    public Action onCaptureImageFail;

    public CustomCameraCallback() : base("com.gigadrillgames.androidplugin.camera.ICustomCameraCallback")
    {
    }

    /// <summary>
    /// Receives the image paths as one string and passes it on unparsed.
    /// </summary>
    void CaptureImageComplete(string imagePaths)
    {
        onCaptureImageComplete(imagePaths);
    }

    void CaptureImageCancel()
    {
        onCaptureImageCancel();
    }

    void CaptureImageFail()
    {
        onCaptureImageFail();
    }
}
