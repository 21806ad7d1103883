using System;
using System.Collections.Generic;

/// <summary>
/// An element of a PriorityQueue: it keeps its slot in the queue's heap, and CompareTo above 0
/// means it goes before the other.
/// </summary>
public interface IPriorityQueueElem<T> : IComparable<T>
{
    int index { get; set; }
}

/// <summary>
/// Binary heap giving the element of highest priority first. Each element carries its heap slot,
/// so contains and updateItem need no search.
/// </summary>
public class PriorityQueue<T> where T : class, IPriorityQueueElem<T>
{
    readonly List<T> m_items;

    public PriorityQueue(int capacity)
    {
        m_items = new List<T>(Math.Max(capacity, 0));
    }

    public int count
    {
        get { return m_items.Count; }
    }

    public void add(T item)
    {
        item.index = m_items.Count;
        m_items.Add(item);
        siftUp(item.index);
    }

    public T removeFirst()
    {
        T first = m_items[0];
        int last = m_items.Count - 1;
        swap(0, last);
        m_items.RemoveAt(last);
        if (m_items.Count > 0)
        {
            siftDown(0);
        }
        first.index = -1;
        return first;
    }

    public bool contains(T item)
    {
        // An element's slot may be left over from another queue, so the slot must hold it.
        int i = item.index;
        return i >= 0 && i < m_items.Count && ReferenceEquals(m_items[i], item);
    }

    /// <summary>
    /// Moves an element whose priority rose towards the front.
    /// </summary>
    public void updateItem(T item)
    {
        if (contains(item))
        {
            siftUp(item.index);
        }
    }

    void siftUp(int i)
    {
        while (i > 0)
        {
            int parent = (i - 1) / 2;
            if (m_items[i].CompareTo(m_items[parent]) <= 0)
            {
                break;
            }
            swap(i, parent);
            i = parent;
        }
    }

    void siftDown(int i)
    {
        int n = m_items.Count;
        while (true)
        {
            int best = i;
            int l = 2 * i + 1;
            int r = l + 1;
            if (l < n && m_items[l].CompareTo(m_items[best]) > 0)
            {
                best = l;
            }
            if (r < n && m_items[r].CompareTo(m_items[best]) > 0)
            {
                best = r;
            }
            if (best == i)
            {
                return;
            }
            swap(i, best);
            i = best;
        }
    }

    void swap(int a, int b)
    {
        T t = m_items[a];
        m_items[a] = m_items[b];
        m_items[b] = t;
        m_items[a].index = a;
        m_items[b].index = b;
    }
}
