/*
 * Runs a door that either swings open and shut or, when it has a target scene or transition,
 * starts a scene change instead. Update drives the swing through four states: Closed, Opening,
 * Open and Closing. The NavMeshObstacle carves only while the door is locked or fully open, and
 * NPC paths are recalculated after each swing finishes. The sign of the swing angle depends on
 * which side the interacting position is on. On Start, a door with a spawn point places the player
 * there if the previous scene was this door's destination.
 */
using System.Collections;
using DevConsole;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(NavMeshObstacle))]
public class Door : MonoBehaviour, IInteractable {
	public bool isInteractable = true;
	public bool locked = false;
	public Key requiredKey = null;
	public string customLockedMessage;
	[HideInInspector] public bool hasBeenTested;

	[ScenePicker(false)]
	public string targetScene = string.Empty;

	public SceneTransitionObject transition = null;
	public bool transitionInsteadOfLoad = false;
	private bool isTransitioning;

	public enum InitialDirection {
		LeftRight,
		FrontBack,
	}
	public InitialDirection initialDirectionMode = InitialDirection.LeftRight;
	public bool flipInitialDirection = false;

	public Transform spawnPoint;

	protected enum State {
		Closed,
		Opening,
		Open,
		Closing,
	}

	public bool IsOpen => doorState == State.Opening || doorState == State.Open;

	public AnimationCurve doorRotationCurve;

	public AudioClipCollectionObject doorOpening;
	public AudioClip doorLocked;

	public UnityEvent onOpen;
	public UnityEvent onClose;
	public UnityEvent onInteract;

	protected AudioSource audioSource;

	private NavMeshObstacle obstacle;

	private Timer rotationTimer = new Timer(0.5f);
	private float doorAngle = 80;
	private float currentAngle;

	protected PlayerController playerController;
	private RangeDetector rangeDetector;

	private Vector3 initialRight;
	private Vector3 initialLeft;

	private float initialRotation;

	protected State doorState = State.Closed;

	private string OpenPrompt {
		get {
			return targetScene == string.Empty && transition == null ? "Open" : "Leave Area?";
		}
	}

	public virtual string Prompt {
		get {
			if (locked) {
				// Until the player has tried a locked door once, it shows the normal open prompt,
				// so the lock is revealed only after the first attempt.
				if (hasBeenTested == false)
					return OpenPrompt;

				return customLockedMessage == string.Empty ? "Locked" : customLockedMessage;
			}

			if (doorState == State.Closed) return OpenPrompt;
			else if (doorState == State.Open) return "Close";
			else return string.Empty;
		}
	}

	/// <summary>
	/// Blocks input mid-swing and during a scene change, so each interaction starts from a settled
	/// state.
	/// </summary>
	public virtual bool CanInteract => isInteractable && (doorState == State.Closed || doorState == State.Open) && !isTransitioning;

	protected void Start() {
		playerController = FindObjectOfType<PlayerController>();
		audioSource = GetComponent<AudioSource>();

		obstacle = GetComponent<NavMeshObstacle>();
		obstacle.carving = locked;

		initialRotation = transform.localEulerAngles.y;

		switch (initialDirectionMode) {
			case InitialDirection.LeftRight:
				initialRight = transform.right;
				initialLeft = -transform.right;
				break;
			case InitialDirection.FrontBack:
				initialRight = transform.forward;
				initialLeft = -transform.forward;
				break;
		}

		initialRight *= flipInitialDirection ? -1 : 1;
		initialLeft *= flipInitialDirection ? -1 : 1;

		if (spawnPoint) {
			// UseDoor writes previousScene before leaving, so the player appears at the door that
			// leads back to the scene just left.
			if (MapManager.previousScene == targetScene || (transition != null && MapManager.previousScene == transition.nextScene)) {
				playerController.Teleport(spawnPoint.position, spawnPoint.eulerAngles.y);
			}
		}

	}

