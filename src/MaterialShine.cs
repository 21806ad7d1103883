/*
 * Writes intensity and x/y offset values into a material's shader properties every frame. Awake
 * picks the target material in order: the field set in the inspector, then the Graphic's material
 * (copied per object unless its name already ends in "(Clone)"), then the CanvasRenderer's
 * material, then a child Renderer's material. An ImageMaskableSaturator on the same object can
 * swap the target through its event while this component is enabled. With _applyToChildren set,
 * FixedUpdate copies these values into every MaterialShine below with the same _nestingId, and
 * each writes them to its own material in Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaterialShine : MonoBehaviour
{
    [Range(-2f, 2f)]
    public float _xOffset;              //  x offset for material
    [Range(-2f, 2f)]
    public float _yOffset;              //  y offset for material
    [Range(0f, 2f)]
    public float _intensity = 1f;       //  intensity for material
    static int _intensityId = 0;
    static int _xOffsetId;
    static int _yOffsetId;
    static int _spriteCenterId;

    public bool setOffset = true;
    public bool setIntensity = true;

    public Material _targetMaterial;

    public bool _applyToChildren;
    public int _nestingId;

    void Awake()
    {
        // The property IDs are static and looked up once for all instances; zero means the lookup
        // has not run yet.
        if (_intensityId == 0)
        {
            _intensityId = Shader.PropertyToID("_Intensity");
            _xOffsetId = Shader.PropertyToID("_Xoffset");
            _yOffsetId = Shader.PropertyToID("_Yoffset");
            _spriteCenterId = Shader.PropertyToID("_SpriteCenter");
        }

        //  First try to get the material from graphic component
        if (_targetMaterial == null)
        {
            var g = GetComponent<Graphic>();

            if (g)
            {
                // Copying the material keeps shine values from leaking into the material shared by
                // other graphics; a name ending in "(Clone)" counts as already copied.
                if (!g.material.name.EndsWith("(Clone)"))
                {
                    g.material = Instantiate(g.material);
                }

                _targetMaterial = g.material;

                if (g is Image)
                {
                    var s = (g as Image).sprite;

                    if (s != null)
                    {
                        // Sprite center in UV space, e.g. a rect centered at (150, 50) in a
                        // 200x200 texture gives (0.75, 0.25).
                        _targetMaterial.SetVector(_spriteCenterId, new Vector4(s.textureRect.center.x / s.texture.width, s.textureRect.center.y / s.texture.height, 0f, 0f));
                    }
                }
            }
        }

        //  If we are here, material is not found, try to get the meterial from CanvasRenderer component
        if (_targetMaterial == null)
        {
            var G = GetComponent<CanvasRenderer>();

            if (G)
            {
                _targetMaterial = G.GetMaterial();
            }
        }

        //  All we can do now is search for a renderer in children
        if (_targetMaterial == null)
        {
            var R = GetComponentInChildren<Renderer>();

            if (R && R.material != null)
            {
                //  we don't want editor material, save the instance
                if (R.sharedMaterial == R.material)
                    R.material = Instantiate(R.sharedMaterial);

                _targetMaterial = R.material;
            }
        }
    }

    void OnEnable()
    {
        // Adding the handler here and removing it in OnDisable means a disabled shine stops
        // following material swaps.
        var graphic = GetComponent<ImageMaskableSaturator>();

        if (graphic)
        {
            graphic.onMaterialChanged += onMaterialChanged;
        }
    }

    void OnDisable()
    {
        var graphic = GetComponent<ImageMaskableSaturator>();

        if (graphic)
        {
            graphic.onMaterialChanged -= onMaterialChanged;
        }
    }

    public void onMaterialChanged(Material material)
    {
        _targetMaterial = material;
    }

    void FixedUpdate()
    {
        //  Update child shine values
        if (_applyToChildren)
        {
            // This also returns the component on this object itself, which has the same nesting id
            // and copies onto itself.
            foreach (var child in transform.GetComponentsInChildren<MaterialShine>())
            {
                //  Check for same nesting level
                if (child._nestingId != _nestingId)
                    continue;

                if (setIntensity)
                {
                    child._intensity = _intensity;
                }

                if (setOffset)
                {
                    child._xOffset = _xOffset;
                    child._yOffset = _yOffset;
                }
            }
        }
    }

    /// <summary>
    /// Writing every frame picks up changes from animation or from a parent's FixedUpdate without
    /// extra calls.
    /// </summary>
    void Update()
    {
        //  Update values
        if (_targetMaterial == null)
            return;

        if (setIntensity)
        {
            _targetMaterial.SetFloat(_intensityId, _intensity);
        }

        if (setOffset)
        {
            _targetMaterial.SetFloat(_xOffsetId, _xOffset);
            _targetMaterial.SetFloat(_yOffsetId, _yOffset);
        }
    }
}
