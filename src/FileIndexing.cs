using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Index of the data files inside the resources, which the game cannot list at run time: the text
/// resource "fileindex" names one file per line, by its path inside the resources folder
/// ("planets/HomeBase.txt"). Files maps a file name to its path with the leading "Resources/"
/// folder ("HomeBase.txt" -> "Resources/planets/HomeBase.txt"), as PlayfieldData expects.
/// </summary>
public static class FileIndexing
{
	public const string c_indexResource = "fileindex";

	private static Dictionary<string, string> m_files = null;

	public static Dictionary<string, string> Files
	{
		get
		{
			if (m_files == null)
			{
				Init();
			}
			return m_files;
		}
	}

	public static void Init()
	{
		m_files = new Dictionary<string, string>();
		TextAsset index = Resources.Load<TextAsset>(c_indexResource);
		if (index == null)
		{
			Debug.LogWarning("FileIndexing: no resource " + c_indexResource + "; no data file is indexed");
			return;
		}
		foreach (string rawLine in index.text.Split('\n'))
		{
			string line = rawLine.Trim().Replace('\\', '/');
			if (line.Length == 0 || line.StartsWith("#"))
			{
				continue;
			}
			string fileName = line.Substring(line.LastIndexOf('/') + 1);
			// The first entry of a name wins, like the first match of a resource lookup.
			if (!m_files.ContainsKey(fileName))
			{
				m_files[fileName] = "Resources/" + line;
			}
		}
	}

	public static void reset()
	{
		m_files = null;
	}
}
