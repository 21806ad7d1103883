/*
 * Each frame, up to three optional conditions are combined into one on/off state, which then sets
 * graphic colours, GameObject activity and component enabled flags. Unassigned sources are
 * skipped, so with none assigned the state is on. Targets in the "disable" lists get the opposite
 * state.
 */
using UnityEngine;
using UnityEngine.UI;

/*
 * A helper MonoBehaviour used for colouring text based
 * on conditions defined in monobehaviours for UI elements
 * that are not normal buttons or toggles
 */
public class ToggleTextColorizer : MonoBehaviour
{
    // Used for determining if the target should highlight
    [HeaderAttribute("Sources to check")]
    [SerializeField]
    private GameObject m_gameObjectToCheckIfActive;

    /// <summary>
    /// Only the component's own enabled flag is read, not whether its GameObject is active.
    /// </summary>
    [SerializeField]
    private MonoBehaviour m_monobehaviourToCheckIfEnabled;

    [SerializeField]
    private Toggle m_toggleToCheckIfIsOn;

    // Target elements for colorizing
    [HeaderAttribute("Colorize targets")]
    [SerializeField]
    private Graphic[] m_targetGraphicsToColorize;
    [SerializeField]
    private Color m_normalColor;
    [SerializeField]
    private Color m_highlightedColor;

    // Target elements for enabling
    [HeaderAttribute("Enable/Disable targets")]
    [SerializeField]
    private GameObject[] m_targetGameobjectsToEnable;
    [SerializeField]
    private GameObject[] m_targetGameobjectsToDisable;
    [SerializeField]
    private MonoBehaviour[] m_targetMonobehavioursToEnable;
    [SerializeField]
    private MonoBehaviour[] m_targetMonobehavioursToDisable;

    void Update()
    {
        // Starts true so the checks combine as AND: each assigned source can only turn the state
        // off. For example, an active object with an unchecked toggle gives false.
        bool isOn = true;

        if (m_gameObjectToCheckIfActive != null)
        {
            // activeSelf ignores parents, so an object under an inactive parent still counts as
            // on.
            isOn = isOn && m_gameObjectToCheckIfActive.activeSelf;
        }

        if (m_monobehaviourToCheckIfEnabled != null)
        {
            isOn = isOn && m_monobehaviourToCheckIfEnabled.enabled;
        }

        // Unity's bool conversion treats a destroyed toggle like an unassigned one.
        if (m_toggleToCheckIfIsOn)
        {
            isOn = isOn && m_toggleToCheckIfIsOn.isOn;
        }

        foreach (var target in m_targetGraphicsToColorize)
        {
            // Empty or destroyed entries in the target arrays are skipped.
            if (target)
            {
                target.color = isOn ? m_highlightedColor : m_normalColor;
            }
        }

        foreach (var target in m_targetGameobjectsToEnable)
        {
            if (target)
            {
                target.SetActive(isOn);
            }
        }

        // These objects show only while the state is off.
        foreach (var target in m_targetGameobjectsToDisable)
        {
            if (target)
            {
                target.SetActive(!isOn);
            }
        }

        foreach (var target in m_targetMonobehavioursToEnable)
        {
            if (target)
            {
                target.enabled = isOn;
            }
        }

        foreach (var target in m_targetMonobehavioursToDisable)
        {
            if (target)
            {
                target.enabled = !isOn;
            }
        }
    }
}
