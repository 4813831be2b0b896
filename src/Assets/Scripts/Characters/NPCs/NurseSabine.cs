/*
 * Scripts the nurse through a linear sequence: fetching the player, leading them to the treatment
 * chair, fitting the jaw device, and raising pressure in steps. NUpdate handles the movement and
 * waiting states by checking distances and timers. Advance, called when a dialogue finishes, and
 * OnCancelDialoge, called when one is cancelled, move between the talking states. If the player
 * falls 20 or more units behind on the way to treatment or before sitting, or cancels early
 * dialogue, she panics and runs back to catch up. Once pressure reaches 1, she restores the screen
 * shake and walks to the exit. There she spawns the boss, stands the player up and destroys
 * herself.
 */
using UnityEngine;

using DevConsole;

using Random = UnityEngine.Random;

public class NurseSabine : NPC
{
	public enum ProgressionStates
	{
		Waiting1,
		Waiting2,
		GoingToPlayer,
		Encounter1,
		CatchingUp1,
		Reassuring1,
		CatchingUp2,
		Annoyed,
		GoingToTreatment,
		Encounter2,
		Waiting3,
		Encounter3,
		GoingToEquipment,
		GoingToEquip,
		Equipping,
		Encounter4,
		GoingToFumble,
		Fumbling,
		Waiting4,
		IncreasingPressure,
		Encounter6,
		GoingToExit,
	}

	/// <summary>
	/// Waiting1 has no case in NUpdate, so nothing happens until PlayerEnterWaitingRoom sets
	/// Waiting2.
	/// </summary>
	public ProgressionStates progressionStates;

	public Transform spawnpoint;

	public GameObject receptionist;

	public Door waitingRoomDoor;

	public Transform treatmentPosition;
	public Transform equipmentPosition;

	public Seat treatmentSeat;

	public GameObject jawCrusherInHand;
	public GameObject jawCrusherOnHead;

	public AudioClipCollectionObject equipSFX;

	public Transform equipPosition;
	public Transform fumblingPosition;
	public Transform exitPosition;

	public FuckedRandolph fuckedRandolph;

	[Header("Dialogue")]
	public AudioClip talk;

	[Header("Pressure Stuff")]
	public AudioSource machinerySFX;
	public AudioSource crackingSource;
	public AudioClipCollectionObject crackingSFX;

	[Range(0,1)]
	public float pressure;

	/// <summary>
	/// These hold the player's shake values from NStart, so the pressure phase can scale from them
	/// and restore them when it ends.
	/// </summary>
	private float initialScreenshakeSpeed;
	private float initialScreenShakeIntensity;

	public Teeth teeth;

	[Header("Theme")]
	public AudioClip jawCrusherTheme;
	public AudioClip jawCrusherBuildup;
	public AudioClip jawCrusherRelease;
	public AudioClip randolphsFate;

	/// <summary>
	/// This timer is only checked in Waiting2, where its running out spawns the nurse.
	/// </summary>
	Timer waitingRoomTimer = new Timer(10f);

	/// <summary>
	/// The first pressure step uses this 10-second timer, and each later step gets a random 6 to 10
	/// seconds.
	/// </summary>
	Timer pressureIncreaseTimer = new Timer(10f);
	Timer teethTimer = new Timer(2f);

	#region PrimaryFunctions
	protected override void NStart()
	{
		initialScreenshakeSpeed = player.handheldShakeFrequency;
		initialScreenShakeIntensity = player.handheldShakeIntensity;
	}

