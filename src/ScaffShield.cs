/*
 * Adds a flicker to a scaffold shield by fading the distortion of its own material copy.
 */
using UnityEngine;

public class ScaffShield : Scaff
{
	public Material m_material;
	public Material_anim_helper[] helper;
	
	public Material m_materialInst=null;
	
	bool m_isInPlay=false;
	float m_distortPower=0;
	
	public override void Awake(){
		base.Awake();
		// The copy keeps this shield's distortion apart from other shields that use m_material,
		// and every helper gets this same copy.
		m_materialInst=GameObject.Instantiate(m_material) as Material;
		for(int i=0;i<helper.Length;i++){
			helper[i].SetMaterial(m_materialInst);
		}
	}

	public void playFlick()
	{
		m_isInPlay=true;
		m_distortPower=1;
	}
	
	void Update(){
		if(m_isInPlay){
			// At 1.7 per second, the value falls from 1 to the 0.144 floor in about 0.5 seconds,
			// then updates stop.
			m_distortPower-=Time.deltaTime*1.7f;
			if(m_distortPower<0.144f){
				m_distortPower=0.144f;
				m_isInPlay=false;
			}
			m_materialInst.SetFloat("_DistortPower",m_distortPower);
		}
	}
}
