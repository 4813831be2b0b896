/*
 * An NPC that plays out a scripted sequence: it rolls to a table, takes the meds, leaves, and
 * later chases the player until it gets close and a reveal plays. NUpdate moves it each frame
 * according to progressionStates, while GoToTable, GrabMeds, DoneGrabbing and StartChase change
 * that state when they are invoked; none of them is called inside this file. IronLungArm swaps a
 * door to its broken mesh with glass effects and destroys itself in End.
 */
using System.Collections;
using UnityEngine;

public class IronLung : NPC
{
	public enum ProgressionStates
	{
		Waiting1 = 0,
		GoingToTable = 1,
		GrabbingMeds = 2,
		Leaving = 3,
		Waiting2 = 4,
		Chasing = 5,
		Realizing = 6
	}

	public ProgressionStates progressionStates;

	public AudioSource wheelsSFX;

	[Header("Meds")]
	public Transform tableLocation;

	public GameObject medsOnTable;

	public GameObject medsInHand;

	public AudioClip medsPickUpSFX;

	public Transform leavingLocation;

	public AudioClip noJoseph;

	[Header("Chase")]
	public Transform chaseStartPosition;

	public Door chaseDoor;

	public AudioClipCollectionObject angrySFX;

	public AudioClip realize;

	public AudioClip sob;

	public GameObject geniusLociDialogueTrigger;

	[Header("Triggers")]
	public GameObject triggers1;

	public GameObject triggers2;

	[Header("Theme")]
	public AudioClip hideTheme;

	public AudioClip chaseTheme;

	private Timer angryTimer = new Timer(2f);

	protected override void NStart()
	{
		// If the player already has the second meds, this NPC deletes itself at start.
		if (ProgressionManager.playerHasMeds2)
		{
			Object.Destroy(base.gameObject);
		}
	}

	protected override void NUpdate()
	{
		// Waiting1, Waiting2 and Realizing have no case, so nothing moves in those states.
		switch (progressionStates)
		{
		case ProgressionStates.GoingToTable:
			Accelerate(1f);
			Rotate(invert: false);
			// Within 1 unit of the table it stops and starts grabbing, and the trigger sets swap:
			// triggers1 turns off and triggers2 turns on.
			if (Vector3.Distance(base.transform.position, tableLocation.position) <= 1f)
			{
				StopTracking();
				progressionStates = ProgressionStates.GrabbingMeds;
				animator.CrossFadeInFixedTime("Grab", 0.2f);
				wheelsSFX.Stop();
				cb.PlayOneShot(noJoseph, 2f);
				triggers1.SetActive(value: false);
				triggers2.SetActive(value: true);
			}
			break;
		case ProgressionStates.GrabbingMeds:
			// While grabbing, it faces the meds on the table instead of its path.
			Rotate((medsOnTable.transform.position - base.transform.position).normalized);
			break;
		case ProgressionStates.Leaving:
			Accelerate(1f);
			Rotate(invert: false);
			if (Vector3.Distance(base.transform.position, leavingLocation.position) <= 1f)
			{
				StopTracking();
				progressionStates = ProgressionStates.Waiting2;
				animator.CrossFadeInFixedTime("Idle", 0.2f);
				wheelsSFX.Stop();
				// On reaching the exit it teleports to the chase start and waits there until
				// StartChase runs.
				Teleport(chaseStartPosition.position);
			}
			break;
		case ProgressionStates.Chasing:
			Accelerate(1.6f);
			Rotate(invert: false);
			// The target is reset every frame to the player's current position.
			GoToLocation(player.transform.position);
			// Angry sounds repeat at random 2 to 4 second intervals, with pitch varied between 0.9
			// and 1.1.
			if (angryTimer.HasTimerRunOut())
			{
				cb.PlayOneShot(angrySFX.Get(), 2f);
				cb.pitch = Random.Range(0.9f, 1.1f);
				angryTimer = new Timer(Random.Range(2f, 4f));
			}
			// At 12 units or less the chase ends, and animator speed and audio pitch go back to 1
			// before Realize plays.
			if (GetDistanceToCharacter(player) <= 12f)
			{
				progressionStates = ProgressionStates.Realizing;
				StopTracking();
				animator.CrossFadeInFixedTime("Idle", 0.2f);
				animator.speed = 1f;
				cb.Stop();
				cb.pitch = 1f;
				wheelsSFX.Stop();
				StartCoroutine(Realize());
				geniusLociDialogueTrigger.SetActive(value: true);
			}
			break;
		}
	}

	public void GoToTable()
	{
		GoToLocation(tableLocation.position);
		progressionStates = ProgressionStates.GoingToTable;
		animator.CrossFadeInFixedTime("Walk", 0.2f);
		wheelsSFX.Play();
		Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1f);
	}

	public void StartChase()
	{
		StartCoroutine(InternalStartChase());
	}

	private IEnumerator InternalStartChase()
	{
		// The door is unlocked first, and the chase state begins only one second later.
		chaseDoor.Lock(locked: false);
		yield return new WaitForSeconds(1f);
		progressionStates = ProgressionStates.Chasing;
		cb.PlayOneShot(angrySFX.Get(), Random.Range(2f, 3f));
		wheelsSFX.Play();
		// This animation speed matches the 1.6 acceleration used while Chasing.
		animator.speed = 1.6f;
		animator.CrossFadeInFixedTime("Walk", 0.2f);
		Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme, 1f);
	}

	private IEnumerator Realize()
	{
		// The waits add up to 8 seconds: the realize clip, the music stopping, the sob, then ct is
		// disabled and the player speaks.
		yield return new WaitForSeconds(1f);
		cb.PlayOneShot(realize, 2f);
		yield return new WaitForSeconds(2f);
		Manager.GetInstance<AmbienceManager>().StopMusic();
		yield return new WaitForSeconds(2f);
		cb.PlayOneShot(sob);
		yield return new WaitForSeconds(3f);
		ct.enabled = false;
		Manager.GetInstance<DialogueManager>().TalkPlayer("I...", "I'm sorry.");
		Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
	}

	public void GrabMeds()
	{
		medsOnTable.SetActive(value: false);
		medsInHand.SetActive(value: true);
		cb.PlayOneShot(medsPickUpSFX);
	}

	public void DoneGrabbing()
	{
		GoToLocation(leavingLocation.position);
		progressionStates = ProgressionStates.Leaving;
		animator.CrossFadeInFixedTime("Walk", 0.2f);
		wheelsSFX.Play();
		Manager.GetInstance<DialogueManager>().TalkPlayer("What... is that?", "It took the meds!");
		Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
	}

	protected override void COnTriggerEnter(Collider col)
	{
		// It opens any door it touches that is unlocked and closed, passing its own position to
		// UseDoor.
		if (col.gameObject.tag == "Door" && col.TryGetComponent<Door>(out var door) && !door.locked && !door.IsOpen)
		{
			door.UseDoor(base.transform.position);
		}
	}
}
public class IronLungArm : MonoBehaviour
{
	private Animator animator;

	public MeshFilter doorRenderer;

	public Mesh brokenDoor;

	public ParticleSystem glassVFX;

	public AudioSource glassSFX;

	private void Awake()
	{
		animator = GetComponent<Animator>();
	}

	public void Activate()
	{
		// The animation crossfade and the mesh swap happen together, and Burst can also be called
		// on its own.
		animator.CrossFade("Burst", 0.01f);
		Burst();
	}

	public void Burst()
	{
		doorRenderer.sharedMesh = brokenDoor;
		glassVFX.Play();
		glassSFX.Play();
	}

	public void End()
	{
		Object.Destroy(base.gameObject);
	}
}
