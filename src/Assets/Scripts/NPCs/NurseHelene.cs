/*
 * Runs a nurse who dashes between random patients until the player has both meds, then walks to
 * her chair and sits. While she is seated, talking to her starts the first or the third encounter
 * depending on the meds, and the dialogue callbacks Advance and OnCancelDialoge move her on or
 * back to Sitting. The first encounter ends with the key in hand; Encounter2 sends her back to her
 * rounds. The third sends her to the exit, where the player coming within 6 units starts the park
 * transition. Timed states wait on the shared state timer, while travel states wait on tracking
 * ending or on the distance to the target.
 */
using UnityEngine;

public class NurseHelene : NPC
{
  /// <summary>
  /// Sitting_Key falls into NUpdate's default case, so no logic runs for it there; Encountering1
  /// and Encountering3 wait on dialogue callbacks.
  /// </summary>
  public enum ProgressionStates
  {
    GoingToPatient,
    TakingCare,
    Thanking,
    GoingToChair,
    SittingDown,
    Sitting,
    Encountering1,
    Sitting_Key,
    GettingUp1,
    Encountering3,
    GettingUp2,
    GoingToExit,
    Waiting1
  }

  public ProgressionStates progressionStates;
  private Transform currentPatient;
  public ParticleSystem speedParticles;
  /// <summary>
  /// Counts busy lines spoken; TalkBusy stops after indices 0–2, so at most three are ever said.
  /// </summary>
  private int busyDialogueIdx;
  /// <summary>
  /// The first busy line can come after 1 s; each later one waits 6 s.
  /// </summary>
  private Timer busyTalkingCooldown = new(1f);
  private DialogueManager dialogueManager;

  public Transform chair;
  public AudioClip sitDownSFX, getUpSFX;
  public GameObject key;

  public GameObject[] officeKeys;
  public Transform exit;

  public AudioClip talk;

  public AudioClipCollectionObject sighSFX;

  [Header("Transitions")]
  public SceneTransitionObject toPark;

  public override string Prompt => "Talk";
  /// <summary>
  /// The Talk prompt only appears while she sits in the chair.
  /// </summary>
  public override bool CanInteract => progressionStates == ProgressionStates.Sitting;

  /// <summary>
  /// GoToPatient always runs first; with both meds already held this is overridden at once. The
  /// fast-walk speed and particles are undone here because GoToChair does not touch them.
  /// </summary>
  protected override void NStart()
  {
    dialogueManager = Manager.GetInstance<DialogueManager>();
    GoToPatient();

    if (ProgressionManager.PlayerHasBothMeds)
    {
      animator.speed = 1f;
      speedParticles.Stop();
      GoToChair();
    }

    // The office keys are hidden once the turquoise keycard is held.
    if (ProgressionManager.HasKeycard(Keycard.KeycardType.Turquoise))
      foreach (GameObject g in officeKeys)
        g.SetActive(false);
  }

  protected override void NUpdate()
  {
    switch (progressionStates)
    {
      default:
        break;

      // Rushing to a patient, chatting at the player on the way; once tracking ends, care starts.
      case ProgressionStates.GoingToPatient:
        Accelerate(10f);
        Rotate(true);
        TalkBusy();

        if (IsTracking)
          return;

        TakeCare();
        break;

      case ProgressionStates.TakingCare:
        // Faces against the patient's forward direction, that is, towards the front of that patrol
        // point.
        Rotate(-currentPatient.forward);
        TalkBusy();

        if (!HasStateTimerRunOut())
          return;

        // Picks a new random patient, which can be the same one again.
        GoToPatient();
        break;

      case ProgressionStates.Thanking:
        // Thank sets a 2 s timer, after which she heads to the chair.
        if (!HasStateTimerRunOut())
          return;

        GoToChair();
        break;

      case ProgressionStates.GoingToChair:
        Accelerate(1f);
        Rotate(true);

        // Arrival is judged by distance rather than by tracking: within 3 units she sits, and
        // SitDown snaps her onto the chair.
        if (Vector3.Distance(transform.position, chair.position) > 3f)
          return;

        SitDown();
        break;

      case ProgressionStates.SittingDown:
        Rotate(-chair.transform.forward);

        if (!HasStateTimerRunOut())
          return;

        // Only after the 2 s sit-down does CanInteract become true.
        progressionStates = ProgressionStates.Sitting;
        break;

      case ProgressionStates.Sitting:
        Rotate(-chair.transform.forward);
        break;

      // Entered from Encounter2; after the 1.1 s get-up she returns to her rounds.
      case ProgressionStates.GettingUp1:
        if (!HasStateTimerRunOut())
          return;

        GoToPatient();
        break;

      // Entered from Advance after Encounter3; after getting up she walks to the exit.
      case ProgressionStates.GettingUp2:
        if (!HasStateTimerRunOut())
          return;

        progressionStates = ProgressionStates.GoingToExit;
        GoToLocation(exit.position);
        animator.CrossFadeInFixedTime("Walk", .2f);
        break;

      case ProgressionStates.GoingToExit:
        Accelerate(1f);
        Rotate(true);

        if (Vector3.Distance(transform.position, exit.position) > 3f)
          return;

        progressionStates = ProgressionStates.Waiting1;
        animator.CrossFadeInFixedTime("Idle", .2f);
        StopTracking();
        break;

      case ProgressionStates.Waiting1:
        // Waits facing the player; the transition triggers on any frame the player is within 6
        // units.
        RotateTowardsPlayer(true);

        if (GetDistanceToCharacter(player) <= 6f)
        {
          player.Freeze(true);
          MapManager.Transition(toPark, 0.5f);
        }
        break;
    }
  }

