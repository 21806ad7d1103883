/*
 * Runs a turret that takes a target from the CWDemoTarget catalog, turns toward it, warms up,
 * fires a projectile and plays its shot clips. Update steps through Idle, Targeting, StartWarmup
 * and Firing, and disableFlash, invoked 0.3 s after a shot, resets the tower to Idle. LateUpdate
 * poses the model by setting rotation and warmup clips to times derived from the current aim and
 * warmup progress. Reloading runs on its own Invoke timer, so a shot waits on both warmup and
 * reload.
 */
using UnityEngine;

/// <summary>
/// Guarantees the AudioSource that the shot sound fetches with GetComponent.
/// </summary>
[RequireComponent (typeof(AudioSource))]
public class CWDemoTowerController : MonoBehaviour {


    public AnimationClip[] m_turretRotAnims;
    public AnimationClip[] m_cannonRotAnims;
    public AnimationClip[] m_warmupAnims;
    public AnimationClip[] m_shootAnims;
    public AnimationClip[] m_decorAnims;

    public GameObject selectFlashFx;
    public GameObject m_projectile;

    private CWDemoTowerState m_state;

	public float m_towerRotateSpeed = 32.0f;

	public float m_fireRate = 1.0f;

	public float m_warmUpTime = 0.1f;

	private Transform m_horizontalTransform;
	private Transform m_verticalTransform;

	private Transform m_muzzleTransform;

	private Vector3 m_target = new Vector3(0, 0, 0);

	private GameObject shotFx;
	private GameObject flashFx;

	private CWDemoTarget m_targetObj = null;
	private bool m_projectileLoaded = true;
	private float m_warmUpPos = 0;
	/// <summary>
	/// Current aim, eased toward the target in Targeting and turned into clip times in LateUpdate.
	/// </summary>
	private Quaternion m_curRot;

    private Animation m_anim;
	void updateAnims()
	{

	}

    void Awake()
    {
        m_verticalTransform = SearchTransform(transform, "cannon");
        m_muzzleTransform = SearchTransform(transform, "cannon");

        m_anim = GetComponent<Animation>();
    }

	// Use this for initialization
	void Start () {
	}

	void initializeState()
	{

	}
    /// <summary>
    /// Depth-first search that tests a node before its children and returns the first match in
    /// child order, or null when no node in the subtree has that name.
    /// </summary>
    public Transform SearchTransform(Transform current, string name)
    {
        if (current.name == name)
        {
            return current;
        }
        else
        {
            for (int i = 0; i < current.childCount; i++)
            {
                Transform trans = SearchTransform(current.GetChild(i), name);
                if (trans != null)
                {
                    return trans;
                }
            }

            return null;
        }
    }
    private void setState( CWDemoTowerState newState)
    {
        m_state = newState;
    }

    void Update()
    {
        switch (m_state)
        {
        case CWDemoTowerState.CWIdle:

            if (m_targetObj == null)
            {
                m_targetObj = CWDemoTarget.allocateTarget(transform.position);
            }
            if (m_targetObj != null)
            {
                // The target position is read once here, so a target that moves afterwards is not
                // followed.
                m_target = m_targetObj.transform.position;
                setState(CWDemoTowerState.CWTargeting);

            }
            break;
        case CWDemoTowerState.CWTargeting:
            Quaternion retRot = Quaternion.LookRotation((m_target - m_verticalTransform.position), Vector3.up);
            // Slerp by deltaTime times speed closes that fraction of the remaining angle each
            // frame; at speed 32 and a 0.016 s step, about half the gap closes per frame.
            m_curRot = Quaternion.Slerp(m_curRot, retRot, GameController.deltaTime * m_towerRotateSpeed);

            float alignPrecision = 2.0f;
            
            float angle = Quaternion.Angle( m_curRot, retRot);

            if(angle < alignPrecision && m_targetObj != null)
            {
                // Within 2 degrees the aim snaps exactly onto the target, so the shot uses the
                // exact rotation.
                m_curRot = retRot;
                setState(CWDemoTowerState.CWStartWarmup);
            }
            break;
        case CWDemoTowerState.CWStartWarmup:
            
            m_warmUpPos = m_warmUpPos + GameController.deltaTime;

            // launch when loaded and hot
            if (m_projectileLoaded && m_warmUpPos >= m_warmUpTime)
            {
                // Clamped so the warmup clip ends on its last frame; while the projectile is still
                // reloading, the counter keeps growing past m_warmUpTime.
                m_warmUpPos = m_warmUpTime;
                launchProjectile();
                if (selectFlashFx != null)
                {
                    selectFlashFx.SetActive(true);
                }
                // Invoke looks up disableFlash by name; it ends the cycle and returns the tower to
                // idle.
                Invoke("disableFlash", 0.3f);


                AudioSource source = GetComponent<AudioSource>();

                source.Play();

                m_targetObj = null;
                setState(CWDemoTowerState.CWFiring);

            }

            break;
        case CWDemoTowerState.CWFiring:

            if (!m_anim.isPlaying)
            {
                // Whenever nothing is playing, queues each shoot clip to play once, one after
                // another.
                foreach (AnimationClip clip in m_shootAnims)
                {
                    m_anim.clip = clip;

                    AnimationState animState = m_anim[m_anim.clip.name];
                    animState.blendMode = AnimationBlendMode.Blend;
                    animState.weight = 1.0f;
                    animState.layer = 0;
                    animState.wrapMode = WrapMode.Once;
                    animState.enabled = true;

                    m_anim.PlayQueued(m_anim.clip.name);
                }
            }
            
            if (m_anim.isPlaying)
            {
                m_anim.Sample();
            }
            break;
        }
    }

