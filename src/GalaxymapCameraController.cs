/*
 * Drives the galaxy-map camera from touch, gyro and scripted transitions. Each frame Update first
 * restores the untilted position kept in m_curpos. It then either plays a transition or runs
 * NewUpdate, which turns one-finger drags into pans and two-finger drags into FOV zoom with
 * inertia. Next it keeps the view frustum from leaving a collision box read in Awake, and scales
 * the overlays by FOV. applyGyro then adds a temporary tilt on top. Every 0.1 s it also raises
 * colony-lost effects for stored invasion planets that come on screen.
 */
using UnityEngine;

public class GalaxymapCameraController : BasicSingleton<GalaxymapCameraController> {

	/// <summary>
	/// Planet-overlay listeners receive true when the FOV rises above m_planetOverlayFovTreshold
	/// and false when it falls below it.
	/// </summary>
	public delegate void m_planetOverlayTresholdExceedDelegate(bool above);
	private const float minfovmultiplier = 1.1f;

	#region public fields

	public bool m_disabled = true;

	public float m_tapTreshold = 0.1f;
	public float m_pitchAngle = 45f;
	public float m_distanceFromGround = 100f;
	public float m_groundPlaneZ;

	public float m_minFOV = 3f;
	public float m_maxFOV = 24f;
	public float FOV_DumpingSpeed = 3;
	public Vector2 m_moveLimit = new Vector2(100,100);
	public float m_wheelSpeed = 2f;
	public float m_speedMultiplier = 20f;
	public float m_maxAcceleration = 10f;
	public float m_accelerationDamping = 6f;

	[Header("Camera distance - Area overlay")]
	public Vector3 m_areaScale = Vector3.one;
	[Range(0.00001f, 20f)] public float m_areaMinScale = 1f;
	[Range(0.00001f, 20f)] public float m_areaMaxScale = 1f;

	[Header("Camera distance - Planet overlay")]
	public float m_planetOverlayScale = 1f;
	[Range(0.00001f, 20f)] public float m_planetOverlayMinScale = 1f;
	[Range(0.00001f, 20f)] public float m_planetOverlayMaxScale = 1f;
	[Range(0f,2f)] public float m_planetOverlayFadeOutTime = 0.2f;
	[Range(0f,120f)] public float m_planetOverlayFovTreshold = 20f;

	#endregion

	#region properties

	public Camera camera {
		
		get {
			if(m_camera == null)
				m_camera = GetComponent<Camera>();

			return m_camera;
		}
	}

	[HideInInspector] private bool m_userControlEnabled = true;
	public bool userControlEnabled {
		get { return m_userControlEnabled; }
		set { m_userControlEnabled = value; }
	}

	#endregion

	#region private fields
	
	private readonly float kMinPossibleSmooth = 99f;
	public float MaxTiltAgle = 4f;
	public float CamPosTiltFactor = 100f;
	public float Smooth = 2f;
	private float HorizontalTilt;
	private float VerticalTilt;

	private Camera m_camera;				// link to main camera
	private float m_curSmooth;
	private float m_maxAcc;					// maximal acceleration in current frame
	private Plane m_groundPlane;
	private float m_tapTimer = 0f;

	private Vector2 m_collisionMin = new Vector2();
	private Vector2 m_collisionMax = new Vector2();

	private float m_startFOV;
	public float StartOrientationX;
	public float StartOrientationY;
	public float StartOrientationZ;

	#endregion

	#region methods

	/// <summary>
	/// Normalises the screen position to 0..1 and accepts only an inner box: 7%–93% horizontally
	/// and 10%–90% vertically. For example, on a 1920 px wide screen x = 100 px gives 0.052, which
	/// counts as off screen.
	/// </summary>
	public bool IsPlanetOnScreenPercent(Planet p) {
		Vector3 screenpos = m_camera.WorldToScreenPoint(p.transform.position);
		float x = screenpos.x / m_camera.pixelWidth;
		float y = screenpos.y / m_camera.pixelHeight;

		return ((x > 0.07f && x < 0.93f) && (y > 0.1f && y < 0.9f));

	}

	/// <summary>
	/// Records which side of the FOV threshold was last reported, so the delegate fires once per
	/// crossing.
	/// </summary>
	private bool m_planetOverlayVisible = false;
	public m_planetOverlayTresholdExceedDelegate m_planetOverlayTresholdExceedDelegates;

