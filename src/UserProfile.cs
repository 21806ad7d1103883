/*
 * Scopes PlayerPrefs keys and persistent file names to the current player by prefixing
 * CWPlayer.m_playerid and an underscore, so several players on one device keep separate values.
 * Every accessor forwards to the PlayerPrefs call of the same name with its key passed through
 * prkey, and Save flushes the prefs to disk.
 */
using System.IO;

using UnityEngine;

using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

public static class UserProfile {

	// Prefixes a key with the player id
	public static string prkey(string key) {
		// Example: player id 42 and key "sound" give "42_sound"; a value written under one id
		// cannot be read back after the id changes.
		return CWPlayer.m_playerid + "_" + key;
	}

    public static string getPersistentUserPath(string fname)
    {
		// The file name, not the directory, carries the player prefix, so all players share
		// persistentDataPath.
		return Path.Combine(Application.persistentDataPath, prkey(fname));
    }

    public static void SetString(string key, string value)
    {
        PlayerPrefs.SetString(prkey(key), value);
    }

    public static string GetString(string key)
    {
        // A missing key yields the PlayerPrefs default: an empty string here, 0 from GetFloat and
        // GetInt.
        return PlayerPrefs.GetString(prkey(key));
    }

    public static string GetString(string key, string defaultValue)
    {
        return PlayerPrefs.GetString(prkey(key), defaultValue);
    }

    public static void SetFloat(string key, float value)
    {
        PlayerPrefs.SetFloat(prkey(key), value);
    }

    public static float GetFloat(string key)
    {
        return PlayerPrefs.GetFloat(prkey(key));
    }

    public static float GetFloat(string key, float defaultValue)
    {
        return PlayerPrefs.GetFloat(prkey(key), defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(prkey(key), value);
    }

    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(prkey(key));
    }
    public static int GetInt(string key, int defaultValue)
    {
        return PlayerPrefs.GetInt(prkey(key), defaultValue);
    }

    public static bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(prkey(key));
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(prkey(key));
    }

    public static void Save()
    {
        // Flushes every PlayerPrefs value, not only this player's keys.
        PlayerPrefs.Save();
    }
}
