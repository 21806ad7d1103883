/*
 * Handles a building's destruction effects. play shakes the playfield camera, then runs the usual
 * state playback. playDestroy drops the target to ground level and leaves an explosion FX whose
 * mesh becomes a managed decal. removeDecal undoes both. m_fxInst and m_decal carry state from
 * playDestroy to removeDecal.
 */
using UnityEngine;

[System.Serializable]
[AddComponentMenu("CW/States/Building/DestroyBuildingState")]
public class DestroyBuildingState : BuildingState
{
    public float m_shakePower = 100f;
    public GameObject	m_explosionDecal;

	public override int play(Animation animCtrl, Transform  trans, bool parenting = false)
	{
        if (m_shakePower > 0)
        {
            // Shake values scale linearly with m_shakePower; at the default 100 they are 0.02,
            // 0.07 and 0.04.
            BasicSingleton<PlayfieldCameraController>.instance.shaker.startShake(0.0002f * m_shakePower, 0.0007f * m_shakePower, 0.0004f * m_shakePower, true);
        }
        return(base.play(animCtrl, trans, parenting));
    }

    private GameObject m_fxInst;
    private MeshCollector.MeshCollectorItem m_decal;

	public void playDestroy(Transform t)
	{
        Vector3 pos = t.position;
        pos.y = 0;
        t.position = pos;
        m_fxInst = StateFX.playFXAndDie(m_explosionDecal, t, true);        
        // add a decal
        if (m_fxInst != null)
        {
            MeshFilter mf = m_fxInst.GetComponentInChildren<MeshFilter>();
			// A second playDestroy adds no decal while m_decal is still set.
			if (mf != null && ExplosionDecalManager.instance && m_decal == null)
			{
				Transform decalTransform = mf.gameObject.transform;
				m_decal = ExplosionDecalManager.instance.add_decal(decalTransform.position, decalTransform.rotation, decalTransform.lossyScale, mf.mesh, mf.GetComponent<MeshRenderer>().material);
				// With the mesh handed to the decal manager, the FX's own filter is left without
				// one.
				mf.mesh = null;
			}       
			// this particle system can't be a child of the big-power module, or else it will de deleted after the module is destroyed
            m_fxInst.transform.SetParent(BasicSingleton<Playfield>.instance.m_buildingsRootTransform, true);            
            m_fxInst.transform.SetSiblingIndex(t.GetSiblingIndex() + 1);
        }
	}

    public void removeDecal()
    {
        if (m_fxInst)
        {
            Object.Destroy(m_fxInst);
            m_fxInst = null;
        }

        if (ExplosionDecalManager.instance && m_decal != null)
        {
            ExplosionDecalManager.instance.remove_decal(ref m_decal);
        }
    }
}
