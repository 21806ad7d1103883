/// <summary>
/// Carries requested amounts for four resources and output fields for the amount added and
/// remaining per resource. Type-keyed methods map an eResourceType to the matching field, so
/// callers can loop over resource types instead of naming fields.
/// </summary>
public class TransactionParams {
    public int iridiumAmount;
    public int carbonAmount;
    public int uraniumAmount;
    public int quantaAmount;

    public int oIridiumAdded;
    public int oCarbonAdded;
    public int oUraniumAdded;
    public int oQuantaAdded;

    public int oIridiumRemained;
    public int oCarbonRemained;
    public int oUraniumRemained;
    public int oQuantaRemained;

    /// <summary>
    /// Defaults to true, so a notification is shown unless a caller turns it off.
    /// </summary>
    public bool showOverflowNotification = true;
    
    /// <summary>
    /// Any resource type other than the four listed leaves every field unchanged.
    /// </summary>
    public void setAmountByType(eResourceType resType, int val) {
        switch(resType) {
            case eResourceType.Iridium: iridiumAmount = val; break;
            case eResourceType.Carbon: carbonAmount = val; break;
            case eResourceType.Uranium: uraniumAmount = val; break;
            case eResourceType.Quanta: quantaAmount = val; break;
        }
    }

    public int getAddedByType(eResourceType resType) {
        switch(resType) {
            case eResourceType.Iridium: return oIridiumAdded;
            case eResourceType.Carbon: return oCarbonAdded;
            case eResourceType.Uranium: return oUraniumAdded;
            case eResourceType.Quanta: return oQuantaAdded;
        }
        // Unlisted resource types report zero added.
        return 0;
    }

    public int getRemainedByType(eResourceType resType) {
        switch(resType) {
            case eResourceType.Iridium: return oIridiumRemained;
            case eResourceType.Carbon: return oCarbonRemained;
            case eResourceType.Uranium: return oUraniumRemained;
            case eResourceType.Quanta: return oQuantaRemained;
        }
        // Unlisted resource types report zero remaining.
        return 0;
    }
}