	private void Update() {
		switch (doorState) {
			case State.Opening:
				if (!rotationTimer.HasTimerRunOut()) {
					// The curve is sampled at elapsed time times 2, so the 0.5 length of
					// rotationTimer covers inputs 0 to 1. LerpAngle starts from the angle the door
					// had when the move began.
					transform.localEulerAngles = new Vector3(0, Mathf.LerpAngle(currentAngle, initialRotation + doorAngle, doorRotationCurve.Evaluate(rotationTimer.GetElapsedTime() * 2)), 0);
				} else {
					doorState = State.Open;

					// Carving switches on only when the door is fully open, so NPCs route around
					// the door in its final position.
					obstacle.carving = true;

					// Sometimes, this is called before the obstacle updates...
					StopAllCoroutines();
					StartCoroutine(RecalculateNPCPaths());
				}
				break;

			case State.Closing:
				if (!rotationTimer.HasTimerRunOut()) {
					transform.localEulerAngles = new Vector3(0, Mathf.LerpAngle(currentAngle, initialRotation, doorRotationCurve.Evaluate(rotationTimer.GetElapsedTime() * 2)), 0);
				} else {
					doorState = State.Closed;

					NPC.RecalculateAllNPCPaths();
				}
				break;
		}
	}

	private IEnumerator RecalculateNPCPaths() {
		// Wait one frame for the obstacle geometry to update
		yield return null;

		NPC.RecalculateAllNPCPaths();
	}

	public virtual void Interact() {
		// If the required key has been obtained, the door is unlocked for good before UseDoor
		// runs, so the same press opens it.
		if(requiredKey != null && requiredKey.obtained)
		{
			locked = false;
		}
		UseDoor(playerController.transform.position);

		hasBeenTested = true;

		onInteract.Invoke();
	}

	public void UseDoor(Vector3 source) {
		if (targetScene != string.Empty || transition != null) {
			// A time scale of 0 freezes gameplay while the load or transition runs, and
			// isTransitioning blocks further interaction.
			Time.timeScale = 0;
			if (transitionInsteadOfLoad) {
				MapManager.Transition(transition, .5f);
			} else {
				MapManager.Load(targetScene, true, 1);
			}
			MapManager.previousScene = SceneManager.GetActiveScene().name;

            isTransitioning = true;

			audioSource.PlayOneShot(doorOpening.Get());
			return;
		}

		if (!locked) {
			if (doorState == State.Closed || doorState == State.Closing) {
				Vector3 playerDirection = (source - transform.position).normalized;

				// Example: with the source on the initialRight side, the angle to initialRight is
				// under 90 and the angle to initialLeft is over 90, so the door swings to +80.
				// Otherwise it swings to -80.
				if (Vector3.Angle(initialRight, playerDirection) < Vector3.Angle(initialLeft, playerDirection)) {
					doorAngle = 80;
				} else {
					doorAngle = -80;
				}

				rotationTimer.Reset();
				currentAngle = transform.localEulerAngles.y;

				doorState = State.Opening;

				onOpen.Invoke();
			} else if (doorState == State.Open || doorState == State.Opening) {
				// Closing turns carving off at once, while opening enables it only at the end.
				// Taking the current angle lets a swing reverse without jumping.
				rotationTimer.Reset();
				currentAngle = transform.localEulerAngles.y;

				(obstacle.carving, doorState) = (false, State.Closing);

				onClose.Invoke();
			}

			audioSource.PlayOneShot(doorOpening.Get());
		} else audioSource.PlayOneShot(doorLocked);
	}

	/// <summary>
	/// Uses the same opening logic as UseDoor, without scene changes or onOpen. If the door is
	/// already open, it only plays the sound.
	/// </summary>
	public void OpenDoor(Vector3 source) {
		if (!locked) {
			if (doorState == State.Closed || doorState == State.Closing) {
				Vector3 playerDirection = (source - transform.position).normalized;

				if (Vector3.Angle(initialRight, playerDirection) < Vector3.Angle(initialLeft, playerDirection)) {
					doorAngle = 80;
				} else {
					doorAngle = -80;
				}

				rotationTimer.Reset();
				currentAngle = transform.localEulerAngles.y;

				doorState = State.Opening;
			}

			audioSource.PlayOneShot(doorOpening.Get());
		} else audioSource.PlayOneShot(doorLocked);
	}

	/// <summary>
	/// Closes without invoking onClose. If the door is already closed or closing, nothing happens,
	/// not even the sound.
	/// </summary>
	public void Close() {
		if (doorState == State.Open || doorState == State.Opening) {
			rotationTimer.Reset();
			currentAngle = transform.localEulerAngles.y;

			(obstacle.carving, doorState) = (false, State.Closing);

			audioSource.PlayOneShot(doorOpening.Get());
		}
	}

	public void Lock(bool locked = true) {
		this.locked = locked;
		obstacle.carving = locked;
	}

	public void Untest() {
		// Makes a locked door show the plain open prompt again until it is tried.
		hasBeenTested = false;
	}
}