	public override void Awake () {
		base.Awake();

		Input.gyro.enabled = true;

		// init the collision box based on virtual map
		StartOrientationX = Input.gyro.gravity.x;
		StartOrientationY = Input.gyro.gravity.y;
		StartOrientationZ = Input.gyro.gravity.z;
		// The box runs from offset − size/2 to offset + size/2. For example, offset (0,0) and size
		// (200,100) give (-100,-50)..(100,50). If rootNode is null, both corners stay at zero.
		if(CWScene<GalaxyMapRoot>.instance.rootNode != null) {

			// init the collision box by box collider if exist
			BoxCollider2D bc = CWScene<GalaxyMapRoot>.instance.rootNode.GetComponent<BoxCollider2D>();
			if(bc != null) {

				Vector2 min = bc.offset;
				Vector2 size = bc.size;
				m_collisionMin = min - (size / 2);
				m_collisionMax = min + (size / 2);
			}
			else {

				// init the collision box huge if no box collider on virtual map
				m_collisionMin.Set(-9000,-9000);
				m_collisionMax.Set(9000,9000);
			}
		}

		m_camera = GetComponent<Camera>();
		// All three points have z = 0, so this is the z = 0 plane that touch rays fall back to
		// when they miss a planet.
		m_groundPlane = new Plane(new Vector3(0,1,0), new Vector3(1,1,0), new Vector3(1,0,0));
		reset();
	}

	/// <summary>
	/// Moves the camera by the world-space offset between the current and previous hit points, so
	/// the grabbed point stays under the finger. NewUpdate zeroes velocity on touched frames before
	/// calling this, so velocity ends up as half of the latest frame's move. That half-move is the
	/// inertia used once the fingers lift.
	/// </summary>
	private void translate(Vector3 act, Vector3 last) {
		float mix = 0.5f;
		velocity = mix * (last - act) + (1 - mix) * velocity;

		transform.position -= (act - last);
	}

	/// <summary>
	/// Pinch zoom: the change in the finger-to-finger vector is projected onto the old vector. With
	/// fingers 100 px apart along x moving to 150 px, the change is (50,0), so zoom = -50 × 0.015 =
	/// -0.75 FOV, which zooms in. The camera then pans by the movement of the two fingers' world
	/// midpoint.
	/// </summary>
	private void zoom() {
		if(tc < 2)  // sanity check
			return;

		// angular change of map
		Vector2 oldvec = m_lastscreenposition[1] - m_lastscreenposition[0];
		Vector2 newvec = m_actscreenposition[1] - m_actscreenposition[0];
		newvec -= oldvec;
		// project changing vector onto line conecting two points
		float zoom = -Vector3.Dot(oldvec.normalized, newvec);
		zoom *= zoomrate;
		float fov = m_camera.fieldOfView;
		fov += zoom;
		m_camera.fieldOfView = Mathf.Clamp(fov, m_minFOV, m_maxFOV); // clamp percepeted FOV to [minFov, maxFov]
		translate((m_actworldposition[0]+m_actworldposition[1])/2, (m_lastworldposition[0]+m_lastworldposition[1])/2);

	}

	public float zoomrate = 0.015f;
	public float zoombackrate = 0.1f;

	public float velocitydamp = 0.93f;

	// Use this for initialization
	private void Start() {
		m_curSmooth = m_accelerationDamping;
		// -1 never equals a touch count, so the first frame always counts as changed and records
		// start positions.
		m_ltc = -1;
		moving = false;
		// m_curpos holds the camera position without the gyro offset; Update restores it every
		// frame.
		m_curpos = transform.position;
	}


	private Vector2[] m_lastscreenposition = new Vector2[2];
	private Vector2[] m_actscreenposition = new Vector2[2];
	private Vector3[] m_lastworldposition = new Vector3[2];
	private Vector3[] m_actworldposition = new Vector3[2];

