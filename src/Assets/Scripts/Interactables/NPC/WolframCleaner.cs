/*
 * Runs a hunting cleaner NPC with a single movement state machine that searches, chases and
 * catches the player on contact. Scripted hooks start or redirect its search, move it to another
 * spawn point and play the player's reactions. Searching and chasing share one sound timer, and
 * ChasePlayer resets it on each new chase. Slip is the only way to stop the NPC: it leaves the
 * loop in Dead, which has no movement case, and reveals the exit key.
 */
using System.Collections;
using UnityEngine;

public class WolframCleaner : NPC
{
    Timer visionCooldown = new Timer(2);
    /// <summary>
    /// Shared by the searching and chasing sounds, so changing mode carries over the remaining
    /// wait.
    /// </summary>
    Timer searchingSFXTimer = new Timer(1);

    /// <summary>
    /// Idling and Dead have no case in NUpdate, so either state halts all movement.
    /// </summary>
    public enum States { Idling, Patrolling, LookingAround, Chasing, CatchingUp, Dead, Overwhelming }
    public States state = States.LookingAround;

    //Sound
    public AudioClipCollectionObject searchingSFX, chasingSFX;
    public AudioClip deathSFX, laughSFX;
    public AudioClipCollectionObject brushSFX;
    //Theme
    public AudioClip hideTheme, chaseTheme;
    public Transform otherSpawnpoint;
    public GameObject exitKey;
	bool playerHasSeen, playerHasTestedShowers;

    protected override void NStart()
    {
        // Gives the first LookingAround spell a wait of 1 before the first patrol starts.
        stateTimer = new Timer(1);
    }