	protected override void NUpdate() 
	{
		SimulateGravity();

		switch (progressionStates)
		{
			case ProgressionStates.Waiting2:
				if(waitingRoomTimer.HasTimerRunOut()) SpawnAndGoToPlayer();
			break;

			case ProgressionStates.GoingToPlayer:
				Rotate(false);
				Accelerate(1);
				GoToLocation(player.transform.position);

				// Within 5 units she stops and starts the greeting. The CatchingUp states below
				// use the same radius.
				if(GetDistanceToCharacter(player) <= 5f)
				{
					StopTracking();
					Encounter1();
				}
			break;

			case ProgressionStates.Encounter1:
				RotateTowardsPlayer(false);
			break;

			case ProgressionStates.CatchingUp1:
				Rotate(false);
				Accelerate(2);
				GoToLocation(player.transform.position);

				if(GetDistanceToCharacter(player) <= 5f)
				{
					StopTracking();
					animator.speed = 1;
					Reassure1();
				}
			break;

			case ProgressionStates.CatchingUp2:
				Rotate(false);
				Accelerate(3);
				GoToLocation(player.transform.position);

				if(GetDistanceToCharacter(player) <= 5f)
				{
					StopTracking();
					animator.speed = 1;
					Annoyed();
				}
			break;

			case ProgressionStates.Annoyed:
				RotateTowardsPlayer(false);
			break;

			case ProgressionStates.GoingToTreatment:
				Rotate(false);
				Accelerate(1);

				// If the player lags 20 units behind, she switches to a triple-speed panic run and
				// clears the dialogue queue.
				if(GetDistanceToCharacter(player) >= 20f) 
				{
					animator.speed = 3f;
					animator.CrossFadeInFixedTime("Panic", .2f);

					progressionStates = ProgressionStates.CatchingUp2;

					Manager.GetInstance<DialogueManager>().ClearQueue();
				}

				if (Vector3.Distance(transform.position, treatmentPosition.position) <= 2f)
				{
					StopTracking();
					Encounter2();
					// The state is set to Encounter2 after the speech starts. Advance later moves
					// it to Waiting3, and NUpdate treats the two states the same.
					progressionStates = ProgressionStates.Encounter2;
				}
			break;

			case ProgressionStates.Encounter2:
			case ProgressionStates.Waiting3:
				// Faces the player's camera rather than their feet.
				Rotate(player.cam.transform.position - transform.position);

				if(GetDistanceToCharacter(player) >= 20f) 
				{
					animator.speed = 3f;
					animator.CrossFadeInFixedTime("Panic", .2f);

					progressionStates = ProgressionStates.CatchingUp2;

					Manager.GetInstance<DialogueManager>().ClearQueue();
				}

				// Any sitting counts, not only treatmentSeat. treatmentSeat is then locked and the
				// character controller disabled, so the player stays put for the procedure.
				if(player.IsSitting())
				{
					progressionStates = ProgressionStates.Encounter3;
					treatmentSeat.locked = true;
					player.GetCharacterController().enabled = false;
					Encounter3();
				}
			break;

			case ProgressionStates.Encounter3:
				Rotate(player.cam.transform.position - transform.position);
			break;

			case ProgressionStates.GoingToEquipment:
				Rotate(false);
				Accelerate(1);

				// Reaching the equipment shows the device in her hand, plays the equip sound and
				// heads for equipPosition.
				if (Vector3.Distance(transform.position, equipmentPosition.position) <= 2f)
				{
					jawCrusherInHand.SetActive(true);
					animator.CrossFadeInFixedTime("Walk_Crusher", .2f);
					GoToLocation(equipPosition.position);
					progressionStates = ProgressionStates.GoingToEquip;

					cb.PlayOneShot(equipSFX.Get());
				}
			break;

			case ProgressionStates.GoingToEquip:
				Rotate(false);
				Accelerate(1);

				if (Vector3.Distance(transform.position, equipPosition.position) <= 2f)
				{
					animator.CrossFadeInFixedTime("Equip", .2f);
					StopTracking();
					// Snaps exactly onto equipPosition so the Equip animation lines up.
					Teleport(equipPosition.position);

					progressionStates = ProgressionStates.Equipping;
				}
			break;

			// She waits here until Advance moves the state to Encounter4. Equip performs the swap
			// of the device from hand to head.
			case ProgressionStates.Equipping:
				Rotate(player.cam.transform.position - transform.position);
			break;

			case ProgressionStates.GoingToFumble:
				Rotate(false);
				Accelerate(1);

				if (Vector3.Distance(transform.position, fumblingPosition.position) <= 2f)
				{
					animator.CrossFadeInFixedTime("Fumble", .2f);
					StopTracking();					
					// Also applies fumblingPosition's yaw so the Fumble animation faces the right
					// way. Fumbling has no case here and waits for Advance.
					Teleport(fumblingPosition.position, fumblingPosition.eulerAngles.y);

					progressionStates = ProgressionStates.Fumbling;
				}
			break;

			case ProgressionStates.Waiting4:
				Rotate(player.cam.transform.position - transform.position);

				if(pressureIncreaseTimer.HasTimerRunOut())
				{	
					// Each time the timer runs out, pressure rises by 0.2. Reaching 1 triggers the
					// release, and any lower value is applied and announced.
					pressure += 0.2f;

					if(pressure >= 1)
					{
						Manager.GetInstance<AmbienceManager>().PlayMusic(randolphsFate, 1f);
						Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(jawCrusherRelease, 1f);
						progressionStates = ProgressionStates.Encounter6;
						crackingSource.Stop();
						machinerySFX.Stop();

						// Restores the shake values captured in NStart, since
						// SetScreenshakeIntensity multiplied them.
						player.handheldShakeFrequency = initialScreenshakeSpeed;
						player.handheldShakeIntensity = initialScreenShakeIntensity;

						Encounter6();
					}
					else
					{
						// These run after the increment, so the announced pounds match the new
						// level. For example, pressure 0.2 gives (int)Lerp(30,1000,0.2) = 224.
						SetBaseCrackingVolume();
						SetMachineryPitch();
						IncreasePressureDialog();
						SetScreenshakeIntensity();

						pressureIncreaseTimer = new Timer(Random.Range(6f,10f));
					}
				}

				if(teethTimer.HasTimerRunOut())
				{
					teeth.Crack();
					// The crack interval shrinks with pressure. At 0 it is 3 to 6 seconds, at 0.5
					// it is 1.88 to 3.5 seconds, and at 1 it is 0.76 to 1 second.
					teethTimer = new Timer(Random.Range(Mathf.Lerp(3f,.76f,pressure), Mathf.Lerp(6f,1f,pressure)));
				}
			break;

			case ProgressionStates.GoingToExit:
				Rotate(false);
				Accelerate(1);

				if (Vector3.Distance(transform.position, exitPosition.position) <= 2f)
				{
					// The handoff spawns the boss, stands the player up, then destroys this nurse,
					// so nothing after this runs for her.
					fuckedRandolph.Spawn();
					player.GetUp();
					Destroy(gameObject);
				} 
			break;
		}
	}