	private int m_ltc;
	/// <summary>
	/// m_ltc is the touch count of the previous frame and tc that of the current one.
	/// </summary>
	private int ft; // frames elapsed since int last touch/click
	private Vector2 m_frustumVecMin = Vector2.zero; // Frustum of camera at m_minFov
	private Vector2 m_frustumVecMax = Vector2.zero; // Frustum at m_max Fov
	private Vector3 velocity;
	private int tc;
	private bool moving;
	private Vector3 m_curpos;
	private float lastInvasionCheck;
	// Intialize the cmaera position as look from above of the xy-plane
	public void reset() {
		transform.eulerAngles = new Vector3(m_pitchAngle,0,0);
		// Places the camera at m_distanceFromGround along forward, rotated about the up axis by
		// the pitch angle.
		Vector3 pos = Quaternion.AngleAxis(m_pitchAngle, Vector3.up) * Vector3.forward * m_distanceFromGround;
		m_curpos = pos;
		transform.position = pos;
		m_camera = GetComponent<Camera>();
		// Calculate fov min and max frustums.
		m_camera.fieldOfView = m_minFOV;
		m_frustumVecMin = getWorldPoint(new Vector2(0.0f,0.0f));
		m_camera.fieldOfView = m_maxFOV;
		m_frustumVecMax = getWorldPoint(new Vector2(0.0f,0.0f));
		// Starts below the minimum: with m_minFOV 3 this gives 2.4. While no finger is down,
		// NewUpdate then eases the FOV back toward 3.3.
		m_camera.fieldOfView = m_minFOV * 0.8f;
	}

	private void NewUpdate() {
		tc = 0;

		// Track position
		for(int i = 0; i < Input.touchCount && tc < 2 ; i++) {
			Touch touch = Input.GetTouch(i);
			if(touch.fingerId < 2 && touch.phase != TouchPhase.Canceled && touch.phase != TouchPhase.Ended)
				   	m_actscreenposition[tc++] = Input.GetTouch(i).position;
	   	}

    	// compute world positions
		for(int i = 0; i < tc; i++) {
			Ray ray = m_camera.ScreenPointToRay(m_actscreenposition[i]);
			RaycastHit rhit;

			// try to intersect planets
			if(Physics.Raycast(ray, out rhit, Mathf.Infinity, LayerMask.GetMask("planets"))) {
				m_actworldposition[i] = rhit.point;
			}
			else {

				// intersect ground plane
			    float dist;
			    m_groundPlane.Raycast(ray, out dist);
				m_actworldposition[i] = ray.origin + dist * ray.direction;
			}
		}

		// apply inertia effect
		if(tc == 0) {
			// Inertia: the stored velocity shrinks by velocitydamp each untouched frame; with 0.93
			// it is about 48% after 10 frames.
			velocity *= velocitydamp;
			transform.position += velocity;
			float minfov = m_minFOV * minfovmultiplier;
			if(m_camera.fieldOfView < minfov)
				m_camera.fieldOfView += (minfov - m_camera.fieldOfView) * zoombackrate;

			moving = false;
		}
		else
			velocity = Vector3.zero;

		// touches are same as last frame
		if(tc == m_ltc) {
			// touch moved far enough from origin?
			if(!moving && InputManager.instance != null) {
				// Dead zone of 10 px scaled by InputManager.scalingFactor, measured from the
				// touch-down point, so small taps do not pan. Once set, moving stays true until
				// all fingers lift.
				float thr = 10.0f * InputManager.scalingFactor;
				for(int i = 0; i < tc; i++)
				{
					if(Mathf.Abs(m_actscreenposition[i].x - m_lastscreenposition[i].x) > thr ||
						Mathf.Abs(m_actscreenposition[i].y - m_lastscreenposition[i].y) > thr)
					{
						moving = true;
						break;
					}
				}
			}
			if(moving) {
				switch(tc) {

				case 1:
					translate(m_actworldposition[0], m_lastworldposition[0]);
				break;
				case 2:
					zoom();
				break;
				}
			}
		}
		// changed since last frame
		if(m_ltc != tc || moving) {
			for(int i = 0; i < tc; i++) {
				m_lastscreenposition[i] = m_actscreenposition[i];

				Ray ray = m_camera.ScreenPointToRay(m_actscreenposition[i]);
				RaycastHit rhit;

				// try to intersect planets
				if(Physics.Raycast(ray, out rhit, Mathf.Infinity, LayerMask.GetMask("planets"))) {
					m_lastworldposition[i] = rhit.point;
				}
				else {
					// intersect ground plane
				    float dist;
				    m_groundPlane.Raycast(ray, out dist);
					m_lastworldposition[i] = ray.origin + dist * ray.direction;
				}
			}
		}
		m_ltc = tc;
	}

