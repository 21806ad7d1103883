/*
 * Sizes the cells of the GridLayoutGroup on the same object so the columns fill this
 * RectTransform's width within configured limits. The other axis is set to keep the max size's
 * aspect ratio. It can also move another RectTransform to this one's corner. Runs in OnGUI, in
 * edit mode as well.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class GridCellResizer : MonoBehaviour {

	public Vector2 cellSizeMin;
	public Vector2 cellSizeMax;
	public RectTransform objectToSnap;

	public bool widthIsMaster = true;

	void OnGUI () {
		GridLayoutGroup gridLayoutGroup = GetComponent<GridLayoutGroup> ();
		RectTransform myTransform = GetComponent<RectTransform> ();

		// A max size of zero on both axes disables resizing.
		if (!gridLayoutGroup || !myTransform || (cellSizeMax.x == 0 && cellSizeMax.y == 0)) {
			return;
		}

		// Calculate Amount of Columns
		int numColumns = 1;
		if (gridLayoutGroup.constraint == GridLayoutGroup.Constraint.FixedColumnCount && gridLayoutGroup.constraintCount != 0) {
			numColumns = gridLayoutGroup.constraintCount;
		}

		// Calculate Cell Size
		float cellSizeAppliedMin = widthIsMaster ? cellSizeMin.x : cellSizeMin.y;
		float cellSizeAppliedMax = widthIsMaster ? cellSizeMax.x : cellSizeMax.y;
		float spaceBetweenCells = widthIsMaster ? gridLayoutGroup.spacing.x : gridLayoutGroup.spacing.y;
		// Example: width 310, spacing 10 and 3 columns give 320 / 3 - 10 = 96.67; clamped to min
		// 50 and max 120 - 10 = 110, then rounded to 97 on both axes.
		Vector2 appliedCellSize = Vector2.one * Mathf.RoundToInt (Mathf.Clamp ((myTransform.rect.width + spaceBetweenCells) / (numColumns) - spaceBetweenCells, cellSizeAppliedMin, cellSizeAppliedMax - spaceBetweenCells));

		// If Width or Height isn't as big as MaxSize, change the cellrect of the other value to keep the ratio.
		if (widthIsMaster && cellSizeMax.y != 0) {
			// With a max size of (120, 150), the height becomes round(97 * 150 / 120) = 121.
			appliedCellSize.y = Mathf.RoundToInt ((appliedCellSize.x * cellSizeMax.y) / cellSizeMax.x);
		} else if (cellSizeMax.y != 0) {
			appliedCellSize.x = Mathf.RoundToInt ((appliedCellSize.y * cellSizeMax.x) / cellSizeMax.y);
		}
		gridLayoutGroup.cellSize = appliedCellSize;

		if (!objectToSnap) {
			return;
		}


		Vector3 snapPosition = myTransform.anchoredPosition;
		objectToSnap.anchoredPosition = snapPosition;
		// Places the snapped object at this rect's anchored position plus its offsetMax.
		objectToSnap.anchoredPosition += myTransform.offsetMax;
	}
}
