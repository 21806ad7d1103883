using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks items at random in proportion to their weights.
/// </summary>
public static class WeightedRandom
{
    public static WeightedRandom<T> From<T>(Dictionary<T, int> weights)
    {
        return new WeightedRandom<T>(weights);
    }
}

public class WeightedRandom<T>
{
    readonly List<KeyValuePair<T, int>> m_items = new List<KeyValuePair<T, int>>();
    readonly int m_totalWeight;

    public WeightedRandom(Dictionary<T, int> weights)
    {
        foreach (KeyValuePair<T, int> pair in weights)
        {
            // Items of weight 0 or less are never picked.
            if (pair.Value > 0)
            {
                m_items.Add(pair);
                m_totalWeight += pair.Value;
            }
        }
    }

    /// <summary>
    /// One item, each with the chance weight / total weight; the default when no item has weight.
    /// </summary>
    public T takeOne()
    {
        if (m_totalWeight <= 0)
        {
            return default(T);
        }
        int r = Random.Range(0, m_totalWeight);
        foreach (KeyValuePair<T, int> pair in m_items)
        {
            if (r < pair.Value)
            {
                return pair.Key;
            }
            r -= pair.Value;
        }
        return m_items[m_items.Count - 1].Key;
    }
}
