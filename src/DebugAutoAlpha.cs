/*
 * An empty component that is also set to run in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DebugAutoAlpha : MonoBehaviour
{
}
