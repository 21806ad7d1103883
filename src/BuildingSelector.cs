/*
 * Shows the selection of one building: set attaches this object to the building, raises
 * buildingSelected, swaps the building's materials for selection-shader copies, sizes a grid decal
 * to the building, and for armed buildings grows range rings over about half a second. While
 * something is selected, Update rebuilds and spins the rings, raises the shader sweep height up to
 * 16 and pins this object to y = 0. hide undoes this: it restores materials and shadow flags,
 * detaches, raises buildingDeselected and clears the selection. Update and the selection animation
 * do nothing until set has run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("CW/BuildingSelector")]
public class BuildingSelector : MonoBehaviour
{
	/// <summary>
	/// Signature for the two static events; the argument is the building being selected or
	/// deselected.
	/// </summary>
	public delegate void E_BuildingSelected(Building selectedItem);
	public float m_outlineWidth = 4.0f;
	public int m_nSegments = 100;
	public float m_decorWidth = 4.0f;
	public float m_decorSpaceing = 1.0f;
	public float m_startDecorAngle = 120.0f;
	public float m_endDecorAngle = 240.0f;
	public int m_nDecors = 3;
	public float m_min;
	public float m_max;
	public float m_selectionSpeed = 4.0f;
	public Color m_decorColor;

	public Material m_outlineMat;
	public Material m_rangeMat;
	public Material m_decorMat;
	public Texture m_selectionTexture;
	public Color m_selectionColor;
	private float m_selectionHeightPos;
	private Building m_selected;
	private Transform m_rangeDisplayTransform;
	private float m_vertSelSpeed;
	public GameObject m_gridDecal;

	public static E_BuildingSelected buildingSelected;
	/// <summary>
	/// Raised by hide before m_selected is cleared, so handlers still get the building that is
	/// being deselected.
	/// </summary>
	public static E_BuildingSelected buildingDeselected;

	/// <summary>
	/// Indexes into m_rings: slots 0–2 hold the outlines and range fill, 3–8 hold the six decor
	/// arcs, and Last (9) is the array length.
	/// </summary>
	enum RingID
	{
		Inner=0,
		Outer,
		Range,
		Decor,
		Decor0inner = Decor,
		Decor1inner,
		Decor2inner,
		Decor0outer,
		Decor1outer,
		Decor2outer,
		DecorLast,
		Last = DecorLast
	}
	/// <summary>
	/// Entry of m_rings; createRings fills only m_mesh.
	/// </summary>
	public class Ring
	{
		public RingMesh m_mesh;
		public float m_min;
		public float m_max;
		public float m_curMin;
		public float m_curMax;
		public float m_growSpeed;
	};
	public enum SelectionState
	{
		Normal,
		Invalid
	};

	Ring[] m_rings;
	private int m_decorCount;
	private float m_ringSizeTimer;
	private SelectionState m_selectionState;
	/// <summary>
	/// Shadows found under the selected building; m_oriShadowFlag holds, at the same index, the
	/// m_isStatic value to restore in hide.
	/// </summary>
	private BasicShadow[] m_bss;
	private bool[] m_oriShadowFlag;

	/// <summary>
	/// Creates the child object that holds every ring mesh, so showRangeDisplay can show or hide
	/// all rings at once.
	/// </summary>
	void Awake()
	{
		var go = new GameObject();
		m_rangeDisplayTransform = go.transform;
		m_rangeDisplayTransform.SetParent(gameObject.transform, false);
	}

	void Start()
	{
	}

	/// <summary>
	/// Setting this colours the grid decal and all four move arrows: green for Normal, red for
	/// Invalid.
	/// </summary>
	public SelectionState selectionState
	{
		set 
		{
			m_selectionState=value;

			Color color = m_selectionState == SelectionState.Normal ? Color.green : Color.red;
			setGridColor(color);
			setArrowColor("Arrow_UR",color);
			setArrowColor("Arrow_BL",color);
			setArrowColor("Arrow_BR",color);
			setArrowColor("Arrow_UL",color);
		}
		get
		{
			return m_selectionState;
		}
	}

	/// <summary>
	/// Grows m_min and m_max from zero to the weapon's fire range. The timer advances by twice the
	/// frame time, so the growth takes about 0.5 s.
	/// </summary>
	IEnumerator updateRingsSize()
	{
		while(m_ringSizeTimer<=1.0f)
		{
			float f=MathUtil.circLerp(m_ringSizeTimer);
			m_min=Mathf.Lerp(0.0f,m_selected.weapon.m_fireRangeMin,f);
			m_max=Mathf.Lerp(0.0f,m_selected.weapon.m_fireRangeMax,f);

			m_ringSizeTimer+=Time.deltaTime*2.0f;
			// Snaps to the exact ranges on the last step, so the eased value does not leave the
			// rings short of full size.
			if(m_ringSizeTimer>=1.0f)
			{
				m_min=m_selected.weapon.m_fireRangeMin;
				m_max=m_selected.weapon.m_fireRangeMax;
			}
			
			yield return null;
		}
	}

	/// <summary>
	/// Rings are rebuilt every frame from m_min/m_max, which picks up the sizes that
	/// updateRingsSize is animating.
	/// </summary>
	void Update()
	{
		if(m_selected==null)
			return;

		if(m_selected.hasWeapon)
		{
			createRings();
			animateDecor();
		}

		// Raises the shader sweep at m_vertSelSpeed until it passes 16, then stops updating the
		// materials.
		if(m_selectionHeightPos<16.0f)
		{
			m_selectionHeightPos+=Time.deltaTime*m_vertSelSpeed;
			updateSelectionAnim();
		}

		// The selector is parented to the building, so the height is forced back to ground level
		// every frame.
		transform.position=new Vector3(transform.position.x,0.0f,transform.position.z);
	}
	/// <summary>
	/// Spins outer decor ring i one way and inner decor ring i the opposite way. The speed scales
	/// with i+1, and the middle pair (i == 1) turns the other way from the rest.
	/// </summary>
	void animateDecor()
	{
		for(int i=0;i<m_decorCount/2;++i)
		{
			float d=i==1?1.0f:-1.0f;
			m_rings[(int)RingID.Decor+i].m_mesh.transform.Rotate(Vector3.up,GameController.deltaTime*360.0f*(i+1)*Mathf.Sin(Time.deltaTime*(i+1)*3.0f)*d);
			m_rings[(int)RingID.Decor+i+(int)m_decorCount/2].m_mesh.transform.Rotate(Vector3.up,-GameController.deltaTime*360.0f*(i+1)*Mathf.Sin(Time.deltaTime*(i+1)*3.0f)*d);
		}
	}
	/// <summary>
	/// Returns the named ring under the range container, creating the GameObject and the RingMesh
	/// only if they are missing. Every parameter is then reapplied and the mesh rebuilt, so calling
	/// this each frame updates the existing rings instead of adding new ones.
	/// </summary>
	private RingMesh createGetRing(string ringName,Material mat,float radius,float width,float startAngle=0.0f,float endAngle=360.0f)
	{
		RingMesh mesh=null;
		GameObject go=null;

		Transform ringTransform; 
		ringTransform=m_rangeDisplayTransform.Find(ringName);
		if(ringTransform==null)
		{
			go=new GameObject();
			ringTransform=go.transform;
			go.name=ringName;
		}
		else
		{
			go=ringTransform.gameObject;
		}
		mesh=go.GetComponent<RingMesh>();
		// create if it does not exist
		if(go.GetComponent<RingMesh>()==null)
		{
			mesh=go.AddComponent<RingMesh>();
		}
		go.transform.SetParent(m_rangeDisplayTransform,false);
		
		if(mesh!=null)
		{
			mesh.m_axis=RingMesh.Axis.XZ;
			// Lifts the ring slightly off the XZ plane.
			mesh.m_axisOffset=0.05f;
			mesh.setMaterial(mat);
			mesh.m_radius=radius;
			mesh.m_ringWidth=width;
			mesh.m_nSegments=m_nSegments;
			mesh.m_startAngle=startAngle;
			mesh.m_endAngle=endAngle;
		}
		mesh.recalculateMesh();
		return mesh;
	}

	/// <summary>
	/// Rebuilds the ring table and every ring mesh from the current m_min and m_max. Six decor arcs
	/// fill the six Decor slots: the first three are outer arcs, the next three inner arcs.
	/// </summary>
	public void createRings()
	{
		m_decorCount=6;

		m_rings=new Ring[(int)RingID.Last];
		for(int i=0;i<m_rings.Length;++i)
		{
			m_rings[i]=new Ring();
		}


		m_rings[(int)RingID.Outer].m_mesh=createGetRing("outer",m_outlineMat,m_max,m_outlineWidth);
		m_rings[(int)RingID.Inner].m_mesh=createGetRing("inner",m_outlineMat,m_min,m_outlineWidth);
		m_rings[(int)RingID.Range].m_mesh=createGetRing("range",m_rangeMat,m_min,m_max-m_min);
		for(int i=0;i<m_decorCount/2;++i)
		{
			// Outer arcs step inward from the outer edge. With m_max 10 and spacing 1 the radii
			// are 9, 8 and 7.
			m_rings[i+(int)RingID.Decor].m_mesh=createGetRing("outerDecor"+(i),m_decorMat,m_max-m_decorSpaceing*(i+1),m_decorWidth,m_startDecorAngle,m_endDecorAngle);
			// Inner arcs step outward from the inner edge. With m_min 2, outline 4, decor width 4
			// and spacing 1 the radii are 10, 11 and 12.
			m_rings[m_decorCount/2+i+(int)RingID.Decor].m_mesh=createGetRing("innerDecor"+m_decorCount/2+i,m_decorMat,m_min+m_outlineWidth+(m_decorWidth+m_decorSpaceing*i),m_decorWidth,m_startDecorAngle,m_endDecorAngle);
		}
	}

	void clearRings()
	{
		if(m_rings==null)
			return;

		for(int i=0;i<m_rings.Length;++i)
		{
			m_rings[i]=null;
		}
	}

	/// <summary>
	/// Pushes the current sweep height into _SelectionHeight on every material of every renderer
	/// under the building.
	/// </summary>
	private void updateSelectionAnim()
	{
		if(m_selected==null)
			return;

		Renderer[] rs= m_selected.GetComponentsInChildren<Renderer>();
		foreach(Renderer r in rs)
		{
			for(int i=0;i<r.materials.Length;++i)
			{
				Material mat=r.materials[i];
				mat.SetFloat("_SelectionHeight",m_selectionHeightPos);
			}
		}


	}

	private void stopSelectionAnim()
	{
		if(m_selected==null)
			return;
		m_selected.restoreOriginalMaterials();

	}
	/// <summary>
	/// The sweep runs at m_selectionSpeed scaled by the obstacle's cell height: with cell height 2
	/// and speed 4 it moves 8 units per second and reaches 16 in 2 s.
	/// </summary>
	private void startSelectionAnim()
	{
		m_vertSelSpeed=m_selectionSpeed;

		if(m_selected.m_playfieldObstacle!=null)
		{
			// depends on the height of the selected obstacle
			m_vertSelSpeed=m_selected.m_playfieldObstacle.m_cellHeight*m_selectionSpeed;
		}

		m_selectionHeightPos=0.0f;
		// Suffix added to each material's shader name to find its selection variant, e.g. a shader
		// named "X" maps to "X Sel".
		string slash=" Sel";

		int queueOffset=2800;	// tweaked so to appear above range display and decorator
		if(m_selected.m_landingPadComponent!=null)
		{
			// landing pad has its own selection shader template where the effect is reversed
			// it is better to have this effect on a separate shader template as LandingPads do not have other shadertemplates like RegularBuilding
			queueOffset=0;

			slash=" SelND";	// NonDirectional Selection

		}

		foreach (Killable.MaterialHolderItem item in m_selected._MaterialHolder)
		{
			if(item.renderer==null)
				continue;

			// Works on a copied array and assigns it back as a whole, because editing an element
			// of sharedMaterials in place would not change the renderer.
			Material[] mlist=item.matlist.ToArray();
			// kind of ugly to change and replace all materials just to change one
			int queueIndex=0;
			for(int i=0;i<mlist.Length;++i)
			{
				if(mlist[i]==null)
					continue;
				// renderQueuelist skips empty slots, so it is counted apart from mlist.
				int renderQueue=item.renderQueuelist[queueIndex++];
				// Copies the material so the selection properties do not change the shared asset.
				Material mat=new Material(mlist[i]);
				mlist[i]=mat;
				string sSelAdaptedShaderName= mat.shader.name+slash;
				// If no selection variant exists, the copy keeps its original shader and render
				// queue.
				Shader shaderSelectionAdapted=Shader.Find(sSelAdaptedShaderName); 
				if(shaderSelectionAdapted!=null)
				{
					mat.shader=shaderSelectionAdapted;
					mat.renderQueue=renderQueue+queueOffset;
					mat.SetFloat("_SelectionHeight",0.0f);
					mat.SetTexture("_SelectionTex",m_selectionTexture);
					mat.SetColor("_SelectionColor",m_selectionColor);
				}
			}
			item.renderer.sharedMaterials=mlist;
		}
	}
	/// <summary>
	/// Showing the rings starts them at radius 0 and 1, then animates them to the weapon range.
	/// Hiding them stops the coroutine and deactivates the container.
	/// </summary>
	void showRangeDisplay(bool show)
	{
		if(show)
		{
			m_min=0.0f;
			m_max=1.0f;
			createRings();
			m_ringSizeTimer=0.0f;
			StartCoroutine("updateRingsSize");
		}
		else
		{
			StopCoroutine("updateRingsSize");
		}
		m_rangeDisplayTransform.gameObject.SetActive(show);

	}

	/// <summary>
	/// m_selected must be set first because the event and startSelectionAnim both read it. The
	/// building needs an m_playfieldObstacle, and this object needs a "Grid_Decal" child.
	/// </summary>
	public void set(Building building)
	{
		m_selected = building;

		if(buildingSelected!=null)
		{
			buildingSelected(m_selected);
		}

		startSelectionAnim();

		enabled = true;
		gameObject.SetActive(true);

		int size = building.m_playfieldObstacle.m_cellHeight;

		Transform gridDecal = this.transform.Find("Grid_Decal");
		// The decal is picked by footprint name: cell height 3 selects "3x3". If none matches,
		// m_gridDecal keeps its previous value. The grid and arrows start hidden.
		gridDecal = gridDecal.Find(size + "x" + size);
		if(gridDecal)
		{
			m_gridDecal = gridDecal.gameObject;
			m_gridDecal.SetActive(true);
			showBuildingGrid(false);
			showMoveArrows(false);
		}

		// Saves each shadow's static flag and clears it while the building is selected; hide puts
		// the saved values back.
		m_bss = building.gameObject.GetComponentsInChildren<BasicShadow>();
		m_oriShadowFlag = new bool[m_bss.Length];
		for (int i=0;i<m_bss.Length;++i)
		{
			m_oriShadowFlag[i] = m_bss[i].m_isStatic;
			m_bss[i].m_isStatic = false;
		}

		transform.position=building.transform.position;
		transform.parent=building.transform;

		if (!building.hasWeapon)
		{
			showRangeDisplay (false);
		}
		else
		{
			showRangeDisplay (true);
		}
	}

	/// <summary>
	/// When a building is passed, nothing happens unless that building is the current selection.
	/// </summary>
	public void hide(Building onlyOnSelected=null)
	{
		if(onlyOnSelected!=null)
		{
			if(m_selected!=onlyOnSelected)
				return;

		}
		stopSelectionAnim();
		showMoveArrows(false);
		gameObject.SetActive (false);
		transform.parent=null;

		if(buildingDeselected!=null)
		{
			buildingDeselected(m_selected);
		}

		m_selected = null;

		// Restores the saved static flags and re-enables every shadow of the deselected building.
		if (m_bss!= null)
		{
			for (int i=0;i<m_bss.Length;++i)
			{
				m_bss[i].m_isStatic = m_oriShadowFlag[i];
				m_bss[i].enabled = true;
			}
		}
		m_bss = null;
	}

	public void showBuildingGrid(bool show)
	{
		if (m_gridDecal)
		{
			MeshRenderer mr = m_gridDecal.GetComponent<MeshRenderer>();
			if (mr)
				mr.enabled = show;
		}
	}

	protected void FindAndShow(string arrowname, bool show)
	{
		if (m_gridDecal)
		{
			Transform arrow = m_gridDecal.transform.Find(arrowname);
			if (arrow)
				arrow.gameObject.SetActive(show);
		}
	}

	protected void setArrowColor(string arrowname, Color col)
	{
		if (m_gridDecal)
		{
			Transform arrow = m_gridDecal.transform.Find(arrowname);
			if (arrow)
			{
				MeshRenderer mr = arrow.gameObject.GetComponent<MeshRenderer>();
				mr.materials[0].SetColor("_Color", col);
			}
		}
	}

	/// <summary>
	/// Arrows follow the show flag only for moveable buildings; otherwise they are always hidden.
	/// Arrow names that are missing are ignored.
	/// </summary>
	public void showMoveArrows(bool show)
	{

		if(m_selected==null)
			return;

		if(m_selected.isMoveable)
		{
			FindAndShow ("Arrow_UR", show);
			FindAndShow ("Arrow_BL", show);
			FindAndShow ("Arrow_BR", show);
			FindAndShow ("Arrow_UL", show);
		}
		else
		{
			FindAndShow ("Arrow_UR", false);
			FindAndShow ("Arrow_BL", false);
			FindAndShow ("Arrow_BR", false);
			FindAndShow ("Arrow_UL", false);
		}
	}
	/// <summary>
	/// Tints the first material of the grid decal's renderer.
	/// </summary>
	public void setGridColor(Color col)
	{
		if (m_gridDecal != null)
		{
			MeshRenderer mr = m_gridDecal.gameObject.GetComponent<MeshRenderer>();
			mr.materials[0].SetColor("_Color", col);
		}
	}
}
