/*
 * Runs Chef Sauer with two state machines that NUpdate evaluates every frame. The state field
 * drives kitchen behaviour (patrolling, looking around, chasing, catching up), and
 * progressionStates drives story beats (rolling to the cafeteria, serving the table, heading back,
 * overwhelming the caught player). Movement uses the inherited GoToLocation, Accelerate and
 * Rotate, and IsTracking turning false counts as arrival. Emerge and Hide move him in and out of
 * the pot with matching sound and steam. Interacting adds the player's collected spices to
 * spicesInSoup, which BirthdayPatient compares with its recipe.
 */
using DevConsole;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChefSauer : NPC
{
    public enum States
    {
        Idling,
        Patrolling,
        LookingAround,
        Chasing,
        CatchingUp,
    }
    public States state;
    
    public enum ProgressionStates
    {
        Waiting1,
        RollingToCafeteria,
        Waiting2,
        GoingToServePoint,
        Serving,
        GoingBackToKitchen,
        ChasingAtTable,
        Overwhelming
    }
    public ProgressionStates progressionStates;

    //Wheels
    [Header("Wheels")]
    public Transform backWheels;
    public Transform frontWheels;

    //Locations
    [Header("Spawnpoints")]
    public Transform cafeteriaDestination;
    public Transform freezerSpawnpoint;

    //SFX
    [Header("SFX")]
    public AudioSource wheelsSFX;
    public AudioSource cookingSFX;
    public AudioClip cookingClosedSFX;
    public AudioClip cookingOpenSFX;
    public ParticleSystem steamClosedVFX;
    public ParticleSystem steamOpenVFX;
    public AudioClip emergeSFX;
    public AudioClip hideSFX;
    public AudioClip seasonSFX;
    public AudioClip runOverSFX;

    //Serving
    [Header("Serving")]
    public Transform[] servingPoints;
    int servingIndex = 0;
    public AudioClipCollectionObject placeSoupSFX;
    public GameObject soupInHand;

    //Voice
    [Header("Voice")]
    public AudioClipCollectionObject dontSeasonMeSFX;
    public AudioClipCollectionObject getOutSFX;
    public AudioClipCollectionObject serveSFX;
    public AudioClipCollectionObject screamSFX;
    public AudioClipCollectionObject screamInPotSFX;

    //Themes
    [Header("Themes")]
    public AudioClip hideTheme;
    public AudioClip chaseTheme;

    //Sitting Chasing
    public Seat playerChair;

    //Transitions
    [Header("Transitions")]
    public SceneTransitionObject toSickroom;

    /// <summary>
    /// How long a chase tolerates lost sight before switching to CatchingUp; it is reset whenever
    /// he sees the player.
    /// </summary>
    Timer visionCooldown = new Timer(2f);

    /// <summary>
    /// Starts true, so he begins hidden in the pot.
    /// </summary>
    bool isInPot = true;
    /// <summary>
    /// Gap until the next pot scream; it is replaced by a random 2 to 5 s timer after each scream.
    /// </summary>
    Timer voiceTimer = new Timer(2f);

    /// <summary>
    /// Grows with each seasoning; nothing in this class removes entries.
    /// </summary>
    public List<SpicePickup.SpiceType> spicesInSoup = new List<SpicePickup.SpiceType>();

    public override string Prompt => "Season the Fleischsuppe";
    /// <summary>
    /// Seasoning is offered only while the player carries at least one spice.
    /// </summary>
    public override bool CanInteract => SpicePickup.collectedSpices.Count > 0;

    protected override void NStart()
    {
    }

    protected override void NUpdate()
    {
        SimulateGravity();

        // Idling has no case here, so in that state only the progression switch below moves him.
        switch (state)
        {
            case States.Chasing:
                // The target is refreshed to the player's position every frame, so after sight is
                // lost CatchingUp keeps rolling toward the last point set.
                GoToLocation(player.transform.position);
                Accelerate(1f);
                Rotate();
                // Losing sight ends the chase only once the 2 s cooldown runs out without the
                // player being seen again.
                if (!IsCharacterVisible(player) && visionCooldown.HasTimerRunOut())
                {
                    state = States.CatchingUp;
                    wheelsSFX.Play();
                    visionCooldown.Reset();
                }
                else if (IsCharacterVisible(player))
                {
                    visionCooldown.Reset();
                }

                // Within 5 units the chase ends in a catch: his behaviour drops to Idling,
                // progression switches to Overwhelming and the player is overwhelmed.
                if (GetDistanceToCharacter(player) <= 5f)
                {
                    state = States.Idling;
                    visionCooldown.Reset();
                    ct.enabled = false;

                    progressionStates = ProgressionStates.Overwhelming;
                    animator.CrossFade("Overwhelm", 0.1f);
                    player.Overwhelm("SauerCatch");
                    cb.PlayOneShot(screamSFX.Get(), 2);
                    soupInHand.SetActive(false);
                }
                break;
            case States.CatchingUp:
                Accelerate(1f);
                Rotate();
                if (!IsTracking)
                {
                    state = States.LookingAround;
                    animator.CrossFade("Idle_02", 0.2f);
                    wheelsSFX.Stop();
                    stateTimer = new Timer(Random.Range(2f, 4f));
                    Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1);
                }
                // Detection rule used throughout: direct sight, or a walking or running player
                // within 10 units who is reachable.
                if (IsCharacterVisible(player) || (player.IsWalkingOrRunning && GetDistanceToCharacter(player) <= 10 && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }
                break;
            case States.LookingAround:
                // After the 2 to 4 s look, he heads to a patrol point and climbs back into the pot
                // if he was out.
                if (stateTimer.HasTimerRunOut())
                {
                    state = States.Patrolling;
                    wheelsSFX.Play();
                    GoToLocation(GetPatrolPointInRange().position);

                    if (!isInPot)
                    {
                        Hide();
                    }
                }
                if (IsCharacterVisible(player))
                {
                    ChasePlayer();
                }
                break;
            case States.Patrolling:
                Accelerate(0.7f);
                Rotate();

                // Screams only while inside the pot, at a rate limited by voiceTimer.
                if (isInPot)
                {
                    PlayScreamingInPot();
                }

                if (!IsTracking)
                {
                    state = States.LookingAround;
                    wheelsSFX.Stop();
                    stateTimer = new Timer(Random.Range(2f, 4f));
                }
                if (IsCharacterVisible(player) || (player.IsWalkingOrRunning && GetDistanceToCharacter(player) <= 10 && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                }
                break;
        }

        // Progression runs after the behaviour switch in the same frame, so both can steer him.
        switch (progressionStates)
        {
            case ProgressionStates.RollingToCafeteria:
                Accelerate(1f);
                Rotate();

                PlayScreamingInPot();

                // Reaching the cafeteria teleports him back to the freezer and parks him in
                // Waiting2.
                if (!IsTracking)
                {
                    WarpToFreezer();
                }

                break;

            case ProgressionStates.GoingToServePoint:
                Accelerate(1f);
                Rotate();
                if (!IsTracking)
                {
                    Serve();
                    progressionStates = ProgressionStates.Serving;
                }
                // Being noticed during a serving trip turns it into a chase and locks the player's
                // chair.
                if (IsCharacterVisible(player) || (player.IsWalkingOrRunning && GetDistanceToCharacter(player) <= 10 && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                    playerChair.locked = true;
                    progressionStates = ProgressionStates.ChasingAtTable;
                }
                break;

            case ProgressionStates.Serving:
                // Serve set stateTimer to 2 s. servingIndex grows only in PlaceSoup, so moving on
                // to the next point depends on PlaceSoup having run. With three points, indices 0
                // to 2 are served and then he heads back to the freezer.
                if (stateTimer.HasTimerRunOut())
                {
                    if (servingIndex < servingPoints.Length)
                    {
                        StartServing();
                    }
                    else
                    {
                        GoToLocation(freezerSpawnpoint.position);
                        progressionStates = ProgressionStates.GoingBackToKitchen;
                        wheelsSFX.Play();
                        Hide();
                    }
                }
                break;

            case ProgressionStates.GoingBackToKitchen:
                Accelerate(1f);
                Rotate();

                if (IsCharacterVisible(player) || (player.IsWalkingOrRunning && GetDistanceToCharacter(player) <= 10 && IsPlayerReachable(player)))
                {
                    ChasePlayer();
                    playerChair.locked = true;
                    progressionStates = ProgressionStates.ChasingAtTable;
                }
                break;
            case ProgressionStates.Overwhelming:
                // Pins him to the player every frame, with his yaw turned 180 degrees so he faces
                // them.
                transform.position = player.transform.position;
                transform.eulerAngles = new Vector3(0, player.transform.eulerAngles.y + 180, 0);
                break;
        }
    }

    void LateUpdate()
    {
        if (
            progressionStates == ProgressionStates.RollingToCafeteria ||
            progressionStates == ProgressionStates.GoingToServePoint ||
            progressionStates == ProgressionStates.GoingBackToKitchen ||
            progressionStates == ProgressionStates.ChasingAtTable ||
            state == States.CatchingUp ||
            state == States.Chasing ||
            state == States.Patrolling
        )
        {
            // The wheels spin while any moving state of either machine is active.
            RotateWheels(270);
        }
    }

    protected override void NInteract()
    {
        // Moves the whole spice stash into the soup and empties the static list, which also turns
        // CanInteract off until more spices are collected.
        spicesInSoup.AddRange(SpicePickup.collectedSpices);
        SpicePickup.collectedSpices.Clear();

        cb.PlayOneShot(seasonSFX);
        cb.PlayOneShot(dontSeasonMeSFX.Get(), 1.5f);
        // Seasoning forces him out of the pot and into a 2 to 4 s look-around before patrolling
        // resumes.
        Emerge();
        state = States.LookingAround;
        wheelsSFX.Stop();
        stateTimer = new Timer(Random.Range(2f, 4f));
    }

    public void ChasePlayer()
    {
        state = States.Chasing;
        // The reset gives the new chase the full 2 s before sight can be lost.
        visionCooldown.Reset();
        wheelsSFX.Play();
        cb.PlayOneShot(getOutSFX.Get(), 1.5f);

        // Emerge plays its own animation; if he is already out, he goes straight to Chase.
        if (isInPot)
        {
            Emerge();
        }
        else
        {
            animator.CrossFade("Chase", 0.2f);
        }
        Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme, 1f);
    }

    public void Emerge()
    {
        isInPot = false;
        animator.CrossFade("Emerge", 0.2f);
        // The cooking loop clip is swapped rather than layered, so only one of the open and closed
        // sounds plays.
        cookingSFX.clip = cookingOpenSFX;
        cookingSFX.Play();
        steamClosedVFX.Stop();
        steamOpenVFX.Play();
        cb.PlayOneShot(emergeSFX);
    }

    public void Hide()
    {
        isInPot = true;
        animator.CrossFade("Hide", 0.2f);
        cookingSFX.clip = cookingClosedSFX;
        cookingSFX.Play();
        steamOpenVFX.Stop();
        steamClosedVFX.Play();
        cb.PlayOneShot(hideSFX);
    }

    public void RollToCafeteria()
    {
        GoToLocation(cafeteriaDestination.position);
        progressionStates = ProgressionStates.RollingToCafeteria;
        wheelsSFX.Play();

        // Returns at once; rolling continues in NUpdate, and the coroutine adds a delayed player
        // remark after 3 s.
        StartCoroutine(InternalRollToCafeteria());
    }

    IEnumerator InternalRollToCafeteria()
    {
        yield return new WaitForSeconds(3);
        Manager.GetInstance<DialogueManager>().TalkPlayer("What the fuck?");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
    }

    /// <summary>
    /// Also callable from the dev console.
    /// </summary>
    [Binding("WarpToFreezer")]
    public void WarpToFreezer()
    {
        // Clears the movement target before teleporting and parking in Waiting2.
        StopTracking();
        Teleport(freezerSpawnpoint.position);
        wheelsSFX.Stop();

        progressionStates = ProgressionStates.Waiting2;
    }

    public void StartPatrolling()
    {
        Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1);

        state = States.Patrolling;
        wheelsSFX.Play();
        GoToLocation(GetPatrolPointInRange().position);
    }

    public void PlayerQuestionPots()
    {
        Manager.GetInstance<DialogueManager>().TalkPlayer("Why does this kitchen not have any pots or pans?");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
    }

    public void StartServing()
    {
        // Drops his behaviour to Idling so that only the progression switch moves him while he
        // serves.
        state = States.Idling;
        Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1);
        // servingIndex picks the point and must be below servingPoints.Length.
        GoToLocation(servingPoints[servingIndex].position);
        progressionStates = ProgressionStates.GoingToServePoint;
        wheelsSFX.Play();

        if (isInPot)
        {
            Emerge();
        }
        else
        {
            animator.CrossFade("Chase", 0.2f);
        }
    }

    public void Serve()
    {
        animator.CrossFade("Serve", 0.2f, 0, 0);
        soupInHand.SetActive(true);
        wheelsSFX.Stop();

        cb.PlayOneShot(serveSFX.Get());

        // Snaps him to the serving point's exact position and yaw.
        Teleport(servingPoints[servingIndex].position, servingPoints[servingIndex].eulerAngles.y);

        stateTimer = new Timer(2);
    }

    public void PlaceSoup()
    {
        // Shows the soup as the point's first child, then advances servingIndex; this is the only
        // place it grows.
        servingPoints[servingIndex++].GetChild(0).gameObject.SetActive(true);
        cb.PlayOneShot(placeSoupSFX.Get(), 1.5f);
        soupInHand.SetActive(false);
    }

    public void RotateWheels(float speed = 90)
    {
        backWheels.Rotate(Vector3.up, Time.deltaTime * -speed, Space.Self);
        // The front wheels turn four times faster. At speed 270, the back wheels turn 270 degrees
        // and the front wheels 1080 degrees per second, in the negative direction.
        frontWheels.Rotate(Vector3.up, Time.deltaTime * -speed * 4, Space.Self);
    }

    void PlayScreamingInPot()
    {
        if (voiceTimer.HasTimerRunOut())
        {
            cb.PlayOneShot(screamInPotSFX.Get());
            voiceTimer = new Timer(Random.Range(2f, 5f));
        }
    }

    public void Blackscreen()
    {
        // Cuts to black and silences music and ambience before the run-over sound plays.
        MapManager.Blackscreen();
        Manager.GetInstance<AmbienceManager>().StopMusic();
        Manager.GetInstance<AmbienceManager>().StopAmbience();
        cb.PlayOneShot(runOverSFX, 1.5f);
    }

    public override void NextScene()
    {
        MapManager.TransitionInstantly(toSickroom);
    }

    protected override void COnTriggerEnter(Collider col)
    {
        Door d;
        // Opens only unlocked, closed doors, and passes his position to UseDoor.
        if (col.gameObject.tag == "Door" && col.TryGetComponent<Door>(out d) && !d.locked && !d.IsOpen)
        {
            d.UseDoor(transform.position);
        }
    }
}
