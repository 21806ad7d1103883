/// <summary>
/// Listens to UIElementModifier clicks through UIElementModifierController; listeners are kept
/// by priority.
/// </summary>
public interface IUIElementListener
{
    eProcessControl process(UIElementModifier modifier);
    int getListenerPriority();
    void onItemIdChange(UIElementModifier modifier);
}
