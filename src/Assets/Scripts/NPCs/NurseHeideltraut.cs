/*
 * Drives a pursuing nurse who stays inert until Activate or ExitSpawn moves her out of Waiting.
 * Each frame NUpdate first runs the movement state machine (patrol, look around, chase, catch up),
 * then the progression check that turns a close chase into a catch. Music switches between the
 * hide and chase themes as she loses or spots the player. After a catch she stays pinned to the
 * player, and NextScene picks the destination from the crowbar and the bell flag.
 */
using UnityEngine;

public class NurseHeideltraut : NPC
{
  /// <summary>
  /// Idling has no case in the movement switch, so she does nothing there; it is the field's
  /// default and the state set on a catch.
  /// </summary>
  public enum States
  {
    Idling,
    Patrolling,
    LookingAround,
    Chasing,
    CatchingUp
  }

  /// <summary>
  /// Waiting becomes Searching through Activate or ExitSpawn; Catch is set only from Searching when
  /// a chase closes to 5 units.
  /// </summary>
  public enum ProgressionStates
  {
    Waiting,
    Searching, Catch
  }

  public States state;
  public ProgressionStates progressionStates = ProgressionStates.Waiting;

  public Transform spawnpoint;
  public Transform exitSpawnpoint;
  /// <summary>
  /// Makes ExitSpawn a one-shot.
  /// </summary>
  bool exitSpawned;
  public Transform catchPosition;

  /// <summary>
  /// Set by BellRung and read only by NextScene to choose the cafeteria variant.
  /// </summary>
  public bool bellRung;

  [Header("Theme")]
  public AudioClip hideTheme;
  public AudioClip chaseTheme;
  public AudioClip cursedTheme;
  public AudioClip punch;

  [Header("Transitions")]
  public SceneTransitionObject toCafeteria;
  public SceneTransitionObject toCafeteriaBell;
  public SceneTransitionObject toElectroshockWard;

  /// <summary>
  /// Two-second grace before a lost chase gives up; it is reset on every frame the player is
  /// visible.
  /// </summary>
  private Timer visionCooldown = new(2f);

