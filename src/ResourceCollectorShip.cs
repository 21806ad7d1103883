/*
 * Drives a cargo ship that flies in, hovers over a rock while the player collects its resource,
 * then flies away. Update waits for the fly-in clip to end, then switches to hovering, shows the
 * popup's resource button and notifies the story controller. startOverRock reaches the same
 * hovering state directly. Each button click runs onResourceButtonClicked, which collects from the
 * player's bases and shows effects for the collected amount. When no load remains, the ship flies
 * away and tells the home base it is fully collected.
 */
using UnityEngine;

public class ResourceCollectorShip : MonoBehaviour {
	private enum State {
        Fly_in,
        Hover_over_rock,
        Fly_out
	}
	
	/// <summary>
	/// Starting in Fly_in makes Update wait for the entry clip before the ship can be collected.
	/// </summary>
	State state = State.Fly_in;

	public eResourceType m_resourceType;

    private float timer = 0;
    public Vector3 m_popupOffset = new Vector3(0, 5, 0);
    public Transform m_popupParent;

    public GameObject m_popupPrefab;
    private FlyerCargoPopupController m_popup;

    public void Awake()
    {
        // The popup is built at most once, and only when a prefab is assigned, so popup calls
        // elsewhere check for a null popup.
        if(m_popup != null || m_popupPrefab == null)
            return;

        GameObject popup = Instantiate<GameObject>(m_popupPrefab);
        if (popup)
        {
            // Parents to the ship when no popup parent is set, as collecting does.
            popup.transform.SetParent(m_popupParent == null ? transform : m_popupParent, false);
            popup.transform.localPosition = m_popupOffset;
            popup.transform.localScale = Vector3.one;
            m_popup = popup.GetComponent<FlyerCargoPopupController>();
            if (m_popup != null)
            {
                // The back reference lets the popup send its button click to this ship; the button
                // stays hidden until the ship hovers.
                m_popup.m_resourceCollectorShip = this;
                m_popup.showResourceButton(false);
            }
        }
    }

    public void onResourceButtonClicked()
    {
        Animation animation = GetComponent<Animation>();
        int collectedAmount;
        int currentLoad;
        PrefabSingleton<CWPlayer>.instance.CollectResourceFromBases(m_resourceType, out collectedAmount, out currentLoad);
        if (collectedAmount != 0)
        {
            Transform popupParent = m_popupParent == null ? transform : m_popupParent;
            CollectResourceSpawner.spawnCollectResource(m_resourceType, popupParent.gameObject, collectedAmount);
            FlyerCargoAmountDisplay.create(popupParent, m_resourceType, collectedAmount, false, true);
        }

        // currentLoad is what remains after this collection; zero sends the ship away even if
        // nothing was collected on this click.
        if (currentLoad == 0)
        {
            state = State.Fly_out;
            animation.Play("CargoShip_FlyAway");
            PrefabSingleton<HomeBaseController>.instance.shipIsFullyCollected(m_resourceType);

            if (m_popup)
            {
                m_popup.showResourceButton(false);
            }
        }
    }

    public void OnEnable()
    {
        Animation animation = GetComponent<Animation>();
        if (animation != null)
        {
            AnimationState flyin = animation["CargoShip_FlyIn"];
            AnimationState hower = animation["CargoShip_HowerOnHill"];
            AnimationState flyaway = animation["CargoShip_FlyAway"];

            // Fly-in and fly-away play once, so isPlaying turns false when they end, which Update
            // relies on; the hover clip loops until another clip replaces it.
            flyin.wrapMode = WrapMode.Once;
            hower.wrapMode = WrapMode.Loop;
            flyaway.wrapMode = WrapMode.Once;

            timer = hower.length * 3;
            animation.Play(flyin.name);
        }
    }


    public void startOverRock()
    {
        Animation animation = GetComponent<Animation>();

        state = State.Hover_over_rock;
        animation.Play("CargoShip_HowerOnHill");
        if (m_popup)
        {
            m_popup.showResourceButton(true);
        }
    }

	// Update is called once per frame
	public void Update () {
		Animation _anim=GetComponent<Animation>();
        switch (state)
        {
            case State.Fly_in:
                if (!_anim.isPlaying)
                {
                    if (m_popup)
                    {
                        m_popup.showResourceButton(true);
                    }

                    state = State.Hover_over_rock;
                    _anim.Play("CargoShip_HowerOnHill");

                    StoryController.instance.onResoureFlyerArrived();
                }
                break;
            case State.Hover_over_rock:
                break;
            case State.Fly_out:
                if (!_anim.isPlaying)
                {
                    m_popup = null;
                }
                break;
        }
	}

    public void setVisible(bool visible) 
    {
        // Only the first child is toggled, so the ship's own object and scripts stay active while
        // hidden.
        Transform child = transform.GetChild(0);
        if(child != null) {
            child.gameObject.SetActive(visible);
        }
    }

    public bool isIdle() {
        // Idle means hovering and waiting to be collected.
        return state == State.Hover_over_rock;
    }
}
