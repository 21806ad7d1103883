/*
 * Drives an Animator's "Speed" parameter toward a target of 0, 1 or 2 set by setIdle, setWalk or
 * setRun. Speed eases by one unit per second of game time. Start picks the "Gender" value and a
 * random skin material from the terran or alterrian set. While idle, each new transition on layer
 * 0 may trigger a random idle variation through "IdleFloat".
 */
using UnityEngine;

public class InhabitanAnimator : MonoBehaviour {

    public Material[] terran;
    public Material[] alterrian;

    [SerializeField]
    private bool isMale;
    public Animator animator;

    private float idleFloat;
    private bool wasChanging;
    private float currentSpeed;
    private bool calculator = true;

    public bool isAlterrain = true;
    public float neededSpeed;

    public void setWalk()
    {
        neededSpeed = 1;
    }

    public void setIdle()
    {
        neededSpeed = 0;
    }

    public void setRun()
    {
        neededSpeed = 2;
    }

    public SkinnedMeshRenderer m_renderer;

    void Start()
    {
        // Gender 0 is male and 1 is female.
        animator.SetFloat("Gender", isMale ? 0 : 1);

        if (isAlterrain){
            // The integer Random.Range excludes its maximum, so any index can be chosen; the
            // selected array needs at least one material.
            m_renderer.sharedMaterial = alterrian[Random.Range(0,alterrian.Length)];
        } else {
            m_renderer.sharedMaterial = terran[Random.Range(0,terran.Length)];
        }
    }

    void FixedUpdate()
    {
        if (neededSpeed == 0)
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step, so dropping from a run at 2 to
            // 0 takes two seconds.
            currentSpeed = Mathf.MoveTowards(currentSpeed, 0, Time.deltaTime);

            CalculateSpeed(currentSpeed);

            if (animator.IsInTransition(0))
            {
                // wasChanging detects the first frame of a transition, so SetIdleNumber runs once
                // per transition rather than on every frame of it.
                if (!wasChanging)
                {
                    wasChanging = true;
                    SetIdleNumber();
                }
            }
            else
            {
                if (wasChanging)
                {
                    wasChanging = false;
                }
            }

            return;
        }

        if (neededSpeed == 1)
        {
            currentSpeed = Mathf.MoveTowards(currentSpeed, 1, Time.deltaTime);

            CalculateSpeed(currentSpeed);
        }
        else
        {
            // Any target other than 0 or 1 is treated as a run toward 2.
            currentSpeed = Mathf.MoveTowards(currentSpeed, 2, Time.deltaTime);

            CalculateSpeed(currentSpeed);
        }
    }

    private void CalculateSpeed(float current)
    {
        animator.SetFloat("Speed", current);
    }

    /// <summary>
    /// A chosen variation survives one more call (calculator false), then resets to 0. Otherwise
    /// there is a 10% roll for 1–11. Trace: roll picks 5; the next call keeps 5; the call after
    /// that sets 0.
    /// </summary>
    public void SetIdleNumber()
    {
        if (idleFloat != 0)
        {
            if (calculator)
            {
                calculator = false;
            }
            else
            {
                idleFloat = 0;
            }
        }
        else if (Random.value < 0.1f)
        {
            idleFloat = Random.Range(1, 12);
            calculator = true;
        }
        else
        {
            idleFloat = 0;
        }

        animator.SetFloat("IdleFloat", idleFloat);
    }
}
