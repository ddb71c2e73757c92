// Stand-in for the native share-sheet plugin: the shared text is logged and kept for the host.
using UnityEngine;

public static class NativeShare
{
    /// <summary>The body of the last Share call (null before any).</summary>
    public static string LastShared;

    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app")
    {
        LastShared = body;
        Debug.Log("[NativeShare] " + body + (string.IsNullOrEmpty(url) ? "" : " " + url));
    }
}
