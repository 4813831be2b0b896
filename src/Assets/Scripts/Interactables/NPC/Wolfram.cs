/*
 * Runs a scripted staff NPC through two state machines that work side by side. The movement state
 * handles patrolling, looking around and chasing. The progression state moves the story from the
 * first talk, through a chase or the report walk, to one of three capture endings. Player
 * interaction opens the dialogue methods, and Advance or OnCancelDialoge then decide whether the
 * story moves on calmly or turns into a chase. NUpdate runs the movement switch before the
 * progression switch, so a progression catch check can override movement set in the same update.
 * NextScene picks the follow-up scene from whichever overwhelm step was reached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

public class Wolfram : NPC
{
	/// <summary>
	/// In Chasing this timer is reset on every update while the player is visible. The NPC
	/// therefore only drops to CatchingUp after the player has stayed hidden for the whole 2-length
	/// cooldown.
	/// </summary>
	Timer visionCooldown = new Timer(2);
	/// <summary>
	/// Paces shouts during HuntingPlayer. After each shout it is rebuilt with a random length
	/// between 3.5 and 6, so the shouts come at irregular intervals.
	/// </summary>
	Timer shoutingTimer = new Timer(2);
	/// <summary>
	/// Movement mode read by the first switch in NUpdate. Idling has no case there, so setting it
	/// stops all movement handling while the progression switch keeps running.
	/// </summary>
	public enum States { Idling, Patrolling, LookingAround, Chasing, CatchingUp }
    public States state;
    /// <summary>
    /// Story step. CanInteract is true only for the WaitingN values; the other values mark a
    /// running dialogue, a chase, the report walk or one of three overwhelm endings.
    /// </summary>
    public enum ProgressionStates
    {
        // Encounter
        Waiting1, Encountering1, Reassuring1,
        // Go to locker room
        Waiting2,
        // Changing rooms
        Waiting3, Encountering2,
        // Chase
        CatchingUp1, Warning1, CatchingUp2,
        // Inside
        Waiting4, Reassuring2, GoingToReport,
        // Report
        Reporting,
        // First Overwhelm
        Overwhelm_Detention,
        // Hunt
        HuntingPlayer,
        // Second overwhelm
        Overwhelm_Shower,
        Overwhelm_NoShower
    }
    /// <summary>
    /// Starting at Waiting1 makes Encounter1 the first thing NInteract can trigger.
    /// </summary>
    public ProgressionStates progressionStates = ProgressionStates.Waiting1;
    /// <summary>
    /// hasSentPatientsOff stops the patients from being sent to the showers twice and picks the
    /// Warn1 dialogue variant. playerHasTakenShower picks the shout pool and the capture ending
    /// during the hunt.
    /// </summary>
    bool hasGoneToReport, hasSentPatientsOff, playerHasTakenShower;
    [Space]
    public Door[] changingRoomDoors;
    public Door[] changingRoomExitDoors;
    public bool playerHasChanged;
    [Header("Dialogue")]
    public AudioClip talk;
    public GameObject syringe;
    public AudioClip overwhelm;
    public GameObject lockerDialogueTriggers;
    public GameObject clipboard;
    [Header("Voice")]
	public AudioClip annoyed1, annoyed2, catchPlayer;
    public AudioClipCollectionObject shoutNoShower, shoutShower;
    [Header("Patients")]
    public PatientSwimmer[] patients;
    public Transform firstMeetingPosition;
    public Door reportRoomDoor;
    public Transform reportPosition;
    [Header("Warping")]
    public PlayableDirector warpDirector;
    public AudioClip quietAmbience;
    public Door poolHallDoor;
    [Header("Theme")]
    public AudioClip tensionTheme, hideTheme, chaseTheme, cursedTheme;
    AmbienceManager ambienceManager;

    public override string Prompt => "Talk";
    /// <summary>
    /// Restricting talk to the waiting steps stops the player from restarting a conversation
    /// mid-dialogue or during a chase.
    /// </summary>
    public override bool CanInteract => progressionStates == ProgressionStates.Waiting1 || progressionStates == ProgressionStates.Waiting2
        || progressionStates == ProgressionStates.Waiting3 || progressionStates == ProgressionStates.Waiting4;
    protected override void NStart()
    {
        // Cached for WarpComplete; the other methods look the manager up on each call.
        ambienceManager = Manager.GetInstance<AmbienceManager>();
    }

    /// <summary>
    /// Switches to the talking pose with the clipboard and starts the first conversation. The
    /// Encountering1 step set here lets Advance unlock the changing room, or lets OnCancelDialoge
    /// send the story back to Waiting1.
    /// </summary>
    public void Encounter1()
    {
        animator.CrossFade("Idle_02", 0.2f);
        clipboard.SetActive(true);
        progressionStates = ProgressionStates.Encountering1;
        // Stopping first makes the talk clip restart from its beginning even if it is already
        // playing.
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this, 
            "Good day!", 
            "How are we feeling?",
            "Here for our aqua therapy session?",
            "...",
            "You're a bit late then, aren't you?",
            "No, don't worry about it too much.",
            "Let's see... oh, you're not on my list...",
            "Hm, technically I cannot let you participate",
            "but Astrid isn't here today... don't actually know why...",
            "Anyhow, she's usually really strict about this but I don't mind.",
            "Good! Get undressed then and meet me and the others in the back."
            );
    }
    /// <summary>
    /// Repeat prompt for Waiting2. Both finishing and cancelling it return to Waiting2, so it can
    /// be replayed any number of times.
    /// </summary>
    public void Reassure1()
    {
        progressionStates = ProgressionStates.Reassuring1;
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
            "Hm?",
            "What are you waiting for?",
            "You wanna participate now or not?"
            );
    }
    /// <summary>
    /// Group briefing at the meeting point set up by TriggerFirstMeeting. Advance sends the
    /// patients to the showers and opens Waiting4; cancelling instead starts the CatchingUp1 chase.
    /// </summary>
    public void Encounter2()
    {
        progressionStates = ProgressionStates.Encountering2;
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
            "Alright, welcome to today's aqua therapy session, everybody!",
            "Before we can get started I'd like to ask you all to <color=#FF2F2F>take a shower</color>.",
            "<color=#FF2F2F>It's absolutely crucial!</color>",
            "The showers are in the next room.",
            "Meet me at the main pool once you're properly cleaned!"
            );
    }

    /// <summary>
    /// Advance sends the NPC to report via GoToReport; cancelling starts the CatchingUp1 chase,
    /// just as it does for Encounter2.
    /// </summary>
    public void Reassure2()
    {
        progressionStates = ProgressionStates.Reassuring2;
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
            "What?",
            "You should take a shower too!",
            "Now, if you would excuse me...",
            "...I need to report today's attendance.",
            "Just follow the others and meet me back at the main pool."
            );
    }

    /// <summary>
    /// Reached when the NPC gets within 5 of the player during CatchingUp1. Finishing it leads to
    /// the report walk; cancelling starts CatchingUp2, whose catch ends in detention.
    /// </summary>
    public void Warn1()
    {
        animator.CrossFade("Idle_01", 0.2f);
        // Silences the chase theme that ChasePlayer started, since this chase ends in a talk.
        Manager.GetInstance<AmbienceManager>().StopMusic();
        progressionStates = ProgressionStates.Warning1;
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        // The extra line addressed to the others is only spoken when they have not been sent off
        // yet. That is the case when Encounter2 was cancelled before Advance could send them.
        if(!hasSentPatientsOff)
            Manager.GetInstance<DialogueManager>().Talk(this,
            "What do you think you're doing?",
            "You want to participate or not?",
            "Come on, quit this nonsense and <color=#FF2F2F>take a shower</color>!",
            "Same goes for the others, let's go!"
            );
        else
            Manager.GetInstance<DialogueManager>().Talk(this,
            "What do you think you're doing?",
            "You want to participate or not?",
            "Come on, quit this nonsense and <color=#FF2F2F>take a shower</color>!"
            );
    }

    protected override void NUpdate()
    {
        switch (state)
        {
            // Retargets the player's current position on every update and accelerates at 2.5,
            // faster than the 1 used for patrolling.
            case States.Chasing:
                GoToLocation(player.transform.position);
                Accelerate(2.5f);
                Rotate();
                // When the player is hidden but the cooldown is still running, nothing changes.
                // The next update that sees the player resets the cooldown again.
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
            // Keeps moving toward the last target set in Chasing without updating it. Once
            // tracking ends, the NPC falls back to LookingAround with a random 2 to 4 wait and the
            // hide theme.
            case States.CatchingUp:
                Accelerate(2.5f);
                Rotate();
                if (!IsTracking)
                {
                    animator.CrossFade("Idle_01", 0.2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(Random.Range(2f, 4f));
                    Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1f);
                }
                // Reacquires the player by sight, or by hearing when a moving player is within 10
                // and IsPlayerReachable passes. This check runs after the tracking check, so it
                // can override the LookingAround switch made in the same update.
                if ((IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))))
                {
                    cb.PlayOneShot(annoyed1);
                    ChasePlayer();
                }
                break;
            case States.LookingAround:
                //Idle around
                if (stateTimer.HasTimerRunOut())
                {
                    state = States.Patrolling;
                    GoToLocation(GetPatrolPointInRange().position);
                    animator.CrossFade("Walk", 0.2f);
                }
                if ((IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))))
                {
                    cb.PlayOneShot(annoyed1);
                    ChasePlayer();
                }
                break;
            case States.Patrolling:
                //Follow a random path
                Accelerate(1f);
                Rotate();
                // Arriving, or otherwise losing the track, starts a new LookingAround pause, so
                // searching alternates between walking and waiting.
                if (!IsTracking)
                {
                    animator.CrossFade("Idle_01", 0.2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(Random.Range(2f, 4f));
                }
                if ((IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))))
                {
                    cb.PlayOneShot(annoyed1);
                    ChasePlayer();
                }
                break;
        }
        // Runs after the movement switch. Its catch checks can therefore set Idling over a chase
        // state chosen a moment earlier.
        switch(progressionStates)
        {
            // Walks to reportPosition and switches to Reporting once tracking ends. No method in
            // this class leaves Reporting except WarpComplete.
            case ProgressionStates.GoingToReport:
                Accelerate(1f);
                Rotate();
                if (!IsTracking)
                {
                    animator.CrossFade("Idle_01", 0.2f);
                    progressionStates = ProgressionStates.Reporting;
                }
                break;
            case ProgressionStates.CatchingUp1:
                // In the first chase, getting within 5 stops movement and gives the warning
                // instead of a capture.
                if (GetDistanceToCharacter(player) <= 5f)
                {
                    state = States.Idling;
                    Warn1();
                }
                break;
            // The second chase ends in capture: the NPC stops, plays the overwhelm sequence and
            // sets the detention ending that NextScene reads.
            case ProgressionStates.CatchingUp2:
                if (GetDistanceToCharacter(player) <= 5f)
                {
                    state = States.Idling;
                    visionCooldown.Reset();
                    ct.enabled = false;
                    progressionStates = ProgressionStates.Overwhelm_Detention;
                    animator.CrossFade("Overwhelm", 0.1f);
                    player.Overwhelm("WolframCatch");
                    Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme, 1f);
                    cb.PlayOneShot(overwhelm, 2f);
                    syringe.SetActive(true);
                    cb.PlayOneShot(catchPlayer);
                }
                break;
            // The hunt after the warp, with the movement state taking the NPC between patrolling,
            // looking around and chasing.
            case ProgressionStates.HuntingPlayer:
                // Shouts only while searching, not while chasing. The shout pool depends on
                // whether OnPlayerTakeShower was called.
                if(state == States.Patrolling || state == States.LookingAround)
                {
                    if(shoutingTimer.HasTimerRunOut())
                    {
                        if (playerHasTakenShower)
                            cb.PlayOneShot(shoutShower.Get());
                        else
                            cb.PlayOneShot(shoutNoShower.Get());
                        shoutingTimer = new Timer(Random.Range(3.5f, 6f));
                    }
                }
                // Any approach within 5 catches the player, even when not chasing. For example, a
                // patrol route that passes next to a hiding player still ends the hunt.
                if (GetDistanceToCharacter(player) <= 5f)
                {
                    state = States.Idling;
                    visionCooldown.Reset();
                    ct.enabled = false;
                    if(playerHasTakenShower)
                        progressionStates = ProgressionStates.Overwhelm_Shower;
                    else
                        progressionStates = ProgressionStates.Overwhelm_NoShower;
                    animator.CrossFade("Overwhelm", 0.1f);
                    player.Overwhelm("WolframCatch");
                    Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme, 1f);
                    cb.PlayOneShot(overwhelm, 2f);
                    syringe.SetActive(true);
                    cb.PlayOneShot(catchPlayer);
                }
                break;
            // During the overwhelm the NPC is pinned to the player's position and yaw on every
            // update, which keeps the two animations aligned.
            case ProgressionStates.Overwhelm_Detention:
            case ProgressionStates.Overwhelm_Shower:
            case ProgressionStates.Overwhelm_NoShower:
                transform.position = player.transform.position;
                transform.eulerAngles = new Vector3(0f, player.transform.eulerAngles.y, 0f);
                break;
        }
    }
    protected override void NInteract()
    {
        // The Encountering1 and Reassuring1 cases do nothing. Steps with no case, such as a chase,
        // are ignored as well.
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Encountering1:
            case ProgressionStates.Reassuring1:
                break;
            case ProgressionStates.Waiting2:
                Reassure1();
                break;
            case ProgressionStates.Waiting3:
                Encounter2();
                break;
            case ProgressionStates.Waiting4:
                Reassure2();
                break;
        }
    }
    public override void Advance()
    {
        switch(progressionStates)
        {
            // Completing the first talk puts the clipboard away and makes the changing-room doors
            // usable, which opens the way to the locker room.
            case ProgressionStates.Encountering1:
                cb.Stop();
                animator.CrossFade("Idle_01", 0.2f);
                clipboard.SetActive(false);
                progressionStates = ProgressionStates.Waiting2;
                foreach (Door d in changingRoomDoors)
                    d.isInteractable = true;
                break;
            case ProgressionStates.Reassuring1:
                cb.Stop();
                progressionStates = ProgressionStates.Waiting2;
                break;
            // The patients are sent off here. The flag then keeps GoToReport from sending them a
            // second time.
            case ProgressionStates.Encountering2:
                //Send patients off to take a shower
                cb.Stop();
                foreach (PatientSwimmer p in patients)
                    p.GoToShower();
                hasSentPatientsOff = true;
                progressionStates = ProgressionStates.Waiting4;
                break;
            // Both steps end in the report walk. GoToReport sends the patients off if
            // Encountering2 never got the chance.
            case ProgressionStates.Warning1:
            case ProgressionStates.Reassuring2:
                cb.Stop();
                GoToReport();
                break;
        }
    }

    public override void OnCancelDialoge()
    {
        // Cancelling the first talk resets to Waiting1 so it can be restarted. Cancelling a later
        // talk is treated as refusal and starts a chase, and the step set here decides how that
        // chase ends.
        switch (progressionStates)
        {
            case ProgressionStates.Encountering1:
                cb.Stop();
                animator.CrossFade("Idle_01", 0.2f);
                progressionStates = ProgressionStates.Waiting1;
                break;
            case ProgressionStates.Reassuring1:
                cb.Stop();
                progressionStates = ProgressionStates.Waiting2;
                break;
            case ProgressionStates.Encountering2:
            case ProgressionStates.Reassuring2:
                cb.Stop();
                progressionStates = ProgressionStates.CatchingUp1;
                cb.PlayOneShot(annoyed1);
                ChasePlayer();
                break;
            // Refusing the warning leads to the capture chase, with the second annoyed line.
            case ProgressionStates.Warning1:
                cb.Stop();
                progressionStates = ProgressionStates.CatchingUp2;
                cb.PlayOneShot(annoyed2);
                ChasePlayer();
                break;
        }
    }
    /// <summary>
    /// Used by every chase start. Resetting visionCooldown gives a full grace period before the
    /// chase can fall back to CatchingUp.
    /// </summary>
    public void ChasePlayer()
    {
        state = States.Chasing;
        animator.CrossFade("Run", 0.2f);
        visionCooldown.Reset();
        Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme, 1f);
    }

    /// <summary>
    /// Acts only during the report walk and ignores every other step. It goes straight to
    /// CatchingUp2, the capture chase, skipping the warning.
    /// </summary>
    public void CatchPlayerFromReport()
    {
        if (progressionStates == ProgressionStates.GoingToReport)
        {
            //Catch the player from the report.
            cb.Stop();
            progressionStates = ProgressionStates.CatchingUp2;
            ChasePlayer();
        }
    }

    /// <summary>
    /// Each flag makes its step run only once, so calling this again after a cancel or warning does
    /// not send the patients off a second time.
    /// </summary>
    public void GoToReport()
    {
        if(!hasGoneToReport)
        {
            //Check whether we're here for the first or second time.
            hasGoneToReport = true;
        }
        if(!hasSentPatientsOff)
        {
            //Send patients off to take a shower
            foreach (PatientSwimmer p in patients)
                p.GoToShower();
            hasSentPatientsOff = true;
        }
        
        // The walk starts in a coroutine so the door can be unlocked a second before the NPC
        // moves.
        StartCoroutine(InternalGoToReport());
    }

    IEnumerator InternalGoToReport()
    {
        // The progression step stays unchanged during the one-second wait that follows.
        reportRoomDoor.Lock(false);
        yield return new WaitForSeconds(1f);
        progressionStates = ProgressionStates.GoingToReport;
        animator.CrossFade("Walk", 0.2f);
        GoToLocation(reportPosition.position);
        yield break;
    }

    /// <summary>
    /// Lets the player leave the changing room and turns off the locker dialogue triggers.
    /// </summary>
    public void OpenChanginRoomExitDoors()
    {
        foreach (Door d in changingRoomExitDoors)
            d.isInteractable = true;
        lockerDialogueTriggers.SetActive(false);
    }

    /// <summary>
    /// Places the NPC at the meeting point and opens Waiting3, which is what makes Encounter2
    /// reachable from NInteract.
    /// </summary>
    public void TriggerFirstMeeting()
    {
        Teleport(firstMeetingPosition.position, firstMeetingPosition.eulerAngles.y);
        progressionStates = ProgressionStates.Waiting3;
    }

    //Warp sequence

    public void Warp()
    {
        //Timeline sequence.
        warpDirector.Play();
        //Also close the door.
        poolHallDoor.Close();
    }

    /// <summary>
    /// Ends the warp: it removes the patients, starts the quiet ambience and tension theme, and
    /// begins the hunt in LookingAround.
    /// </summary>
    public void WarpComplete()
    {
        //Destroy swimmers
        foreach (PatientSwimmer patient in patients)
            Destroy(patient.gameObject);
        ambienceManager.PlayAmbience(quietAmbience);
        ambienceManager.PlayMusic(tensionTheme, 1f);
        animator.CrossFade("Run", 0.2f);
        progressionStates = ProgressionStates.HuntingPlayer;
        state = States.LookingAround;
    }

    public void WarpPlayerMonologue()
    {
        Manager.GetInstance<DialogueManager>().TalkPlayer("What... was that?", "Something feels different...", "Where is everybody?");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
    }

    public void OnPlayerTakeShower()
    {
        // Read when shouting during the hunt and when choosing the capture ending.
        playerHasTakenShower = true;
    }

    /// <summary>
    /// Only the three overwhelm endings map to a scene; every other step does nothing here.
    /// </summary>
    public override void NextScene()
    {
        switch(progressionStates)
        {
            case ProgressionStates.Overwhelm_Detention:
                MapManager.Load("PrisonBlock", true, 0.5f);
                MapManager.SetPreviousScene();
                break;
            case ProgressionStates.Overwhelm_NoShower:
                MapManager.Load("Bathhouse_Cleaner", true, 0.5f);
                MapManager.SetPreviousScene();
                break;
            case ProgressionStates.Overwhelm_Shower:
                MapManager.Load("Bathhouse_Shower", true, 0.5f);
                MapManager.SetPreviousScene();
                break;
        }
    }

    /// <summary>
    /// Clears locked before opening, so locked doors never stop this NPC. WolframCleaner, by
    /// contrast, stops at locked doors.
    /// </summary>
    protected override void COnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "Door")
        {
            if (col.TryGetComponent(out Door d))
            {
                //Open door
                d.locked = false;
                if (!d.IsOpen)
                    d.UseDoor(transform.position);
            }
        }
    }
}
