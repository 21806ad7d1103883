/*
 * Ends an offer timer by marking it for destruction, then notifying and saving the offer
 * controller.
 */
using UnityEngine;

public class OfflineOfferTimer : OfflineUpgradeTimer
{
    public override void finishUpgradeProcess()
    {
        m_state = State.ToDestroy;

        Singleton<OfferController>.instance.notifyDelegates();
        Singleton<OfferController>.instance.saveStates();
    }
}
