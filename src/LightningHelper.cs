/*
 * Stretches a two-point LineRenderer between two transforms. Because of ExecuteInEditMode this
 * also runs in the editor. Optionally it steps the material's texture through a tiles.x by tiles.y
 * sprite-sheet at changePerSeconds frames per second. When the sequence wraps and loop is false,
 * it destroys both endpoint objects and itself.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightningHelper : MonoBehaviour {

    private LineRenderer myRenderer;
    public Transform startPosition;
    public Transform endPosition;

    public Vector2 tiles;
    private int tileCounter;
    public float changePerSeconds;
    public bool loop = true;
    private float changeTime;
    public bool setTile = false;
    private Material usedMaterial;

    public bool sharedMaterial = true;

	void Awake () {
        Init();
	}

    public void Init()
    {
        myRenderer = GetComponent<LineRenderer>();
        
        // The shared material changes the asset for every renderer that uses it; renderer.material
        // gives this renderer its own instance.
        usedMaterial = sharedMaterial ? myRenderer.sharedMaterial : myRenderer.material;

        // Scale shows one cell; for example, tiles (4,2) gives (0.25,0.5).
        usedMaterial.mainTextureScale = new Vector2(1 / tiles.x, 1 / tiles.y);
    }

    void Update () {
        SetPositions();

        // With changePerSeconds 10, a new frame is shown once 0.1 s has passed since the last
        // change.
        if (setTile && changeTime + (1 / changePerSeconds) < Time.time)
        {
            SetTile();
        }
	}

    public void SetPositions()
    {

        // Init runs here if the renderer has not been cached yet.
        if (myRenderer == null)
        {
            Init();
        }

        myRenderer.SetPosition(0, startPosition.position);
        myRenderer.SetPosition(1, endPosition.position);
    }

    private void SetTile()
    {

        // Both axes use the same counter. With tiles (4,2) and counter 5, the offset is (1/4·1,
        // 1/2·1) = (0.25,0.5).
        usedMaterial.mainTextureOffset = new Vector2(1 / tiles.x * (tileCounter % tiles.x), 1 / tiles.y * (tileCounter % tiles.y));

        // The counter runs from 0 up to tiles.x·tiles.y inclusive and then returns to 0; for a 4x2
        // sheet that is 0..8.
        tileCounter = tileCounter < tiles.x * tiles.y ? tileCounter + 1 : 0;

        if (tileCounter == 0 && !loop)
        {
            Destroy(endPosition.gameObject);
            Destroy(startPosition.gameObject);
            Destroy(this.gameObject);
        }

        changeTime = Time.time;
    }
}
