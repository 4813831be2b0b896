/*
 * Drives a nurse character through two state machines that both run every frame in NUpdate. The
 * first, `state`, handles chasing, catching up, looking around and patrolling. The second,
 * `progressionStates`, walks a scripted sequence: meeting the player, working in the lab,
 * escorting to a treatment room, then either therapy or a generator check that ends in her death.
 * Advance and OnCancelDialoge move the dialogue-holding progression steps on. `annoyanceLevel` and
 * `stateTimer` are shared across both machines and several steps. Most steps end by swapping
 * animator clips and music through the AmbienceManager and DialogueManager singletons, and the
 * ending steps trigger scene transitions through MapManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NurseAnne : NPC
{
    // public
    public States state = States.Idling;
    /// <summary>
    /// Story step. With no inspector value it starts at the enum's first member, Waiting0, which
    /// NUpdate ignores until WaitForEnter is called. The declaration order of the enum matters
    /// because NUpdate compares steps with `&lt;`.
    /// </summary>
    public ProgressionStates progressionStates;

    public AudioClip doorSlamSFX;
    public ParticleSystem doorSlamVFX;
    public AudioClipCollectionObject taserSFX;
    public ParticleSystem bodySparksVFX;
    public ParticleSystem leftTaser;
    public ParticleSystem rightTaser;
    public ParticleSystem playerTaseVFX;

    public Transform[] labPatrolPoints;
    public Transform keyPatrolPoint;
    /// <summary>
    /// Target of the current lab walk, set by PatrolInLab or UnlockMaintainanceDoors. FumblingInLab
    /// pins her position and facing to it every frame, so one of those two must run before
    /// FumbleInLab.
    /// </summary>
    private Transform currentFumblingPoint;
    public AudioSource fumblingSource;
    public Door[] maintainanceDoors;

    public Transform treatmentRoomPosition;
    public Transform otherTreatmentRoomPosition;
    public Door[] treatmentAreaDoors;
    public Door primaryTreatmentRoomDoor;
    public Door secondaryTreatmentRoomDoor;
    /// <summary>
    /// Only RemainInLab sets this, and nothing in this class clears it. While it is true,
    /// inLabTimer never sends her to fetch the player, and she can start chasing while still
    /// walking to the lab.
    /// </summary>
    private bool remainInLab;
    /// <summary>
    /// Counts cancelled dialogues and times the player falls 15 or more behind. No shown code
    /// resets it. Where it is branched on, 1 gives a "come back" catch-up and 2 starts a chase. For
    /// example, cancelling Encounter1 makes it 1, so a later cancel of Encounter2 makes it 2 and
    /// goes straight to ChasingInLab.
    /// </summary>
    private int annoyanceLevel;

    public Seat[] treatmentRoomSeats;

    public Transform[] treatmentRoomFumblePositions;

    // Generator
    public List<Generator> generators;
    public Transform generatorPosition;
    public Door generatorDoor;

    public GameObject yellowKeycard;

    [Header("Dialogue")]
    public AudioClip talk;
    public AudioClipCollectionObject moans;

    [Header("Theme")]
    public AudioClip hideTheme;
    public AudioClip chaseTheme;
    public AudioClip cursedTheme;
    public AudioClip annoyed1;
    public AudioClip annoyed2;
    public AudioClip annoyed3;
    /// <summary>
    /// Set to annoyed1 in NStart and played by ChasePlayer. Nothing here assigns annoyed2 to it.
    /// </summary>
    public AudioClip currentAnnoyed;
    public AudioClip comeBack;
    public AudioClip overwhelm;
    public AudioClip therapy;

    [Header("Transitions")]
    public SceneTransitionObject toPrison;
    public SceneTransitionObject toSickroom;

    /// <summary>
    /// Must run out while the player stays unseen before a chase drops to CatchingUp. It is reset
    /// whenever the player is seen, when a chase starts, and on a catch.
    /// </summary>
    private Timer visionCooldown = new Timer(2f);
    /// <summary>
    /// Spacing between taser bursts during a chase. It is replaced with a random 1.5 to 3 timer
    /// after each burst.
    /// </summary>
    private Timer taseTimer = new Timer(1.5f);
    /// <summary>
    /// Checked only in the lab steps when remainInLab is false. When it runs out she leaves the lab
    /// to pick up the player.
    /// </summary>
    private Timer inLabTimer = new Timer(10f);

    /// <summary>
    /// The 10-unit stateTimer set here is what Waiting1 waits on before EnterWaitingRoom.
    /// </summary>
    protected override void NStart()
    {
        stateTimer = new Timer(10);
        currentAnnoyed = annoyed1;
    }

    /// <summary>
    /// Both switches run every frame, in order, so a chase from the first switch and a story step
    /// from the second can act in the same frame. They share stateTimer: LookingAround, Waiting1,
    /// FumblingInLab and TreatmentFumble all read it, and each one overwrites it when entered.
    /// </summary>
    protected override void NUpdate()
    {
        switch (state)
        {
            case States.Chasing:

                // The target is re-aimed at the player's current position every frame, so she
                // follows the player.
                GoToLocation(player.transform.position);
                Accelerate(2);
                Rotate();


                if (taseTimer.HasTimerRunOut()) 
                {
                    leftTaser.Play();
                    rightTaser.Play();
                    cb.PlayOneShot(taserSFX.Get());
                    taseTimer = new Timer(UnityEngine.Random.Range(1.5f, 3));
                }

                // Declaration order decides this. Only steps declared before Encountering2
                // (Waiting0 through PickingUpPlayer, which includes ChasingInLab) can lose the
                // player. Any later step keeps chasing until a catch.
                if (progressionStates < ProgressionStates.Encountering2)
                {
                    // The cooldown only keeps running while the player is unseen, because seeing
                    // the player resets it. So the player must stay out of sight for the whole
                    // cooldown to break the chase.
                    if (!IsCharacterVisible(player))
                    {
                        if (visionCooldown.HasTimerRunOut())
                        {
                            state = States.CatchingUp;
                            visionCooldown.Reset();
                        }
                    }
                    else
                    {
                        visionCooldown.Reset();
                    }
                }


                break;
            // No new target is set here, so she keeps heading for the last position aimed at while
            // chasing.
            case States.CatchingUp:

                Accelerate(2);
                Rotate();

                // Reaching that spot ends tracking. She then looks around for 2 to 4 and the hide
                // theme starts.
                if (!IsTracking)
                {
                    animator.CrossFadeInFixedTime("Idle", 0.2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(UnityEngine.Random.Range(2f, 4f));
                    Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme);
                }

                // Same detection rule used throughout: the player is visible, or is moving within
                // 10 and is reachable. Either one restarts the chase.
                if (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }

                break;
            case States.LookingAround:

                // After the look-around she walks to a patrol point from GetPatrolPointInRange. In
                // the lab, that draws on labPatrolPoints, assigned by PatrolInLab.
                if (stateTimer.HasTimerRunOut())
                {
                    state = States.Patrolling;
                    GoToLocation(GetPatrolPointInRange().position);
                    animator.CrossFadeInFixedTime("Walk", 0.2f);
                }

                if (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }

                break;
            case States.Patrolling:

                Accelerate(1);
                Rotate();

                if (!IsTracking)
                {
                    animator.CrossFadeInFixedTime("Idle", 0.2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(UnityEngine.Random.Range(2f, 4f));
                }
                if (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }
                break;
        }

        // Story step handling. It runs after the chase layer, so a step set by ChasePlayer in the
        // first switch is seen here in the same frame.
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                if (stateTimer.HasTimerRunOut())
                {
                    EnterWaitingRoom();
                }
                break;

            // She walks to the player every frame and starts the first dialogue at a distance of 5
            // or less.
            case ProgressionStates.Entering1:

                Accelerate(1); Rotate();

                GoToLocation(player.transform.position);

                if (GetDistanceToCharacter(player) <= 5)
                {
                    Encounter1();
                    StopTracking();
                    progressionStates = ProgressionStates.Encountering1;
                }
                break;
            // Dialogue-holding steps only turn to face the player. Advance or OnCancelDialoge
            // moves them on.
            case ProgressionStates.Encountering1:
            case ProgressionStates.Reassuring1:
            case ProgressionStates.Encountering2:
            case ProgressionStates.Reassuring2:
            case ProgressionStates.Reassuring3:
            case ProgressionStates.Briefing:

                RotateTowardsPlayer();
                break;
            case ProgressionStates.CatchingUp1:

                Accelerate(1); Rotate();

                GoToLocation(player.transform.position);

                if (GetDistanceToCharacter(player) <= 5)
                {
                    Reassuring1();
                    StopTracking();
                    progressionStates = ProgressionStates.Reassuring1;
                }
                break;
            // Arriving at the lab point starts fumbling there. Detection here is gated by
            // remainInLab, so otherwise the player cannot trigger a chase during this walk.
            case ProgressionStates.GoingToLab:

                Accelerate(1); Rotate();

                if (!IsTracking)
                {
                    FumbleInLab();
                }

                if (remainInLab && (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player))))
                {
                    ChasePlayer();
                }
                break;
            case ProgressionStates.PatrollingInLab:

                Accelerate(1); Rotate();

                if (!IsTracking)
                {
                    FumbleInLab();
                }

                if (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }

                // Runs after the detection check. If both fire in one frame, PickUpPlayer resets
                // state to Idling and replaces ChasingInLab with PickingUpPlayer.
                if (!remainInLab && inLabTimer.HasTimerRunOut())
                {
                    PickUpPlayer();
                }

                break;

            case ProgressionStates.FumblingInLab:

                // Position and facing are forced to the fumbling point every frame while the
                // fumble timer (3 to 5) runs.
                transform.position = currentFumblingPoint.position;
                Rotate(currentFumblingPoint.forward);

                if (stateTimer.HasTimerRunOut())
                {
                    PatrolInLab();
                    progressionStates = ProgressionStates.PatrollingInLab;
                }

                if (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }

                if (!remainInLab && inLabTimer.HasTimerRunOut())
                {
                    PickUpPlayer();
                }

                break;

            // The catch: within 5 of the player she triggers the overwhelm sequence. Unlike
            // CatchIfChasing, she does not teleport the player.
            case ProgressionStates.ChasingInLab:

                if (GetDistanceToCharacter(player) <= 5)
                {
                    state = States.Idling;
                    visionCooldown.Reset();
                    ct.enabled = false;
                    progressionStates = ProgressionStates.Overwhelm_Lab;
                    animator.CrossFade("Overwhelm", 0.1f);
                    player.Overwhelm("AnneCatch");
                    Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme);
                    cb.PlayOneShot(overwhelm, 2);
                }

                break;

            case ProgressionStates.PickingUpPlayer:

                Accelerate(1); Rotate();

                GoToLocation(player.transform.position);

                if (GetDistanceToCharacter(player) <= 5)
                {
                    Encounter2();
                    StopTracking();
                    progressionStates = ProgressionStates.Encountering2;
                }

                // On this walk she only chases if the player is flagged off-limits. ChasePlayer
                // keeps PickingUpPlayer as the step, because that step is not one of the lab steps
                // it converts.
                if (player.isOffLimits && (IsCharacterVisible(player) || (player.IsMoving && (GetDistanceToCharacter(player) <= 10) && IsPlayerReachable(player))))
                {
                    ChasePlayer();
                }

                break;
            // Escort to the treatment room. Each frame the player is 15 or more away, annoyance
            // rises. At 1 she turns back (CatchingUp2); at 2 she chases.
            case ProgressionStates.GoingToTreatmentRoom:

                Accelerate(1); Rotate();

                if (GetDistanceToCharacter(player) >= 15)
                {
                    annoyanceLevel++;
                    cb.Stop();

                    if (annoyanceLevel == 1)
                    {
                        cb.PlayOneShot(comeBack);
                        animator.CrossFadeInFixedTime("Walk", 0.2f);
                        progressionStates = ProgressionStates.CatchingUp2;
                    }
                    else if (annoyanceLevel == 2)
                    {
                        cb.PlayOneShot(annoyed3);
                        ChasePlayer();
                        progressionStates = ProgressionStates.ChasingInLab;
                    }
                }


                // This arrival check runs after the distance check, so on a frame where both hold
                // it replaces any step just set above with Encountering3.
                if (!IsTracking)
                {
                    progressionStates = ProgressionStates.Encountering3;
                    Encounter3();
                }

                break;

            case ProgressionStates.CatchingUp2:

                Accelerate(1); Rotate();

                GoToLocation(player.transform.position);

                if (GetDistanceToCharacter(player) <= 5)
                {
                    Reassuring2();
                    StopTracking();
                    progressionStates = ProgressionStates.Reassuring2;
                }
                break;

            // Keeps her on the player's position, facing the opposite yaw. For example, a player
            // at 30 degrees gives her 210.
            case ProgressionStates.Overwhelm_Lab:

                transform.position = player.transform.position;
                transform.eulerAngles = new Vector3(0, player.transform.eulerAngles.y + 180, 0);


                break;

            case ProgressionStates.CatchingUp3:

                Accelerate(1); Rotate();

                GoToLocation(player.transform.position);

                if (GetDistanceToCharacter(player) <= 5)
                {
                    Reassuring3();
                    StopTracking();
                    progressionStates = ProgressionStates.Reassuring3;
                }
                break;
            // Waits for the player to sit before the briefing. Advance can also move this step to
            // Waiting2.
            case ProgressionStates.Encountering3:

                RotateTowardsPlayer();

                if (player.IsSitting())
                {
                    progressionStates = ProgressionStates.Briefing;
                    Briefing();
                }

                break;

            // Same wait as Encountering3, plus the walk-away annoyance rule. The seat check runs
            // last, so sitting wins in a shared frame.
            case ProgressionStates.Waiting2:

                RotateTowardsPlayer();

                if (GetDistanceToCharacter(player) >= 15)
                {
                    annoyanceLevel++;
                    cb.Stop();

                    if (annoyanceLevel == 1)
                    {
                        cb.PlayOneShot(comeBack);
                        animator.CrossFadeInFixedTime("Walk", 0.2f);
                        progressionStates = ProgressionStates.CatchingUp3;
                    }
                    else if (annoyanceLevel == 2)
                    {
                        cb.PlayOneShot(annoyed3);
                        ChasePlayer();
                        progressionStates = ProgressionStates.ChasingInLab;
                    }
                }

                if (player.IsSitting())
                {
                    progressionStates = ProgressionStates.Briefing;
                    Briefing();
                }

                break;

            case ProgressionStates.GoingToTreatmentFumble:

                Accelerate(1); Rotate();

                if (!IsTracking)
                {
                    FumbleInTreatmentRoom();
                }

                break;

            // After the 3 to 5 fumble she checks the generators. If any is off she asks to go and
            // check them. If all are on, or the list is empty (Any returns false), therapy starts.
            case ProgressionStates.TreatmentFumble:

                if (stateTimer.HasTimerRunOut())
                {

                    if (generators.Any(x => !x.isOn))
                    {
                        progressionStates = ProgressionStates.Questioning;
                        Question();
                    }
                    else
                    {
                        progressionStates = ProgressionStates.Ready;
                        Ready();
                    }
                }
                break;

            case ProgressionStates.GoingToWatch:

                Accelerate(1); Rotate();

                // She stops on arrival at the player's earlier position, or sooner once within 5
                // of the player.
                if (!IsTracking || GetDistanceToCharacter(player) <= 5)
                {
                    StopTracking();
                    progressionStates = ProgressionStates.Watching;
                    animator.CrossFadeInFixedTime("Idle", 0.2f);
                }

                break;

            case ProgressionStates.GoingToGenerator:

                Accelerate(1); Rotate();

                // Reaching the generator ends her sequence. Seats locked in Briefing are freed,
                // the keycard object appears, music stops, and Death queues the player's lines.
                if (!IsTracking)
                {
                    progressionStates = ProgressionStates.Dead;
                    PleasureTase();
                    animator.CrossFadeInFixedTime("Dead", 0.2f);
                    foreach (var seat in treatmentRoomSeats) { seat.locked = false; }
                    StartCoroutine(Death());
                    Manager.GetInstance<AmbienceManager>().StopMusic();
                    yellowKeycard.SetActive(true);
                }
                break;

            default:
                break;
        }

    }

    /// <summary>
    /// Moves a dialogue-holding step to its next step. Any step not listed is left unchanged.
    /// </summary>
    public override void Advance()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Encountering1:
            case ProgressionStates.Reassuring1:

                cb.Stop();
                PatrolInLab();
                progressionStates = ProgressionStates.GoingToLab;


                break;

            case ProgressionStates.Encountering2:

                cb.Stop();
                GoToTreatmentRoom();
                progressionStates = ProgressionStates.GoingToTreatmentRoom;

                break;
            case ProgressionStates.Reassuring2:

                cb.Stop();
                GoToTreatmentRoom();
                progressionStates = ProgressionStates.GoingToTreatmentRoom;

                break;

            // The door was already unlocked in Reassuring3(). The achievement unlock runs only on
            // this path.
            case ProgressionStates.Reassuring3:

                cb.Stop();
                secondaryTreatmentRoomDoor.Lock(false);
                GoToOtherTreatmentRoom();
                progressionStates = ProgressionStates.GoingToTreatmentRoom;
                ProgressionManager.UnlockAchievement("BUT_THIS_IS_WORSE");

                break;

            case ProgressionStates.Encountering3:

                cb.Stop();
                progressionStates = ProgressionStates.Waiting2;

                break;
            case ProgressionStates.Briefing:

                cb.Stop();
                progressionStates = ProgressionStates.GoingToTreatmentFumble;
                animator.CrossFadeInFixedTime("Walk", 0.2f);
                // Heads for whichever fumble position GoToClosestLocation picks. Arriving leads to
                // FumbleInTreatmentRoom.
                GoToClosestLocation(treatmentRoomFumblePositions);

                break;

            case ProgressionStates.Ready:

                cb.Stop();
                progressionStates = ProgressionStates.GoingToWatch;
                animator.CrossFadeInFixedTime("Walk", 0.2f);
                GoToLocation(player.transform.position);

                break;
            // Unlocks the generator door before walking there, and stops the fumbling sound
            // started in the treatment room.
            case ProgressionStates.Questioning:

                fumblingSource.Stop();
                cb.Stop();
                generatorDoor.locked = false;
                progressionStates = ProgressionStates.GoingToGenerator;
                animator.CrossFadeInFixedTime("Walk", 0.2f);
                GoToLocation(generatorPosition.position);
                break;
        }
    }

    /// <summary>
    /// Handles a cancelled dialogue by raising annoyance or starting a chase, depending on the
    /// step.
    /// </summary>
    public override void OnCancelDialoge()
    {
        switch (progressionStates)
        {
            // The first cancel always leads to a catch-up, whatever annoyance was before.
            case ProgressionStates.Encountering1:
                annoyanceLevel++;
                cb.Stop();
                cb.PlayOneShot(comeBack);
                animator.CrossFadeInFixedTime("Walk", 0.2f);
                progressionStates = ProgressionStates.CatchingUp1;
                break;
            case ProgressionStates.Encountering2:

                annoyanceLevel++;
                cb.Stop();

                if (annoyanceLevel == 1)
                {
                    cb.PlayOneShot(comeBack);
                    animator.CrossFadeInFixedTime("Walk", 0.2f);
                    progressionStates = ProgressionStates.CatchingUp2;
                }
                else if (annoyanceLevel == 2)
                {
                    cb.PlayOneShot(annoyed3);
                    ChasePlayer();
                    progressionStates = ProgressionStates.ChasingInLab;
                }
                break;

            case ProgressionStates.Encountering3:

                annoyanceLevel++;
                cb.Stop();

                if (annoyanceLevel == 1)
                {
                    cb.PlayOneShot(comeBack);
                    animator.CrossFadeInFixedTime("Walk", 0.2f);
                    progressionStates = ProgressionStates.CatchingUp3;
                }
                else if (annoyanceLevel == 2)
                {
                    cb.PlayOneShot(annoyed3);
                    ChasePlayer();
                    progressionStates = ProgressionStates.ChasingInLab;
                }
                break;

            // Cancelling an apology goes straight to a chase and does not count toward annoyance.
            case ProgressionStates.Reassuring1:
            case ProgressionStates.Reassuring2:
            case ProgressionStates.Reassuring3:
                cb.Stop();
                cb.PlayOneShot(annoyed3);
                ChasePlayer();
                progressionStates = ProgressionStates.ChasingInLab;
                break;
        }
    }

    /// <summary>
    /// Starts the chase layer with taser effects and chase music. Only the three lab steps are
    /// converted to ChasingInLab here, so callers from other steps set ChasingInLab themselves when
    /// they need the catch check.
    /// </summary>
    public void ChasePlayer()
    {
        cb.PlayOneShot(currentAnnoyed);
        state = States.Chasing;
        animator.CrossFadeInFixedTime("Approach", 0.2f);
        visionCooldown.Reset();

        leftTaser.Play();
        rightTaser.Play();
        cb.PlayOneShot(taserSFX.Get());
        ct.enabled = true;
        if (progressionStates == ProgressionStates.PatrollingInLab || progressionStates == ProgressionStates.FumblingInLab || progressionStates == ProgressionStates.GoingToLab)
        {
            progressionStates = ProgressionStates.ChasingInLab;
        }
        Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme);
        fumblingSource.Stop();
    }

    /// <summary>
    /// Every dialogue method follows the same pattern: restart the talk clip, go idle, then open
    /// the lines with this character as speaker.
    /// </summary>
    public void Encounter1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Ah, good day!",
        "I'm Nurse Anne, but you may call me Anne.",
        "You're here for your electric shock therapy, I presume?",
        "...?",
        "...of course you are!",
        "Please have a seat for just another moment, I'll be with you shortly!"
        });


    }

    public void Reassuring1()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "I'm sorry, I know I can be a bit impulsive.",
        "But there is really nothing to be afraid of!",
        "As I was about to say,",
        "Please be patient for just another moment, I'll be with you shortly!"
        });
    }

    public void Encounter2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Hello, again!",
        "I've prepared the session for you.",
        "Please, follow me to the treatment room!"
        });

        // Opens the path to the treatment room before the escort that Advance starts.
        foreach (var door in treatmentAreaDoors) { door.Lock(false); }
        primaryTreatmentRoomDoor.Lock(false);
    }

    public void Reassuring2()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Please come with me!",
        "The treatment room is right over there.",
        });
    }

    public void Encounter3()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Alright, please have a seat and we will start the procedure.",
        });
    }

    public void Reassuring3()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Pardon me.",
        "We could use the secondary treatment room if you'd like.",
        "This one is not exactly inviting, is it?",
        "Let's do that then.",
        });
        secondaryTreatmentRoomDoor.Lock(false);
    }

    /// <summary>
    /// Locks every treatment seat so the player stays seated. Only the GoingToGenerator ending
    /// unlocks them again.
    /// </summary>
    public void Briefing()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Excellent!",
        "Let's get going then.",
        });


        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
        Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme);
        foreach (var seat in treatmentRoomSeats) { seat.locked = true; }

    }

    /// <summary>
    /// Therapy starts at once, while the persistent "Ready?" line is still shown.
    /// </summary>
    public void Ready()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Ready?",
        });


        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
        StartTherapy();
    }

    public void Question()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();

        animator.CrossFadeInFixedTime("Idle", 0.2f);
        Manager.GetInstance<DialogueManager>().Talk(this, new string[]{
        "Hm...",
        "Something seems to be wrong with the generators.",
        "I'm sorry, I'm going to have to check this.",
        "Just wait here.",
        });


        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
    }

    /// <summary>
    /// Leaves Waiting0, so NUpdate starts counting the stateTimer set in NStart.
    /// </summary>
    public void WaitForEnter()
    {
        progressionStates = ProgressionStates.Waiting1;
    }

    public void EnterWaitingRoom()
    {
        cb.volume = 1;
        progressionStates = ProgressionStates.Entering1;
        animator.CrossFadeInFixedTime("Walk", 0.2f);
    }

    /// <summary>
    /// Starts a 3 to 5 fumble and turns ct off. PatrolInLab turns it back on for the next walk.
    /// </summary>
    public void FumbleInLab()
    {
        progressionStates = ProgressionStates.FumblingInLab;
        stateTimer = new Timer(UnityEngine.Random.Range(3f, 5f));
        animator.CrossFadeInFixedTime("Fumble", 0.2f);
        ct.enabled = false;

        fumblingSource.Play();
    }

    /// <summary>
    /// Same as FumbleInLab, but the step is TreatmentFumble and ct is left as it is.
    /// </summary>
    public void FumbleInTreatmentRoom()
    {
        progressionStates = ProgressionStates.TreatmentFumble;
        stateTimer = new Timer(UnityEngine.Random.Range(3f, 5f));
        animator.CrossFadeInFixedTime("Fumble", 0.2f);

        fumblingSource.Play();
    }

    /// <summary>
    /// Random.Range with ints excludes the upper bound. With 4 points the index is 0 to 3, so
    /// labPatrolPoints must not be empty.
    /// </summary>
    public void PatrolInLab()
    {
        animator.CrossFadeInFixedTime("Walk", 0.2f);
        patrolPoints = labPatrolPoints;
        currentFumblingPoint = patrolPoints[UnityEngine.Random.Range(0, patrolPoints.Length)];
        ct.enabled = true;
        GoToLocation(currentFumblingPoint.position);

        fumblingSource.Stop();
    }

    /// <summary>
    /// Opens the maintenance doors and sends her to keyPatrolPoint. Arriving there starts a fumble,
    /// because PatrollingInLab calls FumbleInLab when tracking ends.
    /// </summary>
    public void UnlockMaintainanceDoors()
    {
        foreach (var door in maintainanceDoors) { door.Lock(false); }

        animator.CrossFadeInFixedTime("Walk", 0.2f);
        currentFumblingPoint = keyPatrolPoint;
        ct.enabled = true;
        GoToLocation(currentFumblingPoint.position);

        fumblingSource.Stop();
        progressionStates = ProgressionStates.PatrollingInLab;
    }

    public void RemainInLab()
    {
        remainInLab = true;
    }

    /// <summary>
    /// No target is set here. The PickingUpPlayer step re-aims at the player every frame. Setting
    /// state to Idling ends any chase-layer behaviour.
    /// </summary>
    public void PickUpPlayer()
    {
        animator.CrossFadeInFixedTime("Walk", 0.2f);
        ct.enabled = true;
        fumblingSource.Stop();

        progressionStates = ProgressionStates.PickingUpPlayer;
        Manager.GetInstance<AmbienceManager>().StopMusic();

        state = States.Idling;
    }

    public void GoToTreatmentRoom()
    {
        animator.CrossFadeInFixedTime("Walk", 0.2f);
        ct.enabled = true;
        GoToLocation(treatmentRoomPosition.position);

        progressionStates = ProgressionStates.GoingToTreatmentRoom;
    }

    public void GoToOtherTreatmentRoom()
    {
        animator.CrossFadeInFixedTime("Walk", 0.2f);
        ct.enabled = true;
        GoToLocation(otherTreatmentRoomPosition.position);

        progressionStates = ProgressionStates.GoingToTreatmentRoom;
    }

    /// <summary>
    /// Acts only during a lab chase or the first meeting. She snaps onto the player, the player is
    /// turned 180 degrees in place, and the overwhelm animation, music and sounds play.
    /// </summary>
    public void CatchIfChasing()
    {
        if (progressionStates == ProgressionStates.ChasingInLab || progressionStates == ProgressionStates.Encountering1)
        {
            state = States.Idling;
            visionCooldown.Reset();
            ct.enabled = false;
            transform.position = player.transform.position;
            player.Teleport(player.transform.position, player.transform.eulerAngles.y + 180);
            progressionStates = ProgressionStates.Overwhelm_Lab;
            animator.CrossFade("Overwhelm", 0.1f);
            player.Overwhelm("AnneCatch");
            Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme);

            cb.PlayOneShot(overwhelm, 2);
            cb.PlayOneShot(annoyed3);
        }
    }

    /// <summary>
    /// Only the first two catch-up steps turn into a chase here. CatchingUp3 is ignored.
    /// </summary>
    public void Chase()
    {
        if (progressionStates == ProgressionStates.CatchingUp1 ||
            progressionStates == ProgressionStates.CatchingUp2)
        {
            ChasePlayer();
            progressionStates = ProgressionStates.ChasingInLab;
        }
    }

    public void StartTherapy()
    {
        StartCoroutine(Therapy());
    }

    /// <summary>
    /// Chase theme and therapy sound first. After 3.7 seconds the cursed theme, player tase effect
    /// and hand shake (frequency 100, intensity 20) start. After 10 more seconds, 13.7 in total,
    /// the scene moves to the sickroom over 0.5.
    /// </summary>
    private IEnumerator Therapy()
    {
        Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme);
        Manager.GetInstance<AmbienceManager>().PlayGlobalSFX(therapy, 2);

        yield return new WaitForSeconds(3.7f);

        Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme);
        playerTaseVFX.Play();
        player.handheldShakeFrequency = 100;
        player.handheldShakeIntensity = 20;

        yield return new WaitForSeconds(10);

        MapManager.Transition(toSickroom, 0.5f);


    }

    /// <summary>
    /// Waits 3 seconds after her death before the player's lines appear.
    /// </summary>
    private IEnumerator Death()
    {
        yield return new WaitForSeconds(3);
        Manager.GetInstance<DialogueManager>().TalkPlayer(new string[]
        {
            "What the hell just happened?",
            "I should check on her."
        }
        );
    }

    public void PlayerKeycardPickup()
    {

        Manager.GetInstance<DialogueManager>().TalkPlayer(new string[]
        {
            "That should get me through the security gate in the sickward!",
        }
        );
    }

    // Events
    public void DoorSlam()
    {
        cb.PlayOneShot(doorSlamSFX);
        doorSlamVFX.Play();
    }

    public void PleasureTase()
    {
        cb.PlayOneShot(taserSFX.Get(), 0.5f);
        cb.PlayOneShot(moans.Get(), 0.75f);
        bodySparksVFX.Play();
    }

    public void StartPlayerTase()
    {
        playerTaseVFX.Play();
    }

    /// <summary>
    /// Ends the scene by transitioning to the prison.
    /// </summary>
    public override void NextScene()
    {
        MapManager.Transition(toPrison, 0.5f);
    }

    protected override void COnTriggerEnter(Collider col)
    {
        // Only objects tagged "Door" that carry a Door component count. She opens unlocked, closed
        // doors from her own position and plays the kick animation. Locked or open doors are left
        // alone.
        if (col.gameObject.tag == "Door" && col.TryGetComponent<Door>(out Door doorComponent))
        {
            if (!doorComponent.locked && !doorComponent.IsOpen)
            {
                doorComponent.UseDoor(transform.position);
                animator.CrossFadeInFixedTime("Kick", 0.05f);
            }
        }
    }

    /// <summary>
    /// Order is significant: NUpdate treats every step declared before Encountering2 as one where a
    /// chase can be lost.
    /// </summary>
    public enum ProgressionStates
    {
        Waiting0,
        Waiting1,
        Entering1,
        Encountering1,
        CatchingUp1,
        Reassuring1,
        GoingToLab,
        PatrollingInLab,
        FumblingInLab,
        Overwhelm_Lab,
        ChasingInLab,
        PickingUpPlayer,
        Encountering2,
        GoingToTreatmentRoom,
        CatchingUp2,
        Reassuring2,
        Encountering3,
        Reassuring3,
        CatchingUp3,
        Waiting2,
        Briefing,
        GoingToTreatmentFumble,
        TreatmentFumble,
        Ready,
        GoingToWatch,
        Watching,
        Questioning,
        GoingToGenerator,
        Dead
    }

    /// <summary>
    /// Chase-layer behaviours. Idling has no case in NUpdate, so it leaves movement to the story
    /// step.
    /// </summary>
    public enum States
    {
        Idling,
        Patrolling,
        LookingAround,
        Chasing,
        CatchingUp
    }
}
