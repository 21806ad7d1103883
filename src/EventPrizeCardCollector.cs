/*
 * Builds prize cards for the first 15 ranks, merging neighbouring ranks that pay the same prize
 * into one card. It reuses the prefab's own card for the first group and instantiates one card per
 * further group under myRect. It then labels each card with its one-based rank or rank range.
 * Calling Init again first destroys the cards made earlier, except the first one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventPrizeCardCollector : MonoBehaviour
{
    public RectTransform myRect;
    public GameObject prefab;
    public List<EventPrizeCollector> epc = new List<EventPrizeCollector>();
    public void Init(List<int> prizes)
    {
        // Starts at 1 because entry 0 holds the prefab's own card, which must not be destroyed.
        for (int i = 1; i < epc.Count; i++)
        {
            Destroy(epc[i].card.gameObject);
        }
        epc.Clear();
        // prizes must hold at least 15 values. Only adjacent equal prizes merge. For prizes 100,
        // 100, 50, ranks 0 and 1 become "1 - 2" and rank 2 becomes "3".
        for (int i = 0; i < 15; i++)
        {
            if (i == 0)
            {
                epc.Add(new EventPrizeCollector());
                epc[i].minRank = 0;
                // A maxRank of -1 means the group has a single rank, so no range is printed.
                epc[i].maxRank = -1;
                epc[i].prize = prizes[0];
                epc[i].card = prefab.GetComponent<EventPrizeCard>();
                continue;
            }
            bool sameAsBefore = false;
            if (prizes[i] == epc[epc.Count - 1].prize)
            {
                epc[epc.Count - 1].maxRank = i;
                sameAsBefore = true;
            }
            if (!sameAsBefore)
            {
                epc.Add(new EventPrizeCollector());
                epc[epc.Count - 1].minRank = i;
                epc[epc.Count - 1].prize = prizes[i];
                epc[epc.Count - 1].maxRank = -1;
                GameObject go = Instantiate(prefab);
                EventPrizeCard epComponent = go.GetComponent<EventPrizeCard>();
                epComponent.myRect.SetParent(myRect);
                epc[epc.Count - 1].card = epComponent;
                epComponent.myRect.localScale = Vector3.one;
            }
        }
        for (int i = 0; i < epc.Count; i++)
        {
            epc[i].card.rankText.text = (epc[i].minRank + 1).ToString();
            if (epc[i].maxRank != -1)
            {
                Text text = epc[i].card.rankText;
                text.text = text.text + " - " + (epc[i].maxRank + 1).ToString();
            }
            epc[i].card.priceText.text = epc[i].prize.ToString();

        }
    }
}

public class EventPrizeCollector
{
    public int minRank;
    public int maxRank;
    public int prize;
    public EventPrizeCard card;
}
