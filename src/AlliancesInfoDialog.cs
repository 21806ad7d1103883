using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Attached with the AllianceInfoDialog screen
/// </summary>
public class AlliancesInfoDialog : CWScreen { }
