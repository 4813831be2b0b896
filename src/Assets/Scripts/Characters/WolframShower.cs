/*
 * Drives a fleeing creature encounter as a state machine over States, stepped in NUpdate. Activate
 * starts the water effects and music and sends it Running. Later, when Idling, the player coming
 * within irritatedDistance triggers a shriek, and after 0.7 s it runs toward the patrol point
 * lying most directly away from the player. Bonk, called from outside, ends a run in the Bonked
 * state, where the player can interact to turn a valve; LateUpdate spins it and StopTurning counts
 * it off. The second valve drains the water and unlocks exitDoor, and CrawlOff sends it crawling
 * toward a point far from the player.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem.UI;
using UnityEngine.PlayerLoop;

/// <summary>
/// Order 100 runs its Update and LateUpdate after scripts left at the default order 0.
/// </summary>
[DefaultExecutionOrder(100)]
public class WolframShower : NPC
{
    public enum States
    {
        Crouched,
        Idling,
        Shreaking,
        Running,
        Bonked,
        Crawling
    }

    public States state;
    private Timer gagSFXTimer = new Timer(2f);
    public AudioClip bonkSFX;
    public bool hasBonked = false;

    [Header("Voice SFX")]
    public AudioClipCollectionObject gagSFX;

    public AudioClipCollectionObject shreakSFX;
    public AudioClipCollectionObject painSFX;
    public float irritatedDistance = 20f;
    public float pointScanRadius = 40f;

    public Transform water;

    public ParticleSystem waterVFX;
    public AudioSource waterSFX;
    public AudioSource valveSFX;
    public AudioSource waterAmbience;
    public AudioClip theme;

    public Transform leftValve;
    public Transform rightValve;
    private Transform currentValve;
    private float valveAngle = 0f;

    /// <summary>
    /// Counts down from 2: 2 means the left valve is next, 1 the right, and 0 means both are done.
    /// </summary>
    int numValvesLeft = 2;
    bool isTurning = false;

    public Door exitDoor;

    public override string Prompt
    {
        get => numValvesLeft == 2 ? "Turn left arm Valve" : "Turn right arm Valve";
    }

    public override bool CanInteract
    {
        // Interaction is only offered while Bonked, not mid-turn, and with a valve still left.
        get => !isTurning && numValvesLeft > 0 && state == States.Bonked;
    }

    protected override void NStart()
    {
        stateTimer = new Timer(1f);
    }

    protected override void NUpdate()
    {
        // Gravity runs in every state; Bonked and Crouched have no case, so gravity is all they do
        // here.
        SimulateGravity();

        switch (state)
        {
            case States.Idling:
                if (gagSFXTimer.HasTimerRunOut())
                {
                    cb.PlayOneShot(gagSFX.Get(), 1.5f);
                    gagSFXTimer = new Timer(Random.Range(1.5f, 3f));
                }

                if (GetDistanceToCharacter(player) <= irritatedDistance)
                {
                    animator.CrossFade("Shreak", .01f);
                    cb.PlayOneShot(shreakSFX.Get(), 1.5f);
                    state = States.Shreaking;
                    // The shriek lasts 0.7 s before the Shreaking case starts the run.
                    stateTimer = new Timer(0.7f);
                    break;
                }

                break;

            case States.Shreaking:
                if (!stateTimer.HasTimerRunOut()) break;

                GoToLocation(PickPointToRunTo());
                animator.CrossFade("Run", .2f);
                state = States.Running;

                break;

            case States.Running:
                // Running eases the multiplier toward 1 and Crawling toward 2. The tracking step
                // multiplies movementSpeed by it, so crawling approaches twice the running speed.
                Accelerate(1f);
                Rotate();

                if (gagSFXTimer.HasTimerRunOut())
                {
                    cb.PlayOneShot(gagSFX.Get(), 2f);
                    gagSFXTimer = new Timer(Random.Range(1f, 2f));
                }

                // Tracking ends once the last corner is within stoppingDistance; Idling can then
                // shriek and flee again if the player is near.
                if (!IsTracking)
                {
                    animator.CrossFade("Idle", .2f);
                    state = States.Idling;
                }

                break;
            case States.Crawling:
                Accelerate(2f);
                Rotate();
                if (gagSFXTimer.HasTimerRunOut())
                {
                    cb.PlayOneShot(gagSFX.Get(), 1f);
                    gagSFXTimer = new Timer(Random.Range(1f, 2f));
                }

                if (!IsTracking)
                {
                    animator.CrossFade("Idle", .2f);
                    state = States.Idling;
                }

                break;
        }
    }

    private Vector3 PickPointToRunTo()
    {
        // Points away from the player. The loop picks the patrol point between 5 and
        // pointScanRadius away whose direction is closest in angle to this; if none qualify, index
        // 0 is used.
        Vector3 missedDirection = (transform.position - player.transform.position).normalized;
        int bestPointIndex = 0;
        float angleDif = 360f;
        for (int i = 0; i < patrolPoints.Length; i++)
        {
            float distance = Vector3.Distance(transform.position,patrolPoints[i].position);
            if (distance > pointScanRadius) continue;
            if (distance <= 5f) continue;
            Vector3 targetDirection = (patrolPoints[i].position - transform.position).normalized;

            float difference = Vector3.Angle(missedDirection, targetDirection);
            if (difference < angleDif)
            {
                angleDif = difference;
                bestPointIndex = i;
            }
        }

        return patrolPoints[bestPointIndex].position;
    }

    private Vector3 PickPointFurthestFromPlayer()
    {
        List<Vector3> scannedPoints = new List<Vector3>();
        for (int i = 0; i < patrolPoints.Length; i++)
        {
            // Keeps points at least 60 units from the player, and falls back to the first patrol
            // point when none are.
            if(Vector3.Distance(player.transform.position, patrolPoints[i].position) >= 60f)
                scannedPoints.Add(patrolPoints[i].position);
        }

        if (scannedPoints.Count <= 0) return patrolPoints[0].position;
        return scannedPoints[Random.Range(0, scannedPoints.Count)];
    }

    public void Bonk()
    {
        // Only a running creature can be bonked; repeat calls while Bonked do nothing.
        if (state != States.Running) return;
        animator.CrossFade("Bonk", .01f);
        cb.PlayOneShot(bonkSFX);
        cb.PlayOneShot(painSFX.Get(), 2);
        state = States.Bonked;
        StopTracking();
        hasBonked = true;
    }

    public void CrawlOff()
    {
        animator.CrossFade("Crawl", .01f);
        state = States.Crawling;
        // Clearing isTurning stops LateUpdate from spinning a valve; the call does not check the
        // current state.
        isTurning = false;
        GoToLocation(PickPointFurthestFromPlayer());
    }

    public void StopTurning()
    {
        // Movement is restored before the isTurning check, so a call with no turn in progress
        // frees the player without using up a valve.
        player.canMove = true;
        if (!isTurning) return;
        numValvesLeft--;

        // After the first valve, water volume drops to 0.6 and particle emission to 200 per
        // second.
        if (numValvesLeft == 1)
        {
            Manager.GetInstance<DialogueManager>().TalkPlayer("It's water outflow has decreased!",
                "But it's not enough yet...");
            Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
            waterSFX.volume = waterAmbience.volume = .6f;
            var vfxEmission = waterVFX.emission;
            vfxEmission.rateOverTime = 200f;
        }
        else if (numValvesLeft == 0)
        {
            Manager.GetInstance<DialogueManager>().TalkPlayer("That did it!",
                "The water is draining!",
                "I should be able to open the exit door now.");
            Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
            Manager.GetInstance<AmbienceManager>().StopMusic();
            waterSFX.volume = waterAmbience.volume = 0f;
            overlayFootstepsSFX = null;
            player.overlayFootstepsSFX = null;
            var vfxEmission = waterVFX.emission;
            vfxEmission.rateOverTime = 0f;
            StartCoroutine(Drain());
            // Unlocks the exit and clears its hasBeenTested flag.
            exitDoor.locked = false;
            exitDoor.hasBeenTested = false;
        }

        valveSFX.Stop();
    }

    public void Activate()
    {
        StartCoroutine(InternalActivate());
    }

    IEnumerator InternalActivate()
    {
        // Waits 2 s before the music, water and first run start, then 3 s more before the player's
        // hint.
        yield return new WaitForSeconds(2f);
        Manager.GetInstance<AmbienceManager>().PlayMusic(theme, 1f);
        waterSFX.volume = 1f;
        waterVFX.Play();
        GoToLocation(patrolPoints[Random.Range(0, patrolPoints.Length)].position);
        animator.CrossFade("Run", .2f);
        state = States.Running;
        yield return new WaitForSeconds(3f);
        Manager.GetInstance<DialogueManager>().TalkPlayer("That thing is preventing the water from draining!",
            "Wonder if the valves on it's shoulders would do anything...");
        Manager.GetInstance<DialogueManager>().PlayerThinkSFX();
    }

    IEnumerator Drain()
    {
        float t = 0f;
        float waterHeight = water.position.y;
        while (t < 1f)
        {
            // t grows by deltaTime/8, so the water sinks from its starting height to y = −2 over
            // about eight seconds; Lerp clamps any overshoot past 1.
            t += Time.deltaTime / 8f;
            water.position = new Vector3(water.position.x, Mathf.Lerp(waterHeight, -2f, t), water.position.z);
            yield return null;
        }
    }

    protected override void NInteract()
    {
        // The left valve while both remain, otherwise the right one.
        currentValve = numValvesLeft == 2 ? leftValve : rightValve;
        player.canMove = false;
        isTurning = true;
        valveSFX.Play();
    }

    private void LateUpdate()
    {
        if (state == States.Bonked && isTurning)
        {
            // Spins the valve at 180° per second about its local y axis. valveAngle is not reset,
            // so the second valve starts from the first one's final angle.
            valveAngle += 180f * Time.deltaTime;
            Vector3 rot = currentValve.localEulerAngles;
            rot.y = valveAngle;
            currentValve.localEulerAngles = rot;
        }
    }
}
