/*
 * Stripes row backgrounds by activating one of each row's first two children, recomputing only
 * when the child count changes.
 */
using UnityEngine;

public class LayoutElementBackgroundParity : MonoBehaviour {
	
	int childCount = -1;
	
	void Update () {
		if(childCount != this.transform.childCount) {
			childCount = this.transform.childCount;
			for(int row = 0; row < childCount; row++) {
				Transform holder = transform.GetChild(row);
				if(!holder) continue;
				
				if(holder.childCount < 2) continue;
				
				for(int index = 0; index < 2; index++) {
					Transform bg = holder.GetChild(index);
					if(!bg) continue;
					
					// Row 0 activates child 0, row 1 activates child 1, and so on.
					if(bg.gameObject) bg.gameObject.SetActive((row + index) % 2 == 0);
				}
			}
		}
	}
}
