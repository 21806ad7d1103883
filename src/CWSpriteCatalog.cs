/*
 * Resolves sprites by size and name from a newline-separated name list in Resources. Depending on
 * the entry, a sprite comes from an atlas container prefab or, for Huge entries without an atlas,
 * from a loose sprite file. Each size's list is parsed once and cached in two static dictionaries.
 * Huge sprites are counted per Image holder so the asset can be unloaded when its last holder
 * releases it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;

public class CWSpriteCatalog : MonoBehaviour
{
    readonly static string[] m_hugeSpritePaths = new string[] { "Assets/resources/Sprites/huge/alpha_compressed_mip" };

    const string m_atlasContainerPathPrefix = "managers/SpriteContainerByAtlas_";
    const string m_nameCacheFilePath = "managers/SpriteContainerList";

    /// <summary>
    /// Keyed by size, each entry with its size field stripped; for example, the line
    /// Huge,foo,atlas1 is stored as foo,atlas1.
    /// </summary>
    static Dictionary<eSpriteSize, string[]> m_spriteList = new Dictionary<eSpriteSize, string[]>();
    /// <summary>
    /// Keyed by size, only the name field of each entry, such as foo; the slot stays null for a
    /// line with no comma.
    /// </summary>
    static Dictionary<eSpriteSize, string[]> m_spriteListTrimmed = new Dictionary<eSpriteSize, string[]>();

    public static string[] getSpriteNames(eSpriteSize spriteSize, bool trimNameOnly)
    {
        string[] loadedSpriteNames = null;
        string[] trimmedNames = null;
        bool shouldLoadSpriteNames = false;

        // Only the requested cache is checked, but a miss re-parses the file and refills both
        // caches for that size.
        if (trimNameOnly)
            shouldLoadSpriteNames = !m_spriteListTrimmed.TryGetValue(spriteSize, out trimmedNames);
        else
            shouldLoadSpriteNames = !m_spriteList.TryGetValue(spriteSize, out loadedSpriteNames);

        if (shouldLoadSpriteNames == true)
        {
            var spriteSizeStr = spriteSize.ToString();

            var nameCacheFile = Resources.Load<TextAsset>(m_nameCacheFilePath);
            // Keeps only the lines that begin with the size's enum name.
            loadedSpriteNames = nameCacheFile.text.Split(new char[] { '\n' }).Where(x => x.StartsWith(spriteSizeStr)).ToArray();
            trimmedNames = new string[loadedSpriteNames.Length];
            for (int ix = 0, end = loadedSpriteNames.Length; ix < end; ++ix)
            {
                var separatedArr = loadedSpriteNames[ix].Split(new char[] { ',' });
                if (separatedArr.Length > 1)
                {
                    trimmedNames[ix] = separatedArr[1];
                    int firstCommaIdx = loadedSpriteNames[ix].IndexOf(',');
                    // Cuts everything up to the first comma, which is the size field; a line
                    // without a comma keeps its size prefix.
                    loadedSpriteNames[ix] = loadedSpriteNames[ix].Substring(firstCommaIdx + 1);
                }
            }

            m_spriteListTrimmed[spriteSize] = trimmedNames;
            m_spriteList[spriteSize] = loadedSpriteNames;
        }

        return trimNameOnly ? trimmedNames : loadedSpriteNames;
    }

    public static Sprite getSprite(eSpriteSize spriteSize, string spriteName)
    {
        Sprite spriteToReturn = null;

        if (string.IsNullOrEmpty(spriteName) == true)
        {
            return spriteToReturn;
        }

        // find sprite size fit name
        string foundName = getSpriteNames(spriteSize, false).FirstOrDefault(x => x.Split(new char[] { ',' })[0].TrimEnd('\r') == spriteName);
        // The name field is compared after trimming a trailing carriage return, so an entry with
        // no atlas field still matches in a file saved with CRLF endings; a miss returns null.
        if (string.IsNullOrEmpty(foundName) == true)
        {
            return spriteToReturn;
        }

        var separatedArr = foundName.Split(new char[] { ',' });
        if (separatedArr.Length > 1)
        {
            // For example, foo,atlas1 loads managers/SpriteContainerByAtlas_atlas1 and then looks
            // up the sprite named foo in that container.
            var spriteContainerPath = string.Format("{0}{1}", m_atlasContainerPathPrefix, separatedArr[1]);
            var spriteContainerPrefab = Resources.Load<GameObject>(spriteContainerPath);
            if (spriteContainerPrefab == null)
            {
                return spriteToReturn;
            }

            var spriteContainer = spriteContainerPrefab.GetComponent<CWSpriteAtlasContainer>();
            if (spriteContainer != null)
            {
                spriteToReturn = spriteContainer.m_sprites.FirstOrDefault(x => x != null && x.name == spriteName);
            }
        }
        else if (spriteSize == eSpriteSize.Huge)
        {
            // The Assets/resources/ prefix is removed because Resources.Load paths are relative to
            // a Resources folder; entries without an atlas resolve only for Huge size.
            var realfoundName = string.Format("{0}/{1}", m_hugeSpritePaths[0].Replace("Assets/resources/", string.Empty), spriteName);
            spriteToReturn = Resources.Load<Sprite>(realfoundName);
        }

        return spriteToReturn;
    }

    // a hand-made "Smart Release"
    static Dictionary<Sprite, HashSet<Image>> m_hugeSpriteUsages = new Dictionary<Sprite, HashSet<Image>>();
    /// <summary>
    /// The usage set is created on first use; adding the same Image twice counts it once.
    /// </summary>
    public static void registerHugeSprite(Image holderimage, Sprite sprite)
    {
        if (sprite == null)
            return;

        HashSet<Image> usageSet;
        if (!m_hugeSpriteUsages.TryGetValue(sprite, out usageSet) || usageSet == null)
            m_hugeSpriteUsages[sprite] = new HashSet<Image>();
        m_hugeSpriteUsages[sprite].Add(holderimage);
    }

    public static void unloadHugeSprite(Image holderimage, Sprite spriteToUnload)
    {
        if (spriteToUnload == null)
            return;

        if (holderimage == null)
            return;

        // Sprites that were never registered stay loaded. UnloadAsset runs whenever a removal
        // leaves the set empty, and the empty set stays in the dictionary.
        if (m_hugeSpriteUsages.ContainsKey(spriteToUnload))
        {
            m_hugeSpriteUsages[spriteToUnload].Remove(holderimage);
            if (m_hugeSpriteUsages[spriteToUnload].Count == 0)
                Resources.UnloadAsset(spriteToUnload);
        }
    }
}
