/// <summary>
/// The game's own random source for anything a battle replay must repeat. Setting seed restarts
/// the sequence and the counter, so the same seed and the same calls give the same numbers;
/// counter tells how many numbers were drawn since.
/// </summary>
public static class CWRandom
{
    static int m_seed = 1;
    static uint m_state = stateFromSeed(1);
    static int m_counter = 0;

    public static int seed
    {
        get { return m_seed; }
        set
        {
            m_seed = value;
            m_state = stateFromSeed(value);
            m_counter = 0;
        }
    }

    public static int counter
    {
        get { return m_counter; }
    }

    /// <summary>
    /// A value from min up to, not including, max.
    /// </summary>
    public static float Range(float min, float max)
    {
        return min + (max - min) * ((next() >> 8) * (1f / 16777216f));
    }

    /// <summary>
    /// An int from min up to, not including, max; min when max is not above it.
    /// </summary>
    public static int Range(int min, int max)
    {
        if (max <= min)
        {
            next();
            return min;
        }
        return min + (int)(next() % (uint)(max - min));
    }

    static uint next()
    {
        // xorshift32
        uint x = m_state;
        x ^= x << 13;
        x ^= x >> 17;
        x ^= x << 5;
        m_state = x;
        m_counter++;
        return x;
    }

    static uint stateFromSeed(int seed)
    {
        // Spreads the seed's bits so near seeds start far apart; the state must not be 0.
        uint z = (uint)seed + 0x9E3779B9u;
        z = (z ^ (z >> 16)) * 0x85EBCA6Bu;
        z = (z ^ (z >> 13)) * 0xC2B2AE35u;
        z ^= z >> 16;
        return z == 0 ? 0x6D2B79F5u : z;
    }
}