    void LateUpdate()
    {
        Vector3 euler = m_curRot.eulerAngles;


        foreach (AnimationClip clip in m_cannonRotAnims)
        {
            // Maps the pitch angle linearly onto the clip, so 90 degrees reaches a quarter of its
            // length.
            float wantedTime = clip.length / 360.0f * euler.x;
            
            m_anim.clip = clip;

            AnimationState animState = m_anim[m_anim.clip.name];
            animState.blendMode = AnimationBlendMode.Blend;
            animState.weight = 1.0f;
            animState.layer = 0;
            animState.time = wantedTime;
            animState.enabled = true;
        }

        foreach (AnimationClip clip in m_turretRotAnims)
        {
            // Yaw is offset by 90 degrees and wrapped: with a 2 s clip and a yaw of 45, the time
            // is -0.25 s, which becomes 1.75 s.
            float wantedTime = clip.length / 360.0f * (euler.y - 90);
            if (wantedTime < 0.0f)
                wantedTime += clip.length;

            m_anim.clip = clip;

            AnimationState animState = m_anim[m_anim.clip.name];
            animState.blendMode = AnimationBlendMode.Blend;
            animState.weight = 1.0f;
            animState.layer = 0;
            animState.time = wantedTime;
            animState.enabled = true;
        }
        foreach (AnimationClip clip in m_warmupAnims)
        {

            m_anim.clip = clip;

            AnimationState animState = m_anim[m_anim.clip.name];
            animState.blendMode = AnimationBlendMode.Blend;
            animState.weight = 1.0f;
            animState.layer = 0;
            // Scrubs the warmup clip from its start at zero progress to its end when m_warmUpPos
            // equals m_warmUpTime.
            animState.time = clip.length * (m_warmUpPos / m_warmUpTime);
            animState.enabled = true;
        }


        m_anim.Sample();
    }
    private void loadProjectile()
    {
        m_projectileLoaded = true;
    }
	private void launchProjectile()
	{
		// Spawns the projectile 0.6 units from the muzzle toward the target, oriented with the
		// current aim.
		GameObject go = (GameObject) Instantiate( m_projectile, m_muzzleTransform.position + (m_target - m_muzzleTransform.position).normalized * 0.6f, m_curRot);
		CWDemoProjectile projectile = go.GetComponent<CWDemoProjectile>();
        projectile.setDir( (m_target - m_muzzleTransform.position).normalized); 

		m_projectileLoaded = false;
		// The next shot becomes possible m_fireRate seconds later, when loadProjectile runs
		// through Invoke.
		Invoke("loadProjectile", m_fireRate);
	}
    private void disableFlash()
    {
        m_targetObj = null; // just in case, a target was lost
        m_warmUpPos = 0.0f;

        if((bool) selectFlashFx)
		{
			selectFlashFx.SetActive(false);
		}

		setState( CWDemoTowerState.CWIdle);
    }

    void OnGUI()
    {
    }
}
