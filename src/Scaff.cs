/*
 * Plays a scaffold's open, stand and close clips by their position in the Animation component, and
 * destroys the object when the close clip ends.
 */
using UnityEngine;

public class Scaff : MonoBehaviour {
	private Animation m_animCtrl;
	private AnimationState m_curAnimState;
	
	public virtual void Awake(){
		m_animCtrl=GetComponent<Animation>();
	}
	
	/// <summary>
	/// Index follows the component's enumeration order; an index past the last state gives null.
	/// </summary>
	private AnimationState getAnimStateByIndex(int index){
		int i=0;
		foreach(AnimationState animState  in m_animCtrl){
			if(i==index){
				return animState;
			}
			i++;
		}
		return null;
	}
	
	private void playAnim(int index){
		m_animCtrl.Stop();
		m_curAnimState=getAnimStateByIndex(index);
		m_curAnimState.blendMode=AnimationBlendMode.Blend;
		m_curAnimState.weight=1f;
		m_curAnimState.layer=0;
		m_curAnimState.enabled=true;
	}
	
	public void playOpen(){
		playAnim(0);
	}
	
	public void playStand(){
		playAnim(1);
	}
	
	public void playClose(){
		playAnim(2);
		if(m_animCtrl.isPlaying){
			// The delay is the close clip's remaining time, so close runs as it ends; if nothing
			// is playing, no destroy is scheduled.
			Invoke("close",m_curAnimState.length-m_curAnimState.time);
		}
	}
	
	private void close(){
		playAnim(2);
		kill();
	}
	
	public void kill(){
		Destroy(gameObject);
	}
}
