/*
 * A background patient who, after GoToShower is called, walks to a shower, showers for a random 4
 * to 10 seconds, then walks to the pool hall and idles. NStart disables the shower's interaction
 * and randomises the idle animation, its playback time and the patient's scale. In NUpdate,
 * arrival at a destination is detected when IsTracking becomes false.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class PatientSwimmer : NPC
{
	public enum ProgressionStates
	{
		Waiting1,
		GoingToShower,
		Showering,
		GoingToPoolHall,
		Waiting2
	}

	public ProgressionStates progressionStates;

	public Shower shower;

	public Transform poolHallWaitingPosition;

	protected override void NStart()
	{
		shower.isInteractable = false;

		UpdateAppearance();

		PlayIdleAnimation();
		animator.playbackTime = Random.Range(0f, 1f);

		// Scales the patient uniformly by a random factor from 0.9 to 1.1.
		transform.localScale = Vector3.one * Random.Range(.9f, 1.1f);
	}

    protected override void NUpdate()
    {
		SimulateGravity();

        switch (progressionStates)
		{
            case ProgressionStates.GoingToShower:
                Accelerate(1);
                Rotate(false);

                if (!IsTracking)
                {
                    PlayIdleAnimation();

                    // Stands 1.5 units along the shower's negative right axis, and Showering then
                    // faces that same direction.
                    Teleport(shower.transform.position - shower.transform.right * 1.5f);
                    shower.ActivateShower(Random.Range(4f, 10f));

                    progressionStates = ProgressionStates.Showering;
                }
            break;

            case ProgressionStates.Showering:
                Rotate(-shower.transform.right);

                // Waits until shower.isRunning is false, then starts the walk from
                // shower.navmeshTarget rather than from the showering spot.
                if (!shower.isRunning)
                {
                    animator.CrossFade("Walk", .2f);

                    Teleport(shower.navmeshTarget.position);
                    GoToLocation(poolHallWaitingPosition.position);
                    progressionStates = ProgressionStates.GoingToPoolHall;
                }
            break;

            case ProgressionStates.GoingToPoolHall:
                Accelerate(1);
                Rotate(false);

                if (!IsTracking)
                {
                    PlayIdleAnimation();

                    progressionStates = ProgressionStates.Waiting2;
                }
            break;
        }
    }

	public void GoToShower()
	{
		GoToLocation(shower.navmeshTarget.position);
		animator.CrossFade("Walk", .2f);

		progressionStates = ProgressionStates.GoingToShower;
	}

	void PlayIdleAnimation()
	{
		// The integer Random.Range excludes 4, so this picks Idle_01, Idle_02 or Idle_03.
		animator.CrossFade("Idle_0" + Random.Range(1, 4), .2f);
	}

	protected override void COnTriggerEnter(Collider col)
	{
		// The patient opens any unlocked, closed door they walk into, from their own position.
		if(col.gameObject.tag == "Door" && col.TryGetComponent<Door>(out Door d))
		{
			if(!d.locked && !d.IsOpen)
				d.UseDoor(transform.position);
		}
	}
}
