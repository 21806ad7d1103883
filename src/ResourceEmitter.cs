using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The resource pieces that fly from where resources were gained to their counter on the HUD
/// (targetObjects, Iridium to XP from 0, as CollectResourceSpawner fills them). An amount is split into pieces; each lands after
/// the flight time and takes its share off the HUD counter's delayed amount, so the counter
/// catches up as the pieces arrive. Pieces are points in screen space; nothing is drawn headless.
/// </summary>
public class ResourceEmitter : MonoBehaviour
{
    [Serializable]
    public class ResourceEmitterParams
    {
        /// <summary>
        /// At most this many pieces per emission.
        /// </summary>
        public int m_maxPieces = 12;
        /// <summary>
        /// Resource amount one piece stands for, before the cap above.
        /// </summary>
        public float m_amountPerPiece = 10f;
        public float m_flightTime = 0.8f;
        /// <summary>
        /// Pieces leave one after another this far apart (a static emission sends all at once).
        /// </summary>
        public float m_emitInterval = 0.05f;
        /// <summary>
        /// How far (pixels) the pieces scatter around the source before they fly.
        /// </summary>
        public float m_spread = 40f;
        public float m_arcHeight = 80f;

        public ResourceEmitterParams()
        {
        }
    }

    /// <summary>
    /// The HUD objects the pieces fly to: iridium, carbon, uranium, quanta, XP.
    /// </summary>
    public static GameObject[] targetObjects = new GameObject[5];

    class Piece
    {
        public eResourceType m_type;
        public float m_amount;
        public Vector3 m_start;
        public Vector3 m_control;
        public GameObject m_target;
        public Vector3 m_lastTargetPosition;
        public float m_delay;
        public float m_time;
    }

    static ResourceEmitter s_instance;
    List<Piece> m_pieces = new List<Piece>();

    static ResourceEmitter instance
    {
        get
        {
            if (s_instance == null)
            {
                GameObject go = new GameObject("ResourceEmitter");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<ResourceEmitter>();
            }
            return s_instance;
        }
    }

    static ResourceEmitterParams emitterParams
    {
        get
        {
            if (Singleton<GameController>.isCreated() && Singleton<GameController>.instance.resourceEmitterParams != null)
            {
                return Singleton<GameController>.instance.resourceEmitterParams;
            }
            return new ResourceEmitterParams();
        }
    }

    /// <summary>
    /// Sends amount of a resource from source (a world object, or a screen-space one when
    /// fromScreenSpace is set) to its HUD counter.
    /// </summary>
    public static void add_resource(GameObject source, eResourceType type, float amount, bool fromScreenSpace, bool staticEmit)
    {
        if (amount <= 0f)
        {
            return;
        }
        ResourceEmitterParams p = emitterParams;
        int count = Mathf.Clamp(Mathf.CeilToInt(amount / Mathf.Max(0.0001f, p.m_amountPerPiece)), 1, Mathf.Max(1, p.m_maxPieces));
        Vector3 start = source != null ? toScreen(source.transform.position, fromScreenSpace) : Vector3.zero;
        int index = (int)type - 1;
        GameObject target = index >= 0 && index < targetObjects.Length ? targetObjects[index] : null;

        float left = amount;
        for (int i = 0; i < count; i++)
        {
            Piece piece = new Piece();
            piece.m_type = type;
            // The last piece carries what the equal shares leave over, so the pieces add up to
            // exactly the amount.
            piece.m_amount = i == count - 1 ? left : amount / count;
            left -= piece.m_amount;
            Vector2 scatter = staticEmit ? Vector2.zero : UnityEngine.Random.insideUnitCircle * p.m_spread;
            piece.m_start = start + new Vector3(scatter.x, scatter.y, 0f);
            piece.m_target = target;
            piece.m_lastTargetPosition = target != null ? target.transform.position : piece.m_start;
            piece.m_control = (piece.m_start + piece.m_lastTargetPosition) * 0.5f + Vector3.up * p.m_arcHeight;
            piece.m_delay = staticEmit ? 0f : i * p.m_emitInterval;
            instance.m_pieces.Add(piece);
        }
    }

    static Vector3 toScreen(Vector3 position, bool fromScreenSpace)
    {
        if (fromScreenSpace)
        {
            return position;
        }
        Camera cam = null;
        if (BasicSingleton<PlayfieldCameraController>.isCreated())
        {
            cam = BasicSingleton<PlayfieldCameraController>.instance.getCamera();
        }
        if (cam == null)
        {
            cam = Camera.main;
        }
        return cam != null ? cam.WorldToScreenPoint(position) : position;
    }

    void Update()
    {
        if (m_pieces.Count == 0)
        {
            return;
        }
        float flightTime = Mathf.Max(0.01f, emitterParams.m_flightTime);
        float dt = Time.deltaTime;
        for (int i = m_pieces.Count - 1; i >= 0; i--)
        {
            Piece piece = m_pieces[i];
            if (piece.m_delay > 0f)
            {
                piece.m_delay -= dt;
                continue;
            }
            piece.m_time += dt;
            if (piece.m_target != null)
            {
                piece.m_lastTargetPosition = piece.m_target.transform.position;
            }
            if (piece.m_time >= flightTime)
            {
                m_pieces.RemoveAt(i);
                arrive(piece);
            }
        }
    }

    static void arrive(Piece piece)
    {
        if (ResourceHUDScreenController.instance)
        {
            ResourceHUDScreenController.instance.decreaseDelayedAmount(piece.m_type, piece.m_amount);
        }
    }

    void OnDestroy()
    {
        if (s_instance == this)
        {
            s_instance = null;
        }
    }
}
