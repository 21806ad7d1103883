using System.Diagnostics;

/// <summary>
/// Wall-clock timing of one piece of work: start() begins it, stop() ends it and gives the
/// milliseconds taken. (The game's own type, not UnityEngine.Profiling.Profiler.)
/// </summary>
public class Profiler
{
    readonly string m_name;
    readonly Stopwatch m_watch;

    private Profiler(string name)
    {
        m_name = name;
        m_watch = Stopwatch.StartNew();
    }

    public static Profiler start(string name)
    {
        return new Profiler(name);
    }

    /// <summary>
    /// Milliseconds since start, or until stop once stopped.
    /// </summary>
    public long elapsedTime
    {
        get { return m_watch.ElapsedMilliseconds; }
    }

    public long stop()
    {
        m_watch.Stop();
        return m_watch.ElapsedMilliseconds;
    }

    public override string ToString()
    {
        return m_name + ": " + elapsedTime + "ms";
    }
}
