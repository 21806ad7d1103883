/*
 * Keeps an int in altered form. Setting it XORs the value with a per-instance random uint and then
 * rotates it left 7 bits. Getting it rotates right 7 bits and XORs again.
 */
using UnityEngine;
using System;

[Serializable]
public class ObfInt 
{
	int m_stored;
	uint rnd;
	static System.Random srnd = new System.Random( (int)DateTime.UtcNow.Ticks );
	
	public ObfInt() {
		rnd = (uint)srnd.Next( int.MinValue, int.MaxValue );
		m_value = 0;
	}

	public static uint bsobfl(uint v, int cnt)
	{
		return v << cnt | v >> (32 - cnt);
	}
	public static uint bsobfr(uint v, int cnt)
	{
		return v << (32 - cnt) | v >> cnt;
	}
	
	public int m_value {
		get {
			return (int) (bsobfr( (uint)m_stored, 7) ^ rnd);
		}
		
		set {
			m_stored = (int) bsobfl(  (uint)((value) ^ rnd), 7);
		}
	}
}
