using UnityEngine;
using System;

/*
 * OBJECTPOOL (Generic Class)
 *
 * An Unoptimised Object Pooling script.  Class-independent.
 *
 */
public sealed class ObjectPool<TObject> where TObject : new()
{
    //Generic pool, of generic class objects
    private TObject[] m_pool;
    
    //Index of the next free object in the pool
    private int m_nextIndex;
    
    //How many items to expand the pool by if there is nothing left in the cache
    private int m_growSize = 20;
    
    //Create the pool with a set size
    public ObjectPool(int size) {
        resize(size, false);
    }

    /// <summary>
    /// A growSize of zero or less makes allocate return default once the pool is used up instead of
    /// growing.
    /// </summary>
    public ObjectPool(int size, int growSize) {
        m_growSize = growSize;
        resize(size, false);
    }

    public int length {
        get { return m_pool.Length; }
    }

    public int available {
        get { return m_pool.Length - m_nextIndex; }
    }

    public int allocated {
        get { return m_nextIndex; }
    }
    
    //Get an object from the pool
    public TObject allocate() {
        // Objects are handed out from index 0 upward, so slots below m_nextIndex are in use.
        TObject obj = default(TObject);
            //Pool full?
        if(m_nextIndex >= m_pool.Length) {
            //Should we grow?
            //Pointer is expressed in terms of objects, so, using the pool length
         if(m_growSize > 0)
            resize(m_pool.Length + m_growSize, true);
            else
                return obj;
        }
        //Should always be true, but added for safety
        if(m_nextIndex >= 0 && m_nextIndex < m_pool.Length) {
            //Grab the object
            obj = m_pool[m_nextIndex];
            //Move pointer up one
            m_nextIndex++;
            return obj;
        }
        return obj;
    }
    
    //Return an object to the pool
    public void release(TObject instance) {
        //Use pointer to determine where to stick this object, no searching required
        if(m_nextIndex > 0) {
            //Move pointer back down
            m_nextIndex--;
            //Insert object back into pool
            m_pool[m_nextIndex] = instance;
        }
    }
    
    //Reset the pool
    public void reset() {
        // With no pool yet, reset builds one of growSize objects; otherwise it keeps the current
        // length.
        int size = m_growSize;
        //Growing pool size or simple reset?
        if(m_pool != null)
            size = m_pool.Length;

        // Throws away every object, including ones still handed out, and refills with new ones.
        resize(size, false);
        m_nextIndex = 0;
    }
    
    //Reallocate the pool, destroying all objects and references within
    //so that all objects are fresh when returned
    public void resize(int rSize, bool rCopyExisting) {
        lock(this) {
            int oldSize = 0;
            // Copying keeps existing objects; only slots past the old length get fresh instances,
            // e.g. 20 to 40 fills 20 new ones.
            TObject[] newPool = new TObject[rSize];
            if(m_pool != null) {
                if(rCopyExisting) {
                    oldSize = m_pool.Length;
                    Array.Copy(m_pool, newPool, Math.Min(oldSize, rSize));
                }
            }
            for(int i = oldSize; i < rSize; i++) {
                //Fill the pool with fresh objects
                newPool[i] = new TObject();
            }
            
            m_pool = newPool;
        }
    }
}
