/*
 * Runs a wall clock whose hands advance one minute, with a tick sound, each time minuteTimer runs
 * out. Interacting with the Main clock first plays inspection dialogue. After that, each
 * interaction moves the hour forward. When the running time reaches 10:00, the Main clock rings
 * the bell once, calls helene.Thank and plays follow-up dialogue. Preset clocks only play a fixed
 * line. No clock can be used once the turquoise keycard is held.
 */
using System.Collections;
using DevConsole;
using UnityEngine;
using UnityEngine.Events;

public class Clock : MonoBehaviour, IInteractable {
	public enum Type {
		Main,
		Preset
	}

	public Transform shortPointer;
	public Transform longPointer;
	public int hours = 8;
	public int minutes = 0;

	private Timer minuteTimer = new Timer(1);

	private AudioSource audioSource;
	public AudioClipCollectionObject ticking;

	public bool animate = true;
	public Type clockType = Type.Main;
	string IInteractable.Prompt {
		get {
			switch (clockType) {
				case Type.Main:
					if(hasInspectedClock) return "Turn Clock Hand";
					else return "Inspect Clock";
				case Type.Preset:
					return "Inspect Clock";
				default: return "Inspect Clock";
			}
		}
	}
	bool IInteractable.CanInteract => !ProgressionManager.HasKeycard(Keycard.KeycardType.Turquoise);

	private bool hasInspectedClock;

	private PlayerController player;

	public AudioSource bellSFX;
	public AudioClip bellStopSFX;

    bool hasRung = false;

	private NurseHelene helene;

	private void Start()
	{
		audioSource = GetComponent<AudioSource>();
		player = FindObjectOfType<PlayerController>();

		if(clockType == Type.Main) {
			// Only the Main clock needs helene, because Ring is started only for Main.
			helene = FindObjectOfType<NurseHelene>();
		}

		UpdateHands();
	}

	private void Update() {
		if (animate && minuteTimer.HasTimerRunOut()) {
			minutes = (minutes + 1) % 60;
			audioSource.PlayOneShot(ticking.Get());

			UpdateHands();

			minuteTimer.Reset();

			// Minutes wrap to 0 without carrying into hours, so hours change only through Interact
			// or Solve. From Solve's 10:59, the next tick gives 10:00 and starts Ring. hasRung
			// limits the ring to once.
			if(clockType == Type.Main && minutes == 0 && hours == 10 && !hasRung) {
			 	StartCoroutine(Ring());
			}
		}
	}

	private IEnumerator Ring() {
		hasRung = true;

		bellSFX.Play();

		helene.Thank();

		yield return new WaitForSeconds(2);

		Manager.GetInstance<DialogueManager>().TalkPlayer(new[] {
			"There we go!",
			"I guess this means it's break time.",
			"She could really use one.",
		});

        yield return new WaitForSeconds(3);

		bellSFX.Stop();
		bellSFX.PlayOneShot(bellStopSFX);
	}

	private void UpdateHands() {
		// The hands turn 6 degrees per minute and 30 per hour, negated. For example, minutes 15
		// gives -90 and hours 10 gives -300.
		shortPointer.transform.localEulerAngles = new Vector3(-minutes * 6, 0, 0);
		longPointer.transform.localEulerAngles = new Vector3(-hours * 30, 0, 0);
	}

	[Binding("Solve")]
	public void Solve() {
		if (clockType != Type.Main) return;
		hours = 10;
		minutes = 59;

		UpdateHands();
	}

	void IInteractable.Interact() {
		player.PickUpSFX();

		switch (clockType) {
			case Type.Main:
				if (hasInspectedClock) {
					// Hours wrap modulo 12, so from the default of 8, two turns reach 10.
					hours = (hours + 1) % 12;
					UpdateHands();

					audioSource.PlayOneShot(ticking.Get());

					break;
				}
				Manager.GetInstance<DialogueManager>().TalkPlayer(new[] {
					"5 PM?",
					"That can't be right, it's already dark out.",
					"Although I could turn the hands a bit.",
					"The nurse is so busy she won't notice anyway...",
				});
				hasInspectedClock = true;
				break;
			case Type.Preset:
				Manager.GetInstance<DialogueManager>().TalkPlayer(new[] {
					"This clock shows about 10 PM.",
					"That checks out.",
				});
				break;
		}
	}
}