  private void GoToPatient()
  {
    // The integer Random.Range excludes the upper bound, so any patrol point can be chosen.
    currentPatient = patrolPoints[Random.Range(0, patrolPoints.Length)];
    GoToLocation(currentPatient.position);
    animator.CrossFadeInFixedTime("Walk", .2f);
    // Animation speed 6 and rotation speed 90 give the hurried look, along with the speed
    // particles.
    animator.speed = 6f;
    rotationSpeed = 90f;
    speedParticles.Play();
    progressionStates = ProgressionStates.GoingToPatient;
  }

  private void TakeCare()
  {
    // Care lasts a short timer built from 0.1 and 0.3.
    ResetStateTimer(.1f, .3f);
    animator.CrossFadeInFixedTime("Fumble", 0.05f);
    animator.speed = 1f;
    speedParticles.Stop();
    progressionStates = ProgressionStates.TakingCare;
  }

  private void TalkBusy()
  {
    // Speaks only when the cooldown has run out, fewer than three lines have been said, the
    // dialogue queue is free and the player is within 6 units.
    if (busyTalkingCooldown.HasTimerRunOut() && busyDialogueIdx <= 2 &&
    !dialogueManager.IsQueueOccupied && GetDistanceToCharacter(player) <= 6f)
    {
      busyTalkingCooldown = new Timer(6f);
      cb.Stop();
      cb.clip = talk;
      cb.Play();

      // The line set depends on the keycard, but both sets share one index: after two lines
      // without the keycard, only the third meds line remains.
      if (!ProgressionManager.HasKeycard(Keycard.KeycardType.Turquoise))
      {
        switch (busyDialogueIdx)
        {
          case 0:
            dialogueManager.Talk(this, "This is not a good time.", "Come back when my shift is over.");
            break;
          case 1:
            dialogueManager.Talk(this, "My shift is still not over!");
            break;
          case 2:
            dialogueManager.Talk(this, "Do I look like I can talk right now?", "Wait until my shift is over!");
            break;
          default:
            break;
        }
      }
      else
      {
        switch (busyDialogueIdx)
        {
          case 0:
            dialogueManager.Talk(this, "Did you find those meds yet?");
            break;
          case 1:
            dialogueManager.Talk(this, "I can't help you if you don't get me those meds.");
            break;
          case 2:
            dialogueManager.Talk(this, "What is it, my dear?", "I'm still waiting on those meds.");
            break;
          default:
            break;
        }
      }
      dialogueManager.MakeDialoguePersistent();
      busyDialogueIdx++;
    }

  }
  /// <summary>
  /// Unlike most transitions, this one is public; after 2 s in Thanking she goes to the chair.
  /// </summary>
  public void Thank()
  {
    progressionStates = ProgressionStates.Thanking;
    StopTracking();
    animator.speed = 1f;
    rotationSpeed = 10f;
    animator.CrossFadeInFixedTime("Thank", .2f);
    speedParticles.Stop();
    ResetStateTimer(2f);
  }

  public void Sigh() => cb.PlayOneShot(sighSFX.Get());

