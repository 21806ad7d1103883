/*
 * Drives a turret-style weapon mounted on a Killable, either a building or a unit. Each update it
 * refreshes whether the current target is in range and then in line of sight. When there is no
 * target it picks an idle aim point. The range check runs before the line-of-sight check because
 * the angle math reads the hit position that the range check writes. Firing clones a projectile
 * template and can push the aim point off by a random spread. ProjectileTemplateCatalog builds the
 * template once per type and level and shares it through a static cache.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class Weapon : CWUpdatable, ISheetLoadable
{
    [LoadFromSheet("Rotate Speed")]
    public float m_rotateSpeed = 10f;

	private Projectile m_projectile = null;
    [LoadFromSheet("Shot Per Sec")]
    public float m_shotPerSec = 1f;
    public float m_shotPerSecRage = 1f;
    [LoadFromSheet("Ammo Per Clip")]
    public int m_ammoPerClip = 0;
    [LoadFromSheet("Clip Reload Time")]
    public float m_clipReloadTime = 0f;
    [LoadFromSheet("Fire Range Min")]
    public float m_fireRangeMin = 0f;
    [LoadFromSheet("Fire Range Max")]
    public float m_fireRangeMax = 100f;
    [LoadFromSheet("Fire Range While Moving")]
    public float m_fireRangeWhileMoving = 0f;
    [LoadFromSheet("Can Shoot While Moving")]
    public bool m_canShootWhileMoving = false;
    public float m_detectionRadius = 200f;
    /// <summary>
    /// Used only by updateTargetInLOS. A value of 360 or more makes both line-of-sight flags true.
    /// Otherwise a horizontal error up to this many degrees sets only the tolerance flag, while
    /// strict line of sight always needs 1 degree or less.
    /// </summary>
    public float m_angleTolerance = 1f;                 /// hot spot angle
    [LoadFromSheet("Dispersion")]
    [Range(0, 179.9f)]
    public float m_dispersion = 0f;
    [Range(0, 179.9f)]
    public float m_dispersionVertical = 0f;
    public bool m_canRotate = true;
    public bool m_useShotAnimEvents = false;
    public bool m_waitForArrive = false;
    public float m_waitAfterArrived = 0f;
    /// <summary>
    /// Entry 0 gives the launch point for the ballistic pitch and the gizmos. launchProjectile
    /// takes barrelIndex as an index into this array.
    /// </summary>
    public Transform[] m_muzzleTransforms;

    /// <summary>
    /// Set only for weapons not mounted on a building. CWUpdate reads it to aim along the vehicle's
    /// path.
    /// </summary>
    private Vehicle m_mountedOnVehicle;
    private Killable m_mountedOn = null;
    [HideInInspector]
    public bool m_updateIdleTarget = false;
    [HideInInspector]
    public Killable m_target = null;
    [HideInInspector]
    public Transform m_attackTransform;
    [HideInInspector]
    public Vector2 m_dirTarget = new Vector2(0, 0);
    [HideInInspector]
    public Vector2 m_rotation = new Vector2(0,0);
    /// <summary>
    /// A ground-plane point whose x is world x and whose y is world z. updateTargetInRange fills
    /// it.
    /// </summary>
    [HideInInspector]
    public Vector2 m_attackHitPos = new Vector2(0, 0);
    /// <summary>
    /// Uses the same x/z packing as m_attackHitPos. OnDrawGizmos draws it at (x, 0, y).
    /// </summary>
    protected Vector2 m_idleTargetPos = new Vector2(0,0);
	public event System.Action<Killable> m_onNewTarget;
	public System.Action                m_onEnterShot;
	public System.Action                m_onLeaveShot;

    public bool m_stickToTarget = false;
    protected float m_angleToTarget = 0;
    protected float m_vertangleToTarget = 0;
    protected float m_targetRotation = 0;
    protected float m_targetVerticalRotation = 0;
    protected bool m_isTargetInRange = false;
    protected bool m_isTargetInLOS = false;
    protected bool m_isTargetInLOSWithTolerance = false;
    private float m_localRot = 90;
    private bool m_mountedOnBuilding;
    private float m_localVertRot = 0;
    private float m_rootRot = 0;
    public UnitInfoDialog.DisplayWeaponRange m_displayRange = UnitInfoDialog.DisplayWeaponRange.None;

    /// <summary>
    /// Rotating up by -m_rotation.x about z maps 0 to +y and 90 to +x. This matches the Atan2(x, y)
    /// heading convention in updateTargetRotation.
    /// </summary>
    public Vector2 directtion
    {
        get { return Quaternion.AngleAxis(-m_rotation.x, Vector3.forward) * Vector2.up; }
    }
    public Vector3 direction3d
    {
        get { return Quaternion.AngleAxis(-m_rotation.x, Vector3.forward) * Vector3.up; }
    }
    public Vector2 attackHitPos
    {
        get { return m_attackHitPos; }
    }
    public Vector2 detectedPos { get { return m_idleTargetPos; } set { m_idleTargetPos = value; } }
    public float angleToTarget { get { return m_angleToTarget; } }
    public float vertangleToTarget { get { return m_vertangleToTarget; } }
    public float targetRotation { get { return m_targetRotation; } set { m_targetRotation = value; } }
    public float targetVerticalRotation { get { return m_targetVerticalRotation; } }
    public bool isTargetInRange { get { return m_isTargetInRange; } }
    public bool isTargetInLOS { get { return m_isTargetInLOS; } }
    public bool isTargetInLOSWithTolerance { get { return m_isTargetInLOSWithTolerance; } }
    /// <summary>
    /// Falls back to any Killable on the object if Awake did not find a Building or a Unit.
    /// </summary>
    public Killable mountedOn {  get
        {
            if (m_mountedOn == null)
            {
                m_mountedOn = GetComponent<Killable>();
            }
            return m_mountedOn; }  
    }
    public bool isMountedOnBuilding { get { return m_mountedOnBuilding; } }
    /// <summary>
    /// Writes are ignored when m_canRotate is false, so a fixed weapon keeps the 90 that Awake
    /// assigns.
    /// </summary>
    public float localRot {
        get { return m_localRot; }
        set
        {
            if (m_canRotate)
            {
                m_localRot = value;
            }
        }
    }
    public float localVertRot
    {
        get { return m_localVertRot; }
        set
        {
            if (m_canRotate)
            {
                m_localVertRot = value;
            }
        }
    }
    public float rootRot
    {
        get { return m_rootRot; }
        set
        {
            m_rootRot = value;
        }
    }
    /// <summary>
    /// World heading of the weapon: the mount's yaw plus the local turn. updateAngleToTarget
    /// compares this with the target heading.
    /// </summary>
    public float weaponRotation
    {
        get { return mountedOn.transform.rotation.eulerAngles.y + localRot; }
    }
    /// <summary>
    /// Loads the shared template on first access. createProjectile reads the field directly, so
    /// launching returns null until this getter or initProjectile has run.
    /// </summary>
    public Projectile projectile
    {
        get
        {
            if (m_projectile == null)
            {
                initProjectile();
            }
            return m_projectile;
        }
    }

    /// <summary>
    /// Looks for a Building first and only otherwise for a Unit and a Vehicle. It subscribes to the
    /// mount's kill event and seeds the idle aim point 10 units along +y from the mount.
    /// </summary>
    override public void Awake() 
	{
        base.Awake();
		// init dynamic vars
        // mounted on a building or vehicle?
        m_mountedOn = GetComponent<Building>();
        m_mountedOnBuilding = (m_mountedOn != null) ? true : false;
        if (!m_mountedOnBuilding)
        {
            m_mountedOn = GetComponent<Unit>();
            m_mountedOnVehicle = GetComponent<Vehicle>();
            if (m_canRotate)
            {
                m_updateIdleTarget = true;
            }
        }
		if( m_mountedOn!=null )
			m_mountedOn.m_onKilled += onKilled;
        m_localRot = 90;
        // Goes through the mountedOn getter, so a mount that is neither a Building nor a Unit
        // still resolves to any Killable.
        m_idleTargetPos.Set(mountedOn.position.x, mountedOn.position.y + 10f);
    }
    public float getDesiredFireRange()
    {
        if (m_canShootWhileMoving)
            return m_fireRangeWhileMoving;
        return m_fireRangeMax;
    }
    override public void CWOnFirstFrame()
    {
		base.CWOnFirstFrame();
    }
    /// <summary>
    /// Idle aiming when there is no target works as follows. A building weapon faces the closest
    /// unit within m_detectionRadius. A rotating unit weapon faces the closest building in that
    /// radius. Failing that it looks 30 units ahead along the vehicle's movement while it has a
    /// path, or 30 units along the mount's yaw otherwise.
    /// </summary>
    override public void CWUpdate()
    {
        updateTargetInRange();
        updateTargetInLOS();
        if (m_target == null)
        {
            if (isMountedOnBuilding)
            {
                // find the over-all closest target
                var unit = BattleController.instance.findClosestUnitInRange(mountedOn.position, 0, m_detectionRadius);
                if (unit != null)
                {
                    m_idleTargetPos = unit.position;
                }
            }
            else
            {
                if (m_canRotate)
                {
                    // find the over-all closest target
                    var building = Playfield.instance.findClosestBuildingInRadius(mountedOn.position, m_detectionRadius);

                    if (building != null)
                    {
                        m_idleTargetPos = building.position;
                    }
                    else if (m_mountedOnVehicle.hasPath)
                    {
                        m_idleTargetPos = mountedOn.position + m_mountedOnVehicle.movingDirection * 30f;
                    }
                    else
                    {
                        m_idleTargetPos = mountedOn.position + MathUtil.angle2DirVec(mountedOn.transform.rotation.eulerAngles.y) * 30f;
                    }
                }
            }
        }
    }
    override public void CWLateUpdate()
    {
    }
    /// <summary>
    /// Subscribed in Awake to the mount's kill event. It stops every MasterAudio sound attached to
    /// each muzzle transform.
    /// </summary>
    void onKilled(Killable k)
    {   // stop sounds producded by muzzle fire when unit is killed
        if( m_muzzleTransforms!=null )
        {   // iterate muzzle fire transforms
            foreach( var t in m_muzzleTransforms )
            {
                MasterAudio.StopAllSoundsOfTransform(t);
            }
        }
    }
    /// <summary>
    /// Returns early when the target is unchanged, so the event is not raised twice. Clearing to
    /// null is a change and does raise it. Range and line of sight are recomputed at once, so the
    /// flags are valid before the next CWUpdate.
    /// </summary>
    public void setTarget(Killable target)
    {
        if (m_target == target)
        {
            return;
        }
        m_target = target;
        updateTargetInRange();
        updateTargetInLOS();
		if( m_onNewTarget!=null )
		{
			m_onNewTarget(target);
		}
    }

    /// <summary>
    /// Heading comes from Atan2(x, y) in degrees. Direction (0,1) gives 0, (1,0) gives 90, (0,-1)
    /// gives 180 and (-1,0) gives -90. With no target and no idle updating, the previous heading is
    /// kept.
    /// </summary>
    private float updateTargetRotation()
    {
        if (m_target != null)
        {
            Vector2 dirVec = (m_attackHitPos - mountedOn.position).normalized;
            m_targetRotation = Mathf.Atan2(dirVec.x, dirVec.y) * Mathf.Rad2Deg;
        }
        else if (m_updateIdleTarget)
        {
            Vector2 dirVec = (m_idleTargetPos - mountedOn.position).normalized;
            m_targetRotation = Mathf.Atan2(dirVec.x, dirVec.y) * Mathf.Rad2Deg;
        }
        // Only a template that is already loaded can be ballistic here, because this reads the
        // field rather than the getter.
        if (m_projectile && m_projectile.m_type == Projectile.Type.Ballistic)
        {
            Quaternion angle;
             bool succeed;
            Vector3 launchPosition = m_muzzleTransforms[0].position;

            if (m_target != null && PrefabSingleton<BattleController>.instance.currentState == BattleController.StateID.Battle)
            {
                // The target is placed at height 0, using the stored x/z pair.
                Vector3 targetPosition = new Vector3(m_attackHitPos.x, 0, m_attackHitPos.y);
                succeed = MathUtil.calcProjectileBearing(launchPosition, targetPosition, m_projectile.m_initialSpeed, out angle, m_projectile.m_ballisticHump);
                if (succeed)
                {
                    // Upward pitch shows as a large x Euler angle. For example, 30 degrees up
                    // reads as 330, and 360 - 330 gives 30. If the bearing cannot be solved, the
                    // previous vertical rotation is kept.
                    this.m_targetVerticalRotation = 360 - angle.eulerAngles.x;
                }
            }
        }
        return m_targetRotation;
    }

    /// <summary>
    /// DeltaAngle gives the shortest signed difference, in -180 to 180. The absolute value gives 0
    /// to 180. For example, weapon 350 and target 10 give 20. The vertical error is computed the
    /// same way from localVertRot.
    /// </summary>
    private float updateAngleToTarget()
    {
        float targetRotation = updateTargetRotation();
        float angleToTarget = Mathf.DeltaAngle(weaponRotation, targetRotation);
        if (angleToTarget < 0) angleToTarget = Mathf.Abs(angleToTarget);
        if (angleToTarget >= 360) angleToTarget = angleToTarget - 360;

        this.m_angleToTarget = angleToTarget;

        float vertangleToTarget = Mathf.DeltaAngle(localVertRot, targetVerticalRotation);
        if (vertangleToTarget < 0) vertangleToTarget = Mathf.Abs(vertangleToTarget);
        if (vertangleToTarget >= 360) vertangleToTarget = vertangleToTarget - 360;
        this.m_vertangleToTarget = vertangleToTarget;

        return angleToTarget;
    }
    /// <summary>
    /// Also runs with no target, so the flags then describe alignment with the idle heading. For
    /// example, with tolerance 5, a horizontal error of 3 and a vertical error of 2: strict LOS is
    /// false and the tolerance flag is true. A vertical error above 3 clears both.
    /// </summary>
    private void updateTargetInLOS()
    {
        if (m_angleTolerance >= 360)
        {
            m_isTargetInLOS = true;
            m_isTargetInLOSWithTolerance = true;
            return;
        }
        float angle = updateAngleToTarget();
        if (angle <= 1f && m_vertangleToTarget <= 3)
        {
            m_isTargetInLOSWithTolerance = true;
            m_isTargetInLOS = true;
        }
        else
        {
            m_isTargetInLOS = false;
            m_isTargetInLOSWithTolerance = (angle <= m_angleTolerance && m_vertangleToTarget <= 3) ? true : false;
        }
    }
    /// <summary>
    /// A building mount fills m_attackTransform by ref, and other mounts fill m_attackHitPos
    /// directly.
    /// </summary>
    private bool updateTargetInRange()
    {
        if (m_target == null)
        {
            m_isTargetInRange = false;
            return m_isTargetInRange;
        }
        if (isMountedOnBuilding)
            m_isTargetInRange = mountedOn.isTargetInRange(ref m_attackTransform);
        else
            m_isTargetInRange = mountedOn.isTargetInRange(ref m_attackHitPos);

        // Whenever an attack transform is set, its world x/z replaces the hit position.
        if (m_attackTransform != null)
        {
            m_attackHitPos.Set(m_attackTransform.position.x, m_attackTransform.position.z);
        }
        return m_isTargetInRange;
    }
    /// <summary>
    /// The catalog keeps templates inactive, so each clone has to be activated.
    /// </summary>
    private Projectile createProjectile()
    {
        if (m_projectile == null)
            return null;
        Projectile rt = Instantiate(m_projectile) as Projectile;
        rt.gameObject.SetActive(true);
        return rt;
    }
    /// <summary>
    /// Unlike the Vector3 overload, this one applies no dispersion.
    /// </summary>
    public Projectile launchProjectile(Transform target, int barrelIndex =0)
    {
        Projectile projectile = createProjectile();
        if (projectile == null)
            return null;

        projectile.initialize(m_muzzleTransforms[barrelIndex], target, this);
        return projectile;
    }
    public Projectile launchProjectile(Vector3 target, int barrelIndex = 0)
    {
        Projectile projectile = createProjectile();
        if (projectile == null)
            return null;

        // Both offsets are applied in the ground plane and leave target.y unchanged. Each spread
        // is tan(half angle) times the muzzle-to-target distance. For example, a dispersion of 10
        // at 100 units gives tan(5°) × 100, about ±8.75.
        if (m_dispersion > 0 || m_dispersionVertical > 0)
        {
            Vector2 delta = new Vector2(target.x, target.z) - new Vector2(m_muzzleTransforms[barrelIndex].position.x, m_muzzleTransforms[barrelIndex].position.z);
            Vector2 toTargetUnit = delta.normalized;
            float halfRad = Mathf.Clamp(m_dispersion / 2f, 0, 89.9f);
            float tRange = Mathf.Tan(Mathf.Deg2Rad * halfRad) * delta.magnitude;
            float ran = CWRandom.Range(-tRange, tRange);
            // The perpendicular in the ground plane moves the aim point sideways.
            Vector2 perp = new Vector2(toTargetUnit.y, -toTargetUnit.x);
            perp = perp * ran;
            target.x += perp.x;
            target.z += perp.y;

            halfRad = Mathf.Clamp(m_dispersionVertical / 2f, 0, 89.9f);
            tRange = Mathf.Tan(Mathf.Deg2Rad * halfRad) * delta.magnitude;
            float ran2 = CWRandom.Range(-tRange, tRange);
            // The vertical spread moves the point along the direction to the target, so it lands
            // nearer or farther rather than higher.
            Vector2 up = new Vector2(toTargetUnit.x, toTargetUnit.y);
            up = up * ran2;
            target.x += up.x;
            target.z += up.y;
        }

        projectile.initialize(m_muzzleTransforms[barrelIndex], target, this);
        return projectile;
    }
    public void factoryInit(int level)
    {
    }
    /// <summary>
    /// The cache key comes from the mount's type name and level, so weapons of the same type and
    /// level share one template.
    /// </summary>
    void initProjectile()
    {
        m_projectile = ProjectileTemplateCatalog.getProjectile(mountedOn.typeName, mountedOn.m_level, isMountedOnBuilding);
    }
	public void onEnterShot()
	{
		if( m_onEnterShot!=null )
			m_onEnterShot();
	}
	public void onLeaveShot()
	{
		if( m_onLeaveShot!=null )
			m_onLeaveShot();
	}
    /// <summary>
    /// Resolves the mount itself, so it still works when Awake has not run. It draws the range
    /// circle, the horizontal dispersion triangle and, if set, the vertical one, plus the idle aim
    /// point.
    /// </summary>
    private void OnDrawGizmos()
    {
        float srange = m_fireRangeMax;
        Vector3 rvec = m_muzzleTransforms[0].transform.forward;
        Vector3 perpHorizontal = Vector3.Cross(rvec, Vector3.up);//get a perp vector within the ground vector from basevec
        Vector3 pos = m_muzzleTransforms[0].transform.position;

        float halfrad = Mathf.Clamp(m_dispersion / 2f, 0, 89.9f);
        float fanRange = Mathf.Tan(Mathf.Deg2Rad * halfrad);
        if (m_mountedOn == null)
        {
            m_mountedOn = GetComponent<Building>();
            m_mountedOnBuilding = (m_mountedOn != null) ? true : false;
            if (!m_mountedOnBuilding)
            {
                m_mountedOn = GetComponent<Unit>();
            }
        }
        GizmosExtra.GizmosDrawCircle(m_mountedOn.transform.position, Vector3.up, srange, 30);
        // draw the weapon range on the ground
        Debug.DrawLine(pos, pos + (srange) * (rvec - fanRange * perpHorizontal));
        Debug.DrawLine(pos, pos + (srange) * (rvec + fanRange * perpHorizontal));
        // Joins the two fan edges at range srange, using the same tangent spread that
        // launchProjectile applies.
        Debug.DrawLine(pos + (srange) * (rvec - fanRange * perpHorizontal), pos + (srange) * (rvec + fanRange * perpHorizontal));

        if (m_dispersionVertical > 0)
        {
            halfrad = Mathf.Clamp(m_dispersionVertical / 2f, 0, 89.9f);
            fanRange = Mathf.Tan(Mathf.Deg2Rad * halfrad);
            Vector3 perpVertical = Vector3.up;
            Debug.DrawLine(pos, pos + (srange) * (rvec - fanRange * perpVertical));
            Debug.DrawLine(pos, pos + (srange) * (rvec + fanRange * perpVertical));
            Debug.DrawLine(pos + (srange) * (rvec - fanRange * perpVertical), pos + (srange) * (rvec + fanRange * perpVertical));
        }

        //display idle target
        Gizmos.DrawWireSphere(new Vector3(m_idleTargetPos.x, 0, m_idleTargetPos.y), 3);
    }
}
/// <summary>
/// Caches one inactive projectile template per key, made by joining the type name and the level
/// (for example "Tank" and 2 give "Tank2").
/// </summary>
internal static class ProjectileTemplateCatalog
{
    static Dictionary<string, Projectile> m_catalog = new Dictionary<string, Projectile>();
    public static Projectile getProjectile(string typeName, int level, bool isBuilding)
    {
        Projectile projectile = null;
        string key = typeName+level;
        // The first request creates "<type>_projectile" through the factory and loads sheet values
        // for that level. It then scales damage by the building or unit booster once. A null
        // result from a failed creation is cached too, so later calls return null without
        // retrying. The key does not include isBuilding, so whichever caller creates the entry
        // fixes which booster applies.
        if (!m_catalog.TryGetValue(key, out projectile))
        {
            string projectileName = typeName + "_projectile";
            GameObject obj = Singleton<CWFactory>.instance.create(projectileName, -1, null, true);
            if (obj != null)
            {
                obj.SetActive(false);
                projectile = obj.GetComponent<Projectile>();
                projectile.m_level = level;
                SheetLoadable.loadParamsFromSheet(obj, level, typeName);
                projectile.m_damage *= PrefabSingleton<BattleController>.instance.getBooster(isBuilding ? BoosterType.BUILDING_DAMAGE : BoosterType.UNIT_OUTPUT);
            }
            m_catalog.Add(key, projectile);
        }
        return projectile;
    }
    /// <summary>
    /// Empties the cache, so the next request rebuilds its template and reapplies the current
    /// booster.
    /// </summary>
    public static void cleanUp()
    {
        m_catalog.Clear();
    }

}