    protected override void NUpdate()
    {
        // Runs before the state switch, so gravity also applies while the NPC is dead or
        // overwhelming.
        SimulateGravity();
        //Movement
        switch(state)
        {
            case States.Chasing:
                GoToLocation(player.transform.position);
                Accelerate(2.3f);
                Rotate();
                PlayChasingSFX();
                if (!IsCharacterVisible(player) && visionCooldown.HasTimerRunOut())
                {
                    state = States.CatchingUp;
                    visionCooldown.Reset();
                }
                else if (IsCharacterVisible(player))
                {
                    visionCooldown.Reset();
                }
                // The catch check exists only inside Chasing, so this NPC grabs the player only
                // during an active chase.
                if(GetDistanceToCharacter(player) <= 5f)
                {
                    visionCooldown.Reset();
                    ct.enabled = false;
                    state = States.Overwhelming;
                    // ChasePlayer raised the animator speed to 2.3; resetting it keeps the
                    // overwhelm animation at normal speed.
                    animator.speed = 1f;
                    animator.CrossFade("Overwhelm", 0.1f);
                    player.Overwhelm("CleanerCatch");
                    cb.Stop();
                    cb.PlayOneShot(laughSFX, 1.5f);
                }
                break;
            case States.CatchingUp:
                Accelerate(2.3f);
                Rotate();
                PlayChasingSFX();
                // Losing the track also restores the normal animator speed set during the chase.
                if (!IsTracking)
                {
                    animator.CrossFade("Idle", 0.2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(Random.Range(2f, 4f));
                    animator.speed = 1f;
                    Manager.GetInstance<AmbienceManager>().PlayMusic(hideTheme, 1f);
                }
                // Reacquires the player by sight, or by hearing when a moving player is within 10
                // and reachable.
                if ((IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))))
                {
                    ChasePlayer();
                }
                break;
            case States.LookingAround:
                //Idle around
                PlaySearchingSFX();
                if (stateTimer.HasTimerRunOut())
                {
                    state = States.Patrolling;
                    GoToLocation(GetPatrolPointInRange().position);
                    animator.CrossFade("Walk", 0.2f);
                }
                if ((IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))))
                {
                    ChasePlayer();
                }
                break;
            case States.Patrolling:
                //Follow a random path
                Accelerate(1f);
                Rotate();
                PlaySearchingSFX();
                if (!IsTracking)
                {
                    animator.CrossFade("Idle", 0.2f);
                    state = States.LookingAround;
                    stateTimer = new Timer(Random.Range(2f, 4f));
                }
                if ((IsCharacterVisible(player) || (player.IsMoving && GetDistanceToCharacter(player) <= 10f && IsPlayerReachable(player))))
                {
                    ChasePlayer();
                }
                break;
            case States.Overwhelming:
                transform.position = player.transform.position;
                // The added 180 degrees turns the NPC to face against the player's heading while
                // it is pinned to them.
                transform.eulerAngles = new Vector3(0f, player.transform.eulerAngles.y + 180f, 0f);
                break;
        }
    }

    void PlaySearchingSFX()
    {
        // After each call, the next searching sound waits a random 3 to 5.
        if(searchingSFXTimer.HasTimerRunOut())
        {
            cb.PlayOneShot(searchingSFX.Get(), 1.5f);
            searchingSFXTimer = new Timer(Random.Range(3f, 5f));
        }
    }

    void PlayChasingSFX()
    {
        // Slow Perlin drift keeps the pitch at about 1 to 1.1; for example, a noise of 0.5 gives
        // 1.05. Nothing resets the pitch here, so it keeps its last value after the chase.
        cb.pitch = 1f + Mathf.PerlinNoise(Time.timeSinceLevelLoad * 0.1f, 0.5f) * 0.1f;
        if (searchingSFXTimer.HasTimerRunOut())
        {
            cb.PlayOneShot(chasingSFX.Get(), 1.5f);
            searchingSFXTimer = new Timer(Random.Range(4f, 6f));
        }
    }

    public void ChasePlayer()
    {
        // Plays a chase sound at once and pushes the shared timer back 4 to 6, so PlayChasingSFX
        // does not repeat it straight away.
        cb.PlayOneShot(chasingSFX.Get(), 1.5f);
        searchingSFXTimer = new Timer(Random.Range(4f, 6f));
        state = States.Chasing;
        animator.speed = 2.3f;
        animator.CrossFade("Walk", 0.2f);
        visionCooldown.Reset();
        Manager.GetInstance<AmbienceManager>().PlayMusic(chaseTheme, 1f);
        // Once set, this changes the soap line to the one about making him slip.
        playerHasSeen = true;
    }

    //Scripted events
    public void Trigger()
    {
        // Targets where the player is at the time of the call; the patrol does not follow the
        // player afterwards.
        state = States.Patrolling;
        GoToLocation(player.transform.position);
        animator.CrossFade("Walk", 0.2f);
        cb.PlayOneShot(searchingSFX.Get(), 1.5f);
    }

    public void TeleportToOtherSpawnpoint()
    {
        Teleport(otherSpawnpoint.position);
    }

    public void GoAfterPlayer()
    {
        // Ignored while chasing, catching up, dead or overwhelming, so it cannot cut short an
        // active chase.
        if(state == States.LookingAround || state == States.Patrolling)
        {
            state = States.Patrolling;
            animator.CrossFade("Walk", 0.2f);
            GoToLocation(player.transform.position);
        }
    }

    public void PlayerTakeSoap()
    {
        if (playerHasSeen)
            Manager.GetInstance<DialogueManager>().TalkPlayer("I bet I can use this to make him slip!");
        else
            Manager.GetInstance<DialogueManager>().TalkPlayer("Hm... could be useful.");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
    }

    public void PlayerTestShowers()
    {
        // The shower remark plays only once.
        if (playerHasTestedShowers) return;
        Manager.GetInstance<DialogueManager>().TalkPlayer("These showers aren't working!", "Not enough pressure.");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
        playerHasTestedShowers = true;
    }

    public void Slip()
    {
        // The guard makes repeated slips harmless, since the music, death sound and key are
        // handled only once.
        if (state != States.Dead)
        {
            animator.speed = 1f;
            animator.CrossFade("Slip", 0.1f);
            state = States.Dead;
            Manager.GetInstance<AmbienceManager>().StopMusic();
            cb.Stop();
            cb.PlayOneShot(deathSFX);
            StartCoroutine(PlayerSaySorry());
            exitKey.SetActive(true);
        }
    }

    IEnumerator PlayerSaySorry()
    {
        // The player's apology comes 4 seconds after the slip.
        yield return new WaitForSeconds(4f);
        Manager.GetInstance<DialogueManager>().TalkPlayer("Sorry...");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
    }

    public void Brush()
    {
        cb.PlayOneShot(brushSFX.Get(), 2f);
    }

    public override void NextScene()
    {
        // Loads the same scene whatever the state is.
        MapManager.Load("Bathhouse_Cleaner", true, 0.5f);
    }

    protected override void COnTriggerEnter(Collider col)
    {
        if(col.gameObject.tag == "Door")
        {
            if(col.TryGetComponent(out Door d))
            {
                // Locked doors stop this NPC, unlike Wolfram, which unlocks them.
                if (d.locked) return;
                if (!d.IsOpen)
                    d.UseDoor(transform.position);
            }
        }
    }
}
