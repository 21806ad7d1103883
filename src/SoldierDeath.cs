/*
 * Fades a unit out after it dies: the destroy event starts a coroutine that waits WaitForIt
 * seconds, swaps the Killable's materials for a transparent shader, lowers their alpha to zero
 * over FadingTime seconds while raising child shadows' tint toward white, then deactivates the
 * object.
 */
using System.Collections;
using UnityEngine;

public class SoldierDeath : MonoBehaviour 
{
	public bool isTank;
	public float WaitForIt = 2.0f;
	public float FadingTime = 4.0f;
	Killable m_killable;
	
	void Awake()
	{
		GetComponent<UnitController>().m_onEndDestroy += Death;
	}
	
	void Start () 
	{
		m_killable = GetComponent<Killable>();
	}

	IEnumerator UpdateDeath()
	{
		while(WaitForIt > 0)
		{
			// WaitForIt itself is counted down, so a second run skips the wait.
			WaitForIt -= Time.deltaTime;
			yield return null;
		}

		var basicshadow = GetComponentsInChildren<BasicShadow>();
		foreach (var bs in basicshadow)
			bs.m_shadowMaterial = new Material(bs.m_shadowMaterial);

		if (m_killable) {
			m_killable.setMaterial(new Material(Shader.Find("CW/DiffuseLitTransp")), true);
		}

		float Transparency = 1.0f;
		while (Transparency > 0) {
			// With FadingTime 4, each frame removes dt/4, so alpha reaches 0 after about 4
			// seconds; the clamp makes the last frame set exactly 0.
			Transparency -= Time.deltaTime / FadingTime;
			if (Transparency < 0) {
				Transparency = 0;
			}

			foreach (var mati in this.m_killable._MaterialHolder) {
				if (mati.renderer == null) {
					continue;
				} else {
					var sharedMaterial = mati.renderer.sharedMaterials;
					for (int i = 0; i < sharedMaterial.Length; ++i) {
						if (null != sharedMaterial[i]) {
							sharedMaterial[i].SetColor("_Color", new Color(0.8f, 0.8f, 0.8f, Transparency));
						}
					}
					mati.renderer.sharedMaterials = sharedMaterial;
				}
			}

			foreach (var bs in basicshadow)
				bs.m_shadowMaterial.SetColor("_TintColor", new Color (1.0f - Transparency, 1.0f - Transparency, 1.0f - Transparency, 0.0f));

			yield return null;
		}
		
		gameObject.SetActive(false);
	}

	void Death()
	{
        if (gameObject.activeSelf)
		    StartCoroutine( "UpdateDeath" );
	}
}