	private bool m_isAnimPLaying = false;
	private float m_transZoomFrom;
	private float m_transZoomTo;
	private float m_transTime;
	private float m_transDelta;
	private Vector3 m_transPosFrom = new Vector3(); // orig pos
	private Vector3 m_transPosTo = new Vector3(); // pos to transite to
	private bool m_useFade;
	private System.Action m_onTransFinishedCallBack;

	// ---------------------------------------------------------------------
	public const  string NewInvasion = "newinvasion" ;
	// ---------------------------------------------------------------------
	// Update is called once per frame
	void Update () {
		// Runs at most every 0.1 s and not during the tutorial.
		if(lastInvasionCheck + 0.1f < Time.time && !Singleton<StoryController>.instance.isInTutorialMode()) {
			lastInvasionCheck = Time.time;

			// Pipe-separated planet ids. Each on-screen planet with an owner queues a ColonyLost
			// effect once per pass. On-screen ids are dropped and off-screen ids are kept. For
			// "3|7" with only 3 visible, the stored list becomes "7". Nothing is written unless a
			// planet was on screen.
			string[] planetsId = UserProfile.GetString(NewInvasion, string.Empty).Split(new char[]{'|'});

			string newInvasions = string.Empty;
			System.Collections.Generic.HashSet<string> planetsIdOnScreen = new System.Collections.Generic.HashSet<string>();
			foreach(string get in planetsId) {

				if(string.IsNullOrEmpty(get))
					continue;

				var planetId = int.Parse(get);
				var planet = Singleton<PlanetController>.instance.getPlanet((short)planetId);
				if(IsPlanetOnScreenPercent(planet)) {
					if(planet.GetPlanetOwnerType() != ePlanetOwnerType.None) {
						if( !planetsIdOnScreen.Contains(get) ) {
							var data = new System.Collections.Generic.Dictionary<string, string>();
							data["planetId"] = planet.planetid.ToString();
							PrefabSingleton<CWPlayer>.instance.addPostponedEffectEvent(CWPlayer.PostponedEffectType.ColonyLost, data);

						}
					}
					planetsIdOnScreen.Add(get);
				}
				else {
					if(newInvasions.Length > 0)
						newInvasions += '|';
					newInvasions += get;
				}
			}

			if(planetsIdOnScreen.Count > 0)
				UserProfile.SetString(NewInvasion, newInvasions);
		}

		// Resetting to m_curpos and identity discards last frame's gyro tilt and offset, so
		// applyGyro never accumulates.
		transform.position = m_curpos;
		transform.rotation = Quaternion.identity;

		if(m_isAnimPLaying) {
			updateTransition();
			applyGyro();
			return;
		}

		if(!m_userControlEnabled) {
			applyGyro();
			return;
		}

		// Ignoring our input while the GUI is in use.
		if(InputManager.guiInUse && !GUIController.instance.isActive(ScreenType.story) && !GUIController.instance.isActive(ScreenType.tutorialNameInputDialog))
		{
			applyGyro();
			return;
		}


		transform.rotation = Quaternion.identity;


		NewUpdate();

		float curFov = m_camera.fieldOfView;

		Vector2 campos = new Vector2(transform.position.x, transform.position.y);
		Vector2 camtarg = campos;

		// mult is the FOV's fraction between min and max. The frustum half-size is lerped from the
		// two samples taken in reset.
		float mult = (curFov - m_minFOV) / (m_maxFOV - m_minFOV);
		Vector2 fov = Vector2.Lerp(m_frustumVecMin, m_frustumVecMax, mult);
		Vector2 upperRightFrustum = camtarg + fov;
		Vector2 lowerLeftFrustum = camtarg - fov;

		// Each check fires only when the frustum box lies wholly beyond a side of the collision
		// box. The target is then set so the box's far edge sits exactly on that side. For
		// example, upperRight.x becomes m_collisionMin.x − fov.x + fov.x = m_collisionMin.x.
		if(upperRightFrustum.x < m_collisionMin.x)
			camtarg.x = m_collisionMin.x-fov.x;
		if(upperRightFrustum.y < m_collisionMin.y)
			camtarg.y = m_collisionMin.y-fov.y;
		if(lowerLeftFrustum.x > m_collisionMax.x)
			camtarg.x = m_collisionMax.x+fov.x;
		if(lowerLeftFrustum.y > m_collisionMax.y)
			camtarg.y = m_collisionMax.y+fov.y;
		transform.position += new Vector3(camtarg.x -campos.x, camtarg.y-campos.y,0);
		// Stored before applyGyro, so the saved position excludes the tilt offset.
		m_curpos = transform.position;
		m_tapTimer -= GameController.deltaTime;

		applyGyro();

		// adjust map minimum and maximum overlay scale with relation to current FOV
		float fovper = Mathf.InverseLerp(m_minFOV, m_maxFOV, m_camera.fieldOfView);

		// area overlay
		float scaler = Mathf.Lerp(m_areaMinScale, m_areaMaxScale, fovper);
		m_areaScale.Set(scaler, scaler, scaler);

		// planet overlay
		scaler = Mathf.Lerp(m_planetOverlayMinScale, m_planetOverlayMaxScale, fovper);
		m_planetOverlayScale = scaler;

		if(m_planetOverlayVisible) {
			if(m_camera.fieldOfView > m_planetOverlayFovTreshold) {

				if(m_planetOverlayTresholdExceedDelegates != null)
					m_planetOverlayTresholdExceedDelegates(true);
				m_planetOverlayVisible = !m_planetOverlayVisible;
			}
		}
		else {
			if(m_camera.fieldOfView < m_planetOverlayFovTreshold) {

				if(m_planetOverlayTresholdExceedDelegates != null)
					m_planetOverlayTresholdExceedDelegates(false);
				m_planetOverlayVisible = !m_planetOverlayVisible;
			}
		}
	}

