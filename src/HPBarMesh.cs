/*
 * Each frame, rebuilds health bars for damaged units and buildings as pairs of particles in the
 * inherited particle mesh, then runs the base Update. Each bar is a white back particle and a
 * colored front particle whose width and u range scale with the HP fraction. Unit bars change
 * color with the fraction, while building bars always use one color.
 */
using UnityEngine;
using UnityEngine.UI;

public class HPBarMesh : particle_mesh {
    public static HPBarMesh instance = null;

	public Vector2 unitHpBarSize = new Vector2(1f, 0.15f);
	public Vector2 buildingHpBarSize = new Vector2(1f, 0.15f);

	public Color HpBarColor1 = Color.green;
	public Color HpBarColor2 = Color.yellow;
	public Color HpBarColor3 = Color.red;
	public Color HpBarColorBuilding = Color.red;

    public override void Awake()
    {
        instance = this;

        base.Awake();
    }

    void OnDestroy()
    {
        instance = null;
    }

    public override void Update()
    {
		// Starts from zero so add_particle refills the mesh from the start each frame.
		particle_count = 0;

		// The camera stays null until the playfield camera controller exists, and then it is
		// fetched once.
		if(_camera == null && PlayfieldCameraController.isCreated())
		{
			_camera = PlayfieldCameraController.instance.GetComponent<Camera>();
		}

		int buildingCnt = Playfield.instance.buildings.Count;
		int unitCnt = PrefabSingleton<BattleController>.instance.activeUnits.Count;
		// Two particles per unit and per building, counted before filtering, so this is an upper
		// bound. Capacity only grows. For example, 10 buildings and 5 units give 30.
		int reqMeshCount = 2 * (buildingCnt + unitCnt);

		if(max_elem_count < reqMeshCount)
		{
			set_max_elem_count(reqMeshCount);
		}

		float barMaxPercent = 0.95f;

		foreach (Unit curUnit in PrefabSingleton<BattleController>.instance.activeUnits)
		{
			// Dead and full-health entities get no bar.
			if ((float)curUnit.curHP > 0 && curUnit.curHP < curUnit.m_maxHP)
			{
				particle_vertex backVert = add_particle();
				particle_vertex frontVert = add_particle();

				backVert.color = Color.white;

				float curPercent = (float)curUnit.m_curHP / curUnit.m_maxHP;
				// For example, 15% picks HpBarColor3, 30% picks HpBarColor2, and 40% or more picks
				// HpBarColor1.
				frontVert.color = (curPercent < 0.2f ? HpBarColor3 : curPercent < 0.4f ? HpBarColor2 : HpBarColor1);

				// The back bar uses the lower half of the texture's v range. The front bar uses
				// the upper half, with u cut at the HP fraction.
				backVert.uv = new Vector4(0f, 0f, 1f, 0.5f);
				frontVert.uv = new Vector4(0f, 0.5f, curPercent, 1f);

				backVert.size = unitHpBarSize;
				// With fraction 0.5 and size (1, 0.15), the front bar is (0.475, 0.1).
				frontVert.size = new Vector2(curPercent * barMaxPercent * unitHpBarSize.x, (float)2/3 * unitHpBarSize.y);

				// With width 1, the back offset x is -1 and the front offset x is -0.95.
				frontVert.offset.x = (1f - barMaxPercent) * unitHpBarSize.x - backVert.size.x;
				backVert.offset.x = -backVert.size.x;

				backVert.offset.z = 0;
				frontVert.offset.z = -0.2f;

				// Both layers get the same y offset, 0.85 with the default size.
				backVert.offset.y = unitHpBarSize.x - unitHpBarSize.y;
				frontVert.offset.y = unitHpBarSize.x - unitHpBarSize.y;

				backVert.pos = curUnit.transform.position + curUnit.m_hpBarYOffset * Vector3.up;
				frontVert.pos = curUnit.transform.position + curUnit.m_hpBarYOffset * Vector3.up;
			}
		}

		foreach (Building building in BasicSingleton<Playfield>.instance.buildings)
		{
			if ((float)building.curHP > 0 && building.curHP < building.m_maxHP)
			{
				particle_vertex backVert = add_particle();
				particle_vertex frontVert = add_particle();

				backVert.color = Color.white;

				float curPercent = (float)building.m_curHP / building.m_maxHP;
				frontVert.color = HpBarColorBuilding;

				backVert.uv = new Vector4(0f, 0f, 1f, 0.5f);
				frontVert.uv = new Vector4(0f, 0.5f, curPercent, 1f);

				backVert.size = buildingHpBarSize;
				frontVert.size = new Vector2(curPercent * barMaxPercent * buildingHpBarSize.x, (float)2/3 * buildingHpBarSize.y);

				frontVert.offset.x = (1f - barMaxPercent) * buildingHpBarSize.x - backVert.size.x;
				backVert.offset.x = -backVert.size.x;


				backVert.offset.z = 0;
				frontVert.offset.z = -0.2f;

				backVert.offset.y = buildingHpBarSize.x - buildingHpBarSize.y;
				frontVert.offset.y = buildingHpBarSize.x - buildingHpBarSize.y;

				backVert.pos = building.transform.position + building.m_hpBarYOffset * Vector3.up;
				frontVert.pos = building.transform.position + building.m_hpBarYOffset * Vector3.up;
			}
		}

		base.Update();
    }
}
