/*
 * Each frame, including in the editor, copies the source RectTransform's sizeDelta into the target
 * LayoutElement's preferred width and height. Each axis can be turned off.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class CWContentSizeFitter : MonoBehaviour {

	public Transform m_source;
	public LayoutElement m_target;
	public bool m_copyWidth = true;
	public bool m_copyHeight = true;
	void Update () {
		if(m_source && m_target)	{
			// sizeDelta equals the rect's real size only when its anchors meet.
			RectTransform srt = m_source.transform as RectTransform;
			if (m_copyWidth)
			{
				m_target.preferredWidth = srt.sizeDelta.x;
			}
			if (m_copyHeight)
			{
				m_target.preferredHeight = srt.sizeDelta.y;
			}
		}
	}
	
}