	public Vector2 getWorldPoint(Vector2 screenPoint) {
		return getWorldPoint(screenPoint, m_camera.fieldOfView);
	}
	public Vector2 getWorldPoint(Vector2 screenPoint, float targetFov) {
		Vector3 ret = getWorldPoint3(screenPoint, targetFov);
		return new Vector2(ret.x, ret.y);
	}
	public Vector3 getWorldPoint3(Vector2 screenPoint) {
		return getWorldPoint3(screenPoint, m_camera.fieldOfView);
	}
	/// <summary>
	/// The FOV is swapped in only to build the ray and then restored. The ray tests planets first,
	/// then the ground plane, and returns the origin when both miss.
	/// </summary>
	public Vector3 getWorldPoint3(Vector2 screenPoint, float targetFov) {
		float tmp = m_camera.fieldOfView;
		m_camera.fieldOfView = targetFov;
		Ray ray = m_camera.ScreenPointToRay(screenPoint);
		m_camera.fieldOfView = tmp;
		RaycastHit rhit;
		if(Physics.Raycast(ray, out rhit, Mathf.Infinity, LayerMask.GetMask("planets")))
			return rhit.point;
		else {
		    float dist;
			if(m_groundPlane.Raycast(ray, out dist))
				return ray.GetPoint(dist);
		    else
		    	return new Vector3(0,0,0);
		}
	}

	/// <summary>
	/// Also sets m_curpos and both last world positions, so Update's restore to m_curpos keeps this
	/// position.
	/// </summary>
	public void setPos(Vector2 pos) {
		m_lastscreenposition [0] = m_lastscreenposition [1] = pos;
		m_lastscreenposition[1] = pos;
		transform.position = new Vector3(pos.x, pos.y, transform.position.z);
		m_curpos = m_lastworldposition[0] = m_lastworldposition[1] = transform.position;
	}

	#region transition animation

	/// <summary>
	/// Clamping uses the same lower bound as the zoom-back (m_minFOV × 1.1). Zeroing velocity stops
	/// any leftover inertia. While playing, Update skips touch input and calls updateTransition
	/// instead.
	/// </summary>
	public void playTransition(Vector3 targetPos, float targetZoom, float time, bool useFade = false, bool clamping = false, System.Action onFinished = null) {

		m_onTransFinishedCallBack = onFinished;

		m_useFade = useFade;

		m_transPosFrom = m_curpos;
		m_transPosTo = targetPos;
		m_transPosTo.z = transform.position.z;
		m_transZoomFrom = m_camera.fieldOfView;

		if(clamping)
			m_transZoomTo = Mathf.Clamp(targetZoom, m_minFOV * minfovmultiplier, m_maxFOV);	// will clamp at min zoom
		else
			m_transZoomTo = targetZoom;

		m_transTime = time;
		m_isAnimPLaying = true;
		m_transDelta = 0f;

		velocity = Vector3.zero; // stops the current movement after release
	}

