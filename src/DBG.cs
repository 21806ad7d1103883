using System;
using System.Collections.Generic;

/// <summary>
/// Utility for keeping track of local variables that change frequently
/// in particular when dealing with algorithms that operate on many frames.
/// </summary>
public class DBG
{
    private readonly Dictionary<string, IComparable> m_data = new Dictionary<string, IComparable>();
    public DBG() {}

    public void clear()
    {
        m_data.Clear();
    }

    /// <summary>
    /// Update a local variable. If the value is different than the last recorded value an event is printed
    /// in the log.
    /// </summary>
    /// <typeparam name="T">Type of the variable to record</typeparam>
    /// <param name="val">The value to record</param>
    /// <param name="txt">A label for the variable. Can be a formatting string, in which case it is formatted.</param>
    /// <param name="par">Parameters for the formatting string in <paramref name="txt"/>. Ignored if txt is not a formatting string.</param>
    public T VAR<T>(T val, string txt, params object[] par) where T: IComparable
    {
        // txt is always passed through string.Format, so a literal brace in a label must be
        // escaped even when par is empty.
        txt = string.Format(txt, par);
        // A new key or a CompareTo result other than zero logs and stores the value. An unchanged
        // value logs nothing.
        if (!m_data.ContainsKey(txt) || m_data[txt].CompareTo(val) != 0)
        {
            m_data[txt] = val;
            PSLog.Game.N("dbgvar " + txt + " : " + val);
        }
        // Returns val unchanged so the call can wrap an expression inline.
        return val;
    }

    public static DBG GLOBAL = new DBG();
}