	public void PlayerEnterWaitingRoom()
	{
		Destroy(receptionist);
		progressionStates = ProgressionStates.Waiting2;
	}

	public void SpawnAndGoToPlayer()
	{
		// Only acts from Waiting2, so repeated calls after she has spawned do nothing.
		if(progressionStates != ProgressionStates.Waiting2) return;
		Teleport(spawnpoint.position);

		progressionStates = ProgressionStates.GoingToPlayer;
		animator.CrossFadeInFixedTime("Walk", .2f);
	}

	public void Encounter1()
	{
		// Each speech method restarts cb with the talk clip, and Advance or OnCancelDialoge stops
		// it.
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		progressionStates = ProgressionStates.Encounter1;
		animator.CrossFadeInFixedTime("Idle", .2f);
		Manager.GetInstance<DialogueManager>().Talk(this, "Hello, hello!", "I'm Nurse Sabine, but you may call me Sabine."
		, "You're here for your dental examination, evaluation and reparation, I presume?", "... as issued by Dr. Randolph?", "... of course you are - ", "and I've kept you waiting for long enough, so let's get going.");
		waitingRoomDoor.Lock(false);
	}

	public void Reassure1()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		progressionStates = ProgressionStates.Reassuring1;
		animator.CrossFadeInFixedTime("Idle", .2f);
		Manager.GetInstance<DialogueManager>().Talk(this, "Right, apparently you don't care about formalities.", "I'm gonna have a look at your teeth now,", "please follow me!");
	}

	public void Annoyed()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		progressionStates = ProgressionStates.Annoyed;
		animator.CrossFadeInFixedTime("Idle", .2f);

		// The integer Random.Range excludes its upper bound, so this picks 0, 1 or 2.
		switch (Random.Range(0, 3))
		{
			case 0:
				Manager.GetInstance<DialogueManager>().Talk(this, "What is your problem?", "You shouldn't have come here if you didn't want this appointment...", "Let's go.");
			break;
			case 1:
				Manager.GetInstance<DialogueManager>().Talk(this, "I'm growing sick of this nonsense.", "You want your teeth checked or not?", "Come on then.");
			break;
			case 2:
				Manager.GetInstance<DialogueManager>().Talk(this, "I seriously don't have all the time in the world!", "I've got other patients as well, so stop acting up like this!", "Follow me, now!");
			break;
		}
	}

	public void ChitChat1()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		Manager.GetInstance<DialogueManager>().Talk(this, "Haha, don't mind that.", "We're still working on better local anesthetics.", "Sounds like they didn't use any at all though.", "Don't worry about it.");
		Manager.GetInstance<AmbienceManager>().PlayMusic(jawCrusherTheme, .2f);
	}

	public void ChitChat2()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		Manager.GetInstance<DialogueManager>().Talk(this, "Oh, please ignore all the clutter.", "This building is very new and still somewhat under construction -", "I'm sure you've noticed already.", "But of course it's all for the most efficient betterment of our patients!");
	}

	/// <summary>
	/// Console command that skips ahead. She and the player are placed at the treatment spot 5
	/// units apart, and Waiting3 then waits for the player to sit.
	/// </summary>
	[Binding("WarpToTreatment")]
	public void WarpToTreatment()
	{
		progressionStates = ProgressionStates.Waiting3;

		Teleport(treatmentPosition.position);
		player.Teleport(treatmentPosition.position + Vector3.right * 5f);
	}

	/// <summary>
	/// Console command that jumps straight to the boss handoff performed at the exit.
	/// </summary>
	[Binding("EnterRandolph")]
	public void EnterRandolph()
	{
		WarpToTreatment();

		fuckedRandolph.Spawn();
		player.GetUp();
		Destroy(gameObject);
	}

	public void Encounter2()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		animator.CrossFadeInFixedTime("Idle", .2f);
		Manager.GetInstance<DialogueManager>().Talk(this, "Here we are!", "Please have a seat and we'll start the procedure.");
	}

	public void Encounter3()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		Manager.GetInstance<DialogueManager>().Talk(this, "Marvellous!",
		"So, as you might already know we will begin by examining your dental condition.", 
		"Actually it's more like a cardio thing for your teeth and jaw.", 
		"After all, strong, pearly whites are so important!", 
		"Let me grab the... equipment.");
		Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
	}

	public void Encounter4()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		animator.CrossFadeInFixedTime("Idle", .2f);
		Manager.GetInstance<DialogueManager>().Talk(this, "Delightful!", "I see it fits like a glove.", 
		"Any discomfort?", "Of course not, haha!", 
		"Right, so this thing will basically apply a lot of pressure to your jaw - and in turn teeth.", 
		"Did you know that the jaw houses the strongest muscle in the entire body?", 
		"Amazing isn't it? And surprising as well!", 
		"You should have no problem resisting this thing.", 
		"Alright, one more thing.");
		Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
	}

	public void Encounter5()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		Manager.GetInstance<DialogueManager>().Talk(this, "Here we go.", "Well start with 30 pounds of pressure.");
		Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
	}

	public void Encounter6()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		Manager.GetInstance<DialogueManager>().Talk(this, "Good, you made it!", 
		"Oh my, we did make a bit of a mess there didn't we, haha!",
		"But that's alright.",
		"Next up is the reparation procedure -",
		"but I was told Dr. Randolph would see to that personally, so...",
		"Have a nice day!",
		"Dr. Randolph will be here soon.");
		Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
	}

	public void IncreasePressureDialog()
	{
		cb.Stop();
		cb.clip = talk;
		cb.Play();

		switch (Random.Range(0, 3))
		{
			case 0:
				Manager.GetInstance<DialogueManager>().Talk(this, "Good, next up is " + PressureInPounds() + " pounds!");
			break;
			case 1:
				Manager.GetInstance<DialogueManager>().Talk(this, "Let's step it up - " + PressureInPounds() + " pounds!");
			break;
			case 2:
				Manager.GetInstance<DialogueManager>().Talk(this, "You're holding up well! But can you take " + PressureInPounds() + " pounds?");
			break;
		}

		Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
	}
	#endregion

	#region DialogueReactions
	/// <summary>
	/// Stops the talk clip, then moves on according to which speech just finished. States not
	/// listed are left unchanged.
	/// </summary>
	public override void Advance()
	{
		cb.Stop();

		switch (progressionStates)
		{
			case ProgressionStates.Encounter1:
			case ProgressionStates.Reassuring1:
			case ProgressionStates.Annoyed:
				GoToLocation(treatmentPosition.position);

				animator.CrossFadeInFixedTime("Walk", .2f);
				progressionStates = ProgressionStates.GoingToTreatment;

				break;

			// Any of the three greeting speeches leads into walking to treatment.
			case ProgressionStates.Encounter2:
				progressionStates = ProgressionStates.Waiting3;
				break;

			case ProgressionStates.Encounter3:
				progressionStates = ProgressionStates.GoingToEquipment;
				GoToLocation(equipmentPosition.position);
				animator.CrossFadeInFixedTime("Walk", .2f);
				break;

			case ProgressionStates.Equipping:
				progressionStates = ProgressionStates.Encounter4;	
				Encounter4();
				break;

			case ProgressionStates.Encounter4:
				GoToLocation(fumblingPosition.position);

				animator.CrossFadeInFixedTime("Walk", .2f);
				progressionStates = ProgressionStates.GoingToFumble;
				break;

			// Fumbling ends with the pressure phase starting at pressure's current value, with
			// machinery sound, buildup music and the base shake level.
			case ProgressionStates.Fumbling:
				animator.CrossFadeInFixedTime("Idle", .2f);
				progressionStates = ProgressionStates.Waiting4;
				machinerySFX.Play();

				Encounter5();
				Manager.GetInstance<AmbienceManager>().PlayMusic(jawCrusherBuildup, 1f);

				SetScreenshakeIntensity();
				break;

			case ProgressionStates.Encounter6:
				GoToLocation(exitPosition.position);
				animator.CrossFadeInFixedTime("Walk", .2f);
				progressionStates = ProgressionStates.GoingToExit;
				break;
		}
	}

	/// <summary>
	/// Only the early speeches react to cancelling. Encounter1 leads to a double-speed walk to
	/// catch up, and the others lead to a triple-speed panic run. Later speeches ignore cancelling.
	/// </summary>
	public override void OnCancelDialoge()
	{
		cb.Stop();

		switch (progressionStates)
		{
			case ProgressionStates.Encounter1:
				animator.speed = 2f;
				animator.CrossFadeInFixedTime("Walk", .2f);

				progressionStates = ProgressionStates.CatchingUp1;
			break;

			case ProgressionStates.Reassuring1:
			case ProgressionStates.Annoyed:
			case ProgressionStates.Encounter2:
				animator.speed = 3f;
				animator.CrossFadeInFixedTime("Panic", .2f);

				progressionStates = ProgressionStates.CatchingUp2;
			break;
		}
	}
	#endregion

	public void Equip()
	{
		jawCrusherInHand.SetActive(false);
		jawCrusherOnHead.SetActive(true);

		cb.PlayOneShot(equipSFX.Get());
	}

	int PressureInPounds()
	{
		// The pressure is truncated to an integer. For example, 0 gives 30, 0.5 gives 515 and 1
		// gives 1000.
		return (int)Mathf.Lerp(30, 1000, pressure);
	}

	void SetMachineryPitch()
	{
		// The pitch ranges from 0.7 at pressure 0 up to 1.1 at pressure 1.
		machinerySFX.pitch = Mathf.Lerp(.7f, 1.1f, pressure);
	}

	void SetBaseCrackingVolume()
	{
		// The volume is set from pressure, from 0.2 to 1, before each crack one-shot plays at a
		// volume scale of 2.
		crackingSource.volume = Mathf.Lerp(.2f, 1, pressure);
		crackingSource.PlayOneShot(crackingSFX.Get(), 2f);
	}

	void SetScreenshakeIntensity()
	{
		// The shake rises from 15x to 40x the initial frequency and from 8x to 20x the initial
		// intensity. The first call, from Advance at pressure 0, gives 15x and 8x.
		player.handheldShakeFrequency = Mathf.Lerp(initialScreenshakeSpeed * 15f, initialScreenshakeSpeed * 40f, pressure);
		player.handheldShakeIntensity = Mathf.Lerp(initialScreenShakeIntensity * 8f, initialScreenShakeIntensity * 20f, pressure);
	}

	#region CharacterMethods
	protected override void COnTriggerEnter(Collider col)
	{
		// She opens any unlocked, closed door she walks into, using her own position for UseDoor.
		if(col.gameObject.tag == "Door" && col.TryGetComponent<Door>(out Door d))
		{
			if(!d.locked && !d.IsOpen)
				d.UseDoor(transform.position);
		}
	}
	#endregion
}
