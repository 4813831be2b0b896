/*
 * A scripted boss chase that runs in NUpdate as a state machine over progressionStates. Spawn
 * teleports the boss in, starts patrolling, locks the exit doors and starts GeniusLoci. That
 * coroutine lowers cb volume, plays a voice line with persistent dialogue, and sets
 * loopholeCanAppear once the voice stops. From then on, patrolling periodically turns into a cry
 * and a charge. A charge ends either in a crash, which returns to patrol after cryTimer, or in
 * death if it reaches the loophole, which saves progression. The loophole only appears while both
 * the player and the boss are at least 20 units from it and the player's camera faces away from
 * it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Random = UnityEngine.Random;

public class FuckedRandolph : NPC
{
	public enum ProgressionStates
	{
		Waiting1,
		Patrolling,
		Crying,
		Charging,
		Crashed,
		Dead
	} 

	/// <summary>
	/// Waiting1 and Dead have no case in NUpdate, so the boss only runs gravity and the loophole
	/// check until Spawn sets Patrolling.
	/// </summary>
	public ProgressionStates progressionStates;

	public Transform spawnPoint;

	public Transform wheel;

	float wheelRotation;

	[Header("SFX")]
	public AudioClipCollectionObject screams;
	public AudioClipCollectionObject cries;
	public AudioClip death;

	[Header("Theme")]
	public AudioClip randolphsFate;

	[Header("Genius Loci")]
	public AudioSource geniusLociSource;
	public VoiceActingDialogue thisEndsNow;

	[Header("Bossfight")]
	public Door[] exitDoors;

	public GameObject floorPiece;
	public GameObject loophole;
	public AudioSource loopholeSource;
	public AudioClip loopholeAppearSFX;

	/// <summary>
	/// loopholeCanAppear is set only at the end of GeniusLoci, and loopholeAppeared latches true
	/// once the floor piece has been swapped for the loophole.
	/// </summary>
	bool loopholeCanAppear;
	bool loopholeAppeared;

	Timer chargeTimer = new Timer(4f);
	/// <summary>
	/// cryTimer serves both the cry before a charge and the pause after a crash, and is reset at
	/// the end of each.
	/// </summary>
	Timer cryTimer = new Timer(1.5f);
	Timer screamTimer = new Timer(2f);

	/// <summary>
	/// Layers that the forward sphere cast in Charging treats as something to crash into.
	/// </summary>
	public LayerMask crashMask;

	protected override void NUpdate()
	{
		SimulateGravity();

		switch (progressionStates)
		{
			case ProgressionStates.Patrolling:
				Accelerate(1);
				Rotate(false);
				Screaming();

				if(!IsTracking) GoToLocation(GetPatrolPointInRange().position);

				// A charge starts only after the voice line has finished, chargeTimer has run out
				// and the boss is at least 20 units from the loophole.
				if(loopholeCanAppear && chargeTimer.HasTimerRunOut() && Vector3.Distance(transform.position,loophole.transform.position) >= 20f)
				{
					progressionStates = ProgressionStates.Crying;
					StopTracking();
					cb.PlayOneShot(cries.Get(), 1);
					animator.CrossFadeInFixedTime("Scream", .2f);

					// Each charge rearms chargeTimer with a fresh random 5 to 10 seconds before
					// the next charge can start.
					chargeTimer = new Timer(Random.Range(5f,10f));
				}
			break;

			case ProgressionStates.Crying:
				RotateTowardsPlayer(false);

				if(cryTimer.HasTimerRunOut())
				{
					progressionStates = ProgressionStates.Charging;

					animator.CrossFadeInFixedTime("Walk", .2f);
					// The Walk animation runs at triple speed while charging, and the crash and
					// death branches set the speed back to 1.
					animator.speed = 3;

					cryTimer.Reset();
				}
			break;

			case ProgressionStates.Charging:
			 	Accelerate(3);

				Move(transform.forward * movementSpeed, true, true);
				Screaming();

				// The cast starts 5 units above the feet, uses 0.4 of ct.radius and reaches twice
				// ct.radius ahead. A hit is checked first, so it wins even inside the loophole's
				// 5-unit range.
				if(Physics.SphereCast(transform.position + Vector3.up * 5f, ct.radius * .4f, transform.forward, out RaycastHit hit, ct.radius * 2f, crashMask))
				{
					progressionStates = ProgressionStates.Crashed;
					animator.CrossFadeInFixedTime("Crash", 0);
					animator.speed = 1;
				}
				else if(loopholeAppeared && Vector3.Distance(transform.position, loophole.transform.position) <= 5f)
				{
					progressionStates = ProgressionStates.Dead;
					// Snaps the boss onto the loophole so the death animation plays in the hole.
					Teleport(loophole.transform.position);
					animator.speed = 1;
					animator.CrossFadeInFixedTime("Death", .2f);
					wheel.GetComponentInChildren<AudioSource>().Stop();
					cb.PlayOneShot(death);

					// Persists the defeat through ProgressionManager right away.
					ProgressionManager.fuckedRandolphDead = true;
					ProgressionManager.Save();
				}
			break;

			case ProgressionStates.Crashed:
				if(cryTimer.HasTimerRunOut())
				{
					progressionStates = ProgressionStates.Patrolling;
					GoToLocation(GetPatrolPointInRange().position);

					animator.CrossFadeInFixedTime("Walk", .2f);
					cryTimer.Reset();
				}
			break;
		}

		// Until GeniusLoci finishes, the loophole logic below is skipped.
		if(!loopholeCanAppear) return;

		if(!loopholeAppeared && Vector3.Distance(loophole.transform.position, player.transform.position) >= 20f
							&& Vector3.Distance(loophole.transform.position, transform.position) >= 20f)
		{
			// This is the angle between the camera-to-loophole direction and the camera forward.
			// For example, 180 means the loophole is straight behind, so at 120 or more it appears
			// out of sight.
			if(Vector3.Angle((loophole.transform.position - player.cam.transform.position).normalized, player.cam.transform.forward) >= 120f)
			{
				floorPiece.SetActive(false);
				loophole.SetActive(true);
				loopholeSource.PlayOneShot(loopholeAppearSFX, 2f);

				loopholeAppeared = true;
			}
		}
	}

	void Screaming()
	{
		if(screamTimer.HasTimerRunOut())
		{
			cb.PlayOneShot(screams.Get(), .75f);
			// After each scream the next one waits a random 2 to 4 seconds.
			screamTimer = new Timer(Random.Range(2f,4f));
		}
	}

	public void Spawn()
	{
		Teleport(spawnPoint.position);
		animator.CrossFadeInFixedTime("Walk", .2f);
		progressionStates = ProgressionStates.Patrolling;	
		// The first target is the player's position. Patrolling picks a patrol point once the boss
		// is no longer tracking.
		GoToLocation(player.transform.position);

		Manager.GetInstance<AmbienceManager>().PlayMusic(randolphsFate, .1f);

		foreach(Door d in exitDoors)
		{
			d.Close();
			d.locked = true;
		}

		StartCoroutine(GeniusLoci());
	}

	/// <summary>
	/// Each fade adds Time.deltaTime to t until t passes 1, so each volume ramp takes about one
	/// second.
	/// </summary>
	IEnumerator GeniusLoci()
	{
		yield return new WaitForSeconds(10f);
		float t = 0;

		while(t <= 1)
		{
			t += Time.deltaTime;
			cb.volume = Mathf.Lerp(1,.3f,t);
			yield return null;
		}

		geniusLociSource.Play();

		DialogueManager dm = Manager.GetInstance<DialogueManager>();
		dm.Talk(this, thisEndsNow);
		dm.MakeDialoguePersistent();

		// Waits on the audio source itself rather than the dialogue, so the loophole unlocks when
		// the voice clip ends.
		while(geniusLociSource.isPlaying)
		{
			yield return null;
		}
		loopholeCanAppear = true;

		t = 0;

		while(t <= 1)
		{
			t += Time.deltaTime;
			cb.volume = Mathf.Lerp(.3f,1,t);
			yield return null;
		}
	}

	public override void NextScene()
	{
		MapManager.Load("Ending", true, .2f);
	}
}
