/*
 * Flies a missile from its spawn transform toward a building or a fixed point. A hidden main
 * position steers from the launch facing toward the target, speeding up from velocity to
 * velocityend over smoothmaxtime seconds. A damped random offset in the missile's up/right plane
 * is added to the visible position as wobble. When the main position reaches y <= 0, the missile
 * plays its impact effect, damages the target building if one was set, detaches its trail and
 * destroys itself. setTarget or setTargetPos seed the main position and direction; the missile is
 * also destroyed when the battle finishes.
 */
using UnityEngine;

public class HeroMissile : CWGameObject, ISheetLoadable
{
    private Vector3 mainpos = new Vector3(0, 0, 0);

    private Vector2 auxpos = new Vector2(0, 0);
    private Vector2 auxspeed = new Vector2(0, 0);
    private Vector2 auxaccel = new Vector2(0, 0);

    private Vector3 velocitydir = new Vector3(0, 0, 0);

	private Vector3 targetpos = new Vector3(0, 0, 0);

    private Building target;

    public float auxspeedrandom;
    public float auxaccelrandom;
    public float posdamp = 0.9f;
    public float speeddamp = 0.9f;
    [LoadFromSheet("MissileDamage")]
    public float missileDamage = 5000;
    public float velocity = 100.0f;
    public float velocityend = 300.0f;
    public float smoothmaxtime = 2.0f;
    public float smoothexponent = 2.0f;

    private float smoothtime;

    public void setTarget(Building t)
    {
        target = t;
		// The aim is the building's position at the moment of the call; later moves are not
		// followed.
		targetpos = t.transform.position;
        mainpos = transform.position;
		velocitydir = transform.forward;
    }

	public void setTargetPos(Vector3 tp) {
		target = null;
		targetpos = tp;
        mainpos = transform.position;
		velocitydir = transform.forward;
	}

    private void kill()
    {
		// Unhooked both here and in OnDestroy, so the battle-end event never keeps a destroyed
		// missile.
		PrefabSingleton<BattleController>.instance.m_onBattleFinished -= kill;
		Destroy(gameObject);
    }
    public override void OnDestroy()
    {
		base.OnDestroy();
		PrefabSingleton<BattleController>.instance.m_onBattleFinished -= kill;
    }
    public override void CWOnFirstFrame()
    {
        base.CWOnFirstFrame();
        smoothtime = 0.0f;
		PrefabSingleton<BattleController>.instance.m_onBattleFinished += kill;
    }

    public override void CWUpdate()
    {
        float dt = GameController.deltaTime;

        // ease in the speed over the first moments of flight
        smoothtime += dt;
        if (smoothtime > smoothmaxtime)
        {
            smoothtime = smoothmaxtime;
        }

        // Example: with smoothmaxtime 2 and exponent 2, smoothness is 0.25 after 1 s and stays 1
        // from 2 s on.
        float smoothness = Mathf.Pow(smoothtime / smoothmaxtime, smoothexponent);

        // smooth movement direction to target
		Vector3 tgtdir = targetpos - mainpos;
        tgtdir.Normalize();
		// Each frame starts from the current facing and blends toward the target by smoothness; at
		// 1 it points straight at the target.
		velocitydir = transform.forward;
        velocitydir += (tgtdir - velocitydir) * smoothness;
        velocitydir.Normalize();
	
        // move towards target
        mainpos += dt * (velocity + smoothness * (velocityend - velocity)) * velocitydir;

		// look towards moving direction
		Vector3 up = Vector3.Cross(transform.up, velocitydir);
		// Builds an up vector at right angles to the travel direction from the previous up, so
		// LookAt keeps a steady roll.
		Vector3 lookupdir = Vector3.Cross(velocitydir, up).normalized;
		transform.LookAt(mainpos+velocitydir, lookupdir);

   
        // add some randomness
        auxaccel.x = CWRandom.Range(-auxaccelrandom, auxaccelrandom) * dt;
        auxaccel.y = CWRandom.Range(-auxaccelrandom, auxaccelrandom) * dt;

        auxspeed.x += CWRandom.Range(-auxspeedrandom, auxspeedrandom) * dt;
        auxspeed.y += CWRandom.Range(-auxspeedrandom, auxspeedrandom) * dt;

        // calculate the new position and speed
        auxspeed += dt * auxaccel;
        // Damping every frame pulls the wobble back toward zero, which keeps the offset bounded.
        auxspeed *= speeddamp;
        auxpos += dt * auxspeed;
        auxpos *= posdamp;

        // move it
		transform.position = mainpos + auxpos.x * transform.up + auxpos.y * transform.right;

        // is it time to explode?
        if (mainpos.y <= 0)
        {
            var isp = GetComponent<ImpactProjectileState>();
            if (isp != null)
            {
                // show impact
                isp.play(null, transform, false);
            }

            if (target != null) { 
                // give damage
                target.onHit(missileDamage, 0f, Projectile.ImpactType.LAST);
            }

            // detach trail so it could finish
            transform.Find("trail").parent = transform.parent;

            kill();
        }
    }

    public override void CWLateUpdate()
    {
    }
}