  /// <summary>
  /// The state is set first, then she walks towards the chair at uniform speed 1 with the movement
  /// vector cleared.
  /// </summary>
  private void GoToChair()
  {
    progressionStates = ProgressionStates.GoingToChair;
    animator.CrossFadeInFixedTime("Walk", .2f);
    uniformSpeed = 1f;
    sMovementVector = Vector3.zero;
    GoToLocation(chair.position);
  }

  /// <summary>
  /// Tracking stops before the teleport, so she is placed exactly on the chair for the 2 s
  /// sit-down.
  /// </summary>
  private void SitDown()
  {
    progressionStates = ProgressionStates.SittingDown;
    StopTracking();
    animator.CrossFadeInFixedTime("SitDown", 0.2f);
    ResetStateTimer(2f);
    Teleport(chair.position);
    cb.PlayOneShot(sighSFX.Get());
  }

  public void SitDownSFX() => cb.PlayOneShot(sitDownSFX);

  /// <summary>
  /// Stays in Encountering1 until Advance hands over the key or a cancel returns her to Sitting.
  /// </summary>
  public void Encounter1()
  {
    progressionStates = ProgressionStates.Encountering1;
    cb.Stop();
    cb.clip = talk;
    cb.Play();
    Manager.GetInstance<DialogueManager>().Talk(this, "*Sigh*", "Good lord, there is so much work to do lately.", "Apparently Astrid doesn't deem it necessary to show up to work anymore",
    "and I am struggling my ass off trying to keep up with all the patients.", "Feels like I am the only one doing any proper work at this point.", "Have you seen what happened to the others?",
    "They've lost their minds, I'm telling you!", "Oh, and I also need <color=#FF2F2F>two special medications</color> for my patients", "but I've got absolutely no time to go and fetch them.", "Do you think you could...?",
    "Yes, my dear, I know you're technically not qualified but", "I really don't care at this point.", "Here, take my master keycard and go get them.");
  }

  /// <summary>
  /// Public entry that goes straight to GettingUp1, playing the get-up sound and persistent thanks.
  /// </summary>
  public void Encounter2()
  {
    progressionStates = ProgressionStates.GettingUp1;
    cb.PlayOneShot(getUpSFX);
    animator.CrossFadeInFixedTime("GetUp", .2f);
    ResetStateTimer(1.1f);
    cb.Stop();
    cb.clip = talk;
    cb.Play();
    Manager.GetInstance<DialogueManager>().Talk(this, "Thank you very much, dear!", "Meet me back here once you've got the meds.",
    "In the meantime I should probably get back to work.");
    Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
  }

  /// <summary>
  /// Stays in Encountering3 until Advance makes her get up, or a cancel returns her to Sitting.
  /// </summary>
  public void Encounter3()
  {
    progressionStates = ProgressionStates.Encountering3;
    cb.Stop();
    cb.clip = talk;
    cb.Play();
    Manager.GetInstance<DialogueManager>().Talk(this, "Oh, this is fantastic!", "Thank you so much, darling!", "These will come in very handy.",
    "Now, I think we both need a little break.", "Come join me in the park - take a little breather.");
    Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
  }

  protected override void NInteract()
  {
    // Whether the player holds both meds decides which encounter plays.
    if (progressionStates == ProgressionStates.Sitting)
    {
      if (ProgressionManager.PlayerHasBothMeds)
        Encounter3();
      else
        Encounter1();
    }
  }

  /// <summary>
  /// Only the two encounter states advance; in any other state this only stops her audio.
  /// </summary>
  public override void Advance()
  {
    cb.Stop();

    switch (progressionStates)
    {
      case ProgressionStates.Encountering1:
        animator.CrossFadeInFixedTime("Sit_Key", .2f);
        key.SetActive(true);
        progressionStates = ProgressionStates.Sitting_Key;
        break;

      case ProgressionStates.Encountering3:
        progressionStates = ProgressionStates.GettingUp2;
        cb.PlayOneShot(getUpSFX);
        animator.CrossFadeInFixedTime("GetUp", .2f);
        ResetStateTimer(1.1f);
        break;
    }
  }

  public override void OnCancelDialoge()
  {
    cb.Stop();

    switch (progressionStates)
    {
      // Encounter 1, 3
      case ProgressionStates.Encountering1:
      case ProgressionStates.Encountering3:
        // Make repeatable
        progressionStates = ProgressionStates.Sitting;
        break;
    }
  }

}