  protected override void NUpdate()
  {
    switch (state)
    {

      case States.Chasing:
        // The destination is re-set to the player's current position every frame, so the path
        // follows a moving target.
        GoToLocation(player.transform.position);
        Accelerate(2f);
        Rotate(false);

        // For example, after the player breaks line of sight she keeps chasing until the 2 s timer
        // runs out, then drops to CatchingUp; a sighting in between resets the timer.
        if (!IsCharacterVisible(player) && visionCooldown.HasTimerRunOut())
        {
          state = States.CatchingUp;
          visionCooldown.Reset();
        }

        else if (IsCharacterVisible(player))
        {
          visionCooldown.Reset();
        }
        break;

      // Keeps following the last path set while chasing, at chase acceleration, without
      // re-targeting.
      case States.CatchingUp:
        Accelerate(2f);
        Rotate(false);

        // Once tracking has ended she idles for a random 2–4 s and the hide theme returns.
        if (!IsTracking)
        {
          animator.CrossFade("Idle", 0.2f);
          animator.speed = 1f;
          state = States.LookingAround;
          stateTimer = new Timer(Random.Range(2f, 4f));

          Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme);

        }

        // Detection rule shared by three states: either seen, or heard while moving within 10
        // units on a reachable path; a player walking 8 units away behind her still starts a
        // chase.
        if (IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player)))
        {
          ChasePlayer();
        }
        break;

      // No movement calls here; she stands until stateTimer runs out, then heads to a patrol point
      // in range.
      case States.LookingAround:
        if (stateTimer.HasTimerRunOut())
        {
          state = States.Patrolling;
          GoToLocation(GetPatrolPointInRange().position);
          animator.CrossFade("Walk", 0.2f);
          animator.speed = 1f;
        }

        if (IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player)))
        {
          ChasePlayer();
        }
        break;

      case States.Patrolling:
        // Half the chase acceleration.
        Accelerate(1f);
        Rotate(false);

        if (!IsTracking)
        {
          animator.CrossFade("Idle", 0.2f);
          animator.speed = 1f;
          state = States.LookingAround;
          stateTimer = new Timer(Random.Range(2f, 4f));
        }

        if (IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player)))
        {
          ChasePlayer();
        }
        break;
    }

    // Runs after the movement switch, so a chase started this frame can already be turned into a
    // catch if the player is within 5 units.
    switch (progressionStates)
    {
      case ProgressionStates.Searching:
        if (state == States.Chasing && GetDistanceToCharacter(player) <= 5f)
        {
          // Setting Idling leaves the movement switch with nothing to run, and Catch stops this
          // check from firing again.
          state = States.Idling;
          visionCooldown.Reset();

          ct.enabled = false;
          progressionStates = ProgressionStates.Catch;
          animator.CrossFade("Punch", 0.1f);
          player.Overwhelm("HeideltrautCatch", catchPosition);
          Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(punch, 2f);
        }
        break;

      case ProgressionStates.Catch:
        // Each frame she snaps onto the player and faces the opposite yaw; a player at yaw 30 puts
        // her at 210.
        transform.position = player.transform.position;
        transform.eulerAngles = new Vector3(0, player.transform.eulerAngles.y + 180f, 0);
        break;
      default:
        break;
    }

  }

  /// <summary>
  /// Acts only after a catch; the crowbar outranks the bell, and each branch records the previous
  /// scene after starting the transition.
  /// </summary>
  public override void NextScene()
  {
    if (progressionStates == ProgressionStates.Catch)
    {
      if (player.HasItem(GeneralPickup.PickupType.Crowbar))
      {
        MapManager.Transition(toElectroshockWard, 0.5f);
        MapManager.SetPreviousScene();
      }
      else
      {
        if (bellRung)
        {
          MapManager.Transition(toCafeteriaBell, 0.5f);
        }
        else
        {
          MapManager.Transition(toCafeteria, 0.5f);
        }
        MapManager.SetPreviousScene();
      }

    }
  }

  /// <summary>
  /// Entry point to chasing from any state: doubles the walk animation speed, restarts the vision
  /// grace and starts the chase theme.
  /// </summary>
  public void ChasePlayer()
  {
    state = States.Chasing;
    animator.CrossFade("Walk", 0.2f);
    animator.speed = 2f;
    visionCooldown.Reset();

    Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme);

  }

  public void Activate()
  {
    // Repeat calls after the first are ignored.
    if (progressionStates != ProgressionStates.Waiting)
    {
      return;
    }

    progressionStates = ProgressionStates.Searching;
    state = States.Patrolling;
    Teleport(spawnpoint.position);
    GoToLocation(GetPatrolPointInRange().position);
    animator.CrossFade("Walk", 0.2f);
    animator.speed = 1f;

    Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme);

  }

  public void BellRung()
  {
    bellRung = true;
  }

  /// <summary>
  /// Fires at most once, needs the crowbar, and only while she is not already chasing or catching
  /// up; it sets Searching itself, so it works even if Activate never ran.
  /// </summary>
  public void ExitSpawn()
  {
    if (!exitSpawned && player.HasItem(GeneralPickup.PickupType.Crowbar) &&
        (state == States.Idling || state == States.Patrolling || state == States.LookingAround))
    {
      // Tracking is stopped before the teleport so the new chase path starts from the exit spawn.
      StopTracking();
      Teleport(exitSpawnpoint.position);
      progressionStates = ProgressionStates.Searching;
      ChasePlayer();
      exitSpawned = true;
    }
  }

  /// <summary>
  /// Opens any unlocked, closed door she walks into, passing her own position to UseDoor.
  /// </summary>
  protected override void COnTriggerEnter(Collider col)
  {
    if (col.gameObject.tag == "Door" && col.TryGetComponent(out Door door) &&
        !door.locked && !door.IsOpen)
    {
      door.UseDoor(transform.position);
    }
  }
}
