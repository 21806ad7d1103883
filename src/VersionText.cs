using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public static class myExtensions
{
    public static DateTime GetLinkerTime(this Assembly assembly)
    {
        string filePath = assembly.Location;
        const int c_PeHeaderOffset = 60;
        const int c_LinkerTimestampOffset = 8;

        byte[] b = new byte[2048];

        using (FileStream s = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            s.Read(b, 0, 2048);
        }

        int i = BitConverter.ToInt32(b, c_PeHeaderOffset);
        int secondsSince1970 = BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);

        DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        DateTime linkTimeUtc = dt.AddSeconds(secondsSince1970);

        return linkTimeUtc;
    }
}

public class VersionText : MonoBehaviour
{
    private void Start()
    {
        Text thisText = GetComponent<Text>();
        if (thisText == null)
        {
            return;
        }

        TextAsset versionAsset = Resources.Load<TextAsset>("Version");
        thisText.text = "Build " + (versionAsset != null ? ResourcebaseFixer.readnums(versionAsset.text, 1)[0].ToString() : string.Empty);

        thisText.text += "  [";
        string suffix = string.Empty;
#if SUB_BUILD
        suffix += "SUB-";
#else
        suffix += "FINAL-";
#endif
#if LAUNCH_STAGING
        suffix += "LS-";
#endif
#if UNITY_ANDROID
        suffix += "DROID-";
#elif UNITY_IOS
        suffix += "IOS-";
#endif
        if (Debug.isDebugBuild)
        {
            suffix += "DBG-";
        }
        thisText.text += suffix.Substring(0, Math.Max(0, suffix.Length - 1)) + "]";

		try
		{
		    thisText.text += " " + GetType().Assembly.GetLinkerTime();
		}
		catch (Exception)
		{
		}

        PSLog.Log(PSLog.FileFlag.Game, PSLog.Level.Normal, "Build version: " + thisText.text);
    }
}
