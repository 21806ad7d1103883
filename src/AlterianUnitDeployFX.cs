/*
 * Plays a dissolve-in on a deploying unit. Start swaps its lit materials for copies of
 * m_unitDeployMat. Update lowers the dissolve threshold from 1 until the original materials come
 * back and the component removes itself.
 */
using UnityEngine;
using System.Collections.Generic;

public class AlterianUnitDeployFX : MonoBehaviour
{
    Unit m_unit;
    public Material m_unitDeployMat;

    public float m_animSpeed = 0.3f;

    float m_animTimer = 1;

    void Start()
    {
        m_unit = GetComponent<Unit>();
        setUnitMaterial();
    }

    void Update()
    {
        animateUnitMaterial();    
    }

    void animateUnitMaterial()
    {
        var renderers = m_unit.GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            // The timer drops once for each renderer that uses the deploy shader; with one such
            // renderer and m_animSpeed 0.3, it reaches 0 after about 3.3 seconds.
            if (renderer.material.shader.name == "CW/UnitDeploy" && m_animTimer > 0)
            {
                m_animTimer -= m_animSpeed * Time.deltaTime;
                if (m_animTimer <= 0)
                {
                    m_unit.restoreOriginalMaterials();
					Destroy(this);
                    return;
                }

                renderer.material.SetFloat("_DissTreshold",m_animTimer);
            }
        }
    }

    void setUnitMaterial()
    {
        var renderers = m_unit.GetComponentsInChildren<Renderer>();

        // Groups renderers by main texture name, with untextured ones under one shared key, so
        // each group gets a single generated material.
        Dictionary<string, List<Renderer>> tex2RendererDict = new Dictionary<string, List<Renderer>>();
        foreach (Renderer renderer in renderers)
        {
			if (renderer.material.shader.name == "CW/DiffuseLit") {
				Material mat = renderer.material;
				var t = mat.GetTexture("_MainTex");
				string rn = t != null ? mat.GetTexture("_MainTex").name : "@_@";
				List<Renderer> renderersWithTex = null;
				if (tex2RendererDict.TryGetValue(rn, out renderersWithTex))
				{
					renderersWithTex.Add(renderer);
				}
				else
				{
					List<Renderer> tmp = new List<Renderer>();
					tmp.Add(renderer);
					tex2RendererDict.Add(rn, tmp);
					
				}
			}
        }
        foreach (KeyValuePair<string, List<Renderer>> inst in tex2RendererDict)
        {
            Material genMat = new Material(m_unitDeployMat);
            List<Renderer> rsWithSameMat = inst.Value;
            genMat.SetTexture("_MainTex", rsWithSameMat[0].material.GetTexture("_MainTex"));
            // Starts at 1, the value animateUnitMaterial counts down from.
            genMat.SetFloat("_DissTreshold", 1);
            foreach (Renderer renderer in rsWithSameMat)
            {
                renderer.material = genMat;
            }
        }
    }
}
