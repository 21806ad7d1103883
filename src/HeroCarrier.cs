/*
 * Plays a cargo ship's arrive, stay and leave animations and reacts when they finish. Each on_
 * method starts its clip and sets state. CWUpdate moves arrive to hd once the clip ends. After the
 * leave clip ends, it clears the story flag, advances the story and destroys the ship.
 */
using UnityEngine;

public class HeroCarrier : CWUpdatable
{        
	public override void CWUpdate()
	{
		switch (state)
		{
		case State.arrive:
			if (!anim.isPlaying)
			{
				state = State.hd;
			}
			break;
		case State.leave:
			if ( !anim.isPlaying )
			{
				Singleton<StoryController>.instance.heroCarrierOnScene = false;
				StoryController.StoryControllerCallables.ManualNextStory();
				GameObject.Destroy(gameObject);
			}
			break;
		}
	}

    //Public OVerrides//

    public override void CWLateUpdate()
    {
    }

    public override void CWOnFirstFrame()
	{
		base.CWOnFirstFrame();
		// Passing true keeps the world position while moving under the playfield node.
		transform.SetParent(CWScene<PlanetRoot>.instance.playfieldNode.transform, true);
	}

	//Public Functions//

	public void on_arrive()
	{
		anim = GetComponent<Animation>();
		anim.Play("CargoShip_Hero_Arrive");
		state = State.arrive;
	}

	public void on_stay()
	{
		anim = GetComponent<Animation>();
		anim.Play("CargoShip_Hero_Stay");
		state = State.hd;
	}

	public void on_leave()
	{
		anim = GetComponent<Animation>();
		anim.Play("CargoShip_Hero_FlayAway");
		state = State.leave;
	}

	//Private Varaibles//

	Animation anim;

	State state = State.hd;

	enum State
	{
		arrive,
		stay,
		leave,
		hd
	}
}