	private void updateTransition() {
		// Progress is taken before m_transDelta advances, so the first frame starts at 0. With
		// time 0 this division gives NaN, but the end check below stops the transition before that
		// value is applied.
		float time01 = m_transDelta / m_transTime;

		// update easein easeout linear interpolation
		time01 = MathUtil.circLerp(time01);

		// update values
		float zoom = Mathf.Lerp(m_transZoomFrom, m_transZoomTo, time01);
		Vector3 pos = Vector3.Lerp(m_transPosFrom, m_transPosTo, time01);

		// update delta
		m_transDelta += Time.deltaTime;

		// if is the end, stop the transition
		if(m_transDelta >= m_transTime) {
			stopTransAnim();
			return;
		}

		// update the camera
		m_camera.fieldOfView = zoom;
		setPos(pos);

		if(m_useFade && m_transZoomTo != m_transZoomFrom) {
			// When zooming in (the target FOV is smaller), fade follows progress; otherwise it
			// follows 1 − progress. stopTransAnim sets the end value to 1 or 0 to match.
			PrefabSingleton<ScreenFader>.instance.setFade((m_transZoomTo < m_transZoomFrom) ? time01 : 1.0f - time01);
		}
	}

	// Stops an ongoing translation immediately and positions the camera to its target position.
	private void stopTransAnim() {
		m_camera.fieldOfView = m_transZoomTo;
		setPos(m_transPosTo);

		m_isAnimPLaying = false;

		if(m_useFade) {
			PrefabSingleton<ScreenFader>.instance.setFade((m_transZoomTo < m_transZoomFrom) ? 1 : 0);
		}

		if(m_onTransFinishedCallBack != null)
			m_onTransFinishedCallBack();
	}

	#endregion

	void OnDrawGizmos() {
		if(m_camera != null) {
			Vector3 w1 = getWorldPoint3(new Vector2(0.0f,0.0f));
			Vector3 w2 = getWorldPoint3(new Vector2(Screen.width, 0.0f));
			Vector3 w3 = getWorldPoint3(new Vector2(Screen.width, Screen.height));
			Vector3 w4 = getWorldPoint3(new Vector2(0.0f, Screen.height));
			Vector3 pos = m_camera.transform.position;


			Gizmos.color = Color.white;
			Gizmos.DrawLine(pos, w1);
			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(pos, w2);
			Gizmos.DrawLine(pos, w3);
			Gizmos.DrawLine(pos, w4);
			float mult = (m_camera.fieldOfView - m_minFOV) / (m_maxFOV - m_minFOV);
			Vector2 fov = Vector2.Lerp(m_frustumVecMin, m_frustumVecMax, mult);
			// Red line from the camera toward the frustum offset that Update uses for clamping.
			Vector3 p1 = new Vector3(fov.x, fov.y,w1.z) + new Vector3(m_camera.transform.position.x, m_camera.transform.position.y, w1.z);
			Gizmos.color = Color.red;
			Gizmos.DrawLine(p1, pos);

		}
	}

	private void applyGyro() {

		if(Singleton<StoryController>.isCreated() && !Singleton<StoryController>.instance.isInTutorialMode()) {
			float curFov = m_camera.fieldOfView;

			if(curFov > 0f) {
				// Tilt scales with FOV / m_maxFOV. With MaxTiltAgle 4, gravity.x 0.5, FOV 12 and
				// max 24, this gives 4 × 0.5 × 0.5 = 1°. Translate then shifts the camera along
				// its rotated local axes by the tilt times CamPosTiltFactor.
				HorizontalTilt = Input.gyro.gravity.x * MaxTiltAgle  * ( curFov / m_maxFOV) ;
				VerticalTilt = -Input.gyro.gravity.z * MaxTiltAgle  * ( curFov / m_maxFOV) ;
				transform.eulerAngles = new Vector3(VerticalTilt, HorizontalTilt, 0f);
				transform.Translate(-HorizontalTilt * CamPosTiltFactor, VerticalTilt * CamPosTiltFactor, 0f);
			}
		}
	}
	#endregion
}

internal class comp {
	private const float eps = 0.001f;
	public static float maxdiff = 0;

	/// <summary>
	/// True when the values differ by less than 0.001. maxdiff keeps the largest difference seen
	/// across all calls.
	/// </summary>
	public static bool eq(float x, float y) {
		float diff = Mathf.Abs(x - y);
		if(diff > maxdiff)
			maxdiff = diff;
		return diff < eps;
	}
}
