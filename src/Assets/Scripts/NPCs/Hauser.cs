/*
 * Hauser combines two conversations, reactions to items the player takes, and a chase. Finishing
 * the first conversation removes the attic barrier and sets Waiting2. Taking the attic key in
 * Waiting2 starts tension music and sets Waiting3, which opens up the second conversation. Warp or
 * TryWarp teleports him and starts Chasing. NUpdate steers him toward the player, and within 5
 * units it switches to Overwhelming, pins him to the player, and loads the library scene after 13
 * seconds. The remaining public methods play sounds or end his presence.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Hauser : NPC
{
    /// <summary>
    /// The Encountering states mark an open conversation. Chasing and Overwhelming are entered only
    /// through Warp, TryWarp or the catch in NUpdate.
    /// </summary>
    public enum ProgressionStates
    {
        Waiting1,
        Encountering1,
        Waiting2,
        Waiting3,
        Encountering3,
        Chasing,
        Overwhelming
    }

    public ProgressionStates progressionStates;
    public AudioSource caneSFX;
    public AudioClipCollectionObject warpSFX;
    [HideInInspector] AmbienceManager ambienceManager;
    public GameObject atticBarrier;

    [Header("Dialogue")]
    public AudioClip talk;
    public AudioClip annoyed;
    public AudioClip overwhelm, overwhelmSFX;

    [Header("Music")]
    public AudioClip tension;
    public AudioClip chase, cursedTheme;

    [Header("Transitions")]
    public SceneTransitionObject toLibrary;

    public override string Prompt
    {
        get
        {
            return "Talk";
        }
    }

    /// <summary>
    /// Only Waiting1 and Waiting3 allow interaction, and they match the two cases handled in
    /// NInteract.
    /// </summary>
    public override bool CanInteract
    {
        get
        {
            switch (progressionStates)
            {
                case ProgressionStates.Waiting1:
                case ProgressionStates.Waiting3:
                    return true;
                default:
                    return false;
            }
        }
    }

    protected override void NStart()
    {
        ambienceManager = Manager.GetInstance<AmbienceManager>();
    }

    private Timer visionCooldown = new Timer(2f);

    /// <summary>
    /// This plays a single persistent line and leaves the state unchanged.
    /// </summary>
    public void WhereAreYouGoing()
    {
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
                "And what do you think you're doing?");
        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
    }

    public void Encounter1()
    {
        progressionStates = ProgressionStates.Encountering1;
        animator.CrossFade("Sit_02", 0.2f);
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
                "What? Another one?",
                "My god, what a rush.",
                "Are you too looking for your plush animal?",
                "Or maybe you're hoping for a stash of left over drugs?",
                "Well, I hate to break it to you but you won't find any of that here!",
                "This space is dedicated to the accumulation of knowledge...",
                "Not very interesting to you, I presume.",
                "You still wanna have a look around?",
                "Hm, fine by me...",
                "But under one condition!",
                "<color=#FF2F2F>Do not take anything!!!</color>");
    }

    public void Encounter2()
    {
        // The spatial blend set here is not reset in this class, so later sounds played through cb
        // keep 0.8.
        cb.spatialBlend = 0.8f;
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
                "You really like snooping around other peoples belongings, don't you?",
                "Well, guess what:",
                "I've got a <color=#FF2F2F>gift</color> for you <color=#FF2F2F>on my desk</color>!",
                "Go and get it!"
            );
        // No state is changed, so this line can be triggered in any state.
        Manager.GetInstance<DialogueManager>().MakeDialoguePersistent();
    }

    public void Encounter3()
    {
        progressionStates = ProgressionStates.Encountering3;
        animator.CrossFade("Sit_02", 0.2f);
        cb.Stop();
        cb.clip = talk;
        cb.Play();
        Manager.GetInstance<DialogueManager>().Talk(this,
                "Oh, found anything interesting?",
                "Hm, thought so.",
                "...",
                "What's the matter with you?",
                "Do you think I'm stupid or something?",
                "Nobody visits this place to just \"have a look around\".",
                "Why are you really here?",
                "..."
            );
    }

    public void PlayerTakeAtticKey()
    {
        // The reaction happens only after the first conversation. Taking the key earlier does
        // nothing here, and a second call does nothing because the state is already Waiting3.
        if (progressionStates == ProgressionStates.Waiting2)
        {
            ambienceManager.PlayMusic(tension, 1f);
            Manager.GetInstance<DialogueManager>().TalkPlayer(
                "I mean, he said not to take anything but...",
                "eh.. this might be my only way out.",
                "I'm sure he won't notice anyway."
                );
            progressionStates = ProgressionStates.Waiting3;
        }
    }

    public void PlayerTakeGregory()
    {
        Manager.GetInstance<DialogueManager>().TalkPlayer(
                "What a huge lad!"
            );
        // There is no state guard, so each call repeats the player line and the achievement
        // unlock.
        ProgressionManager.UnlockAchievement("BIG_LAD");
    }

    protected override void NUpdate()
    {
        
        // Gravity is simulated every frame, whatever the state.
        SimulateGravity();
        switch (progressionStates)
        {
            case ProgressionStates.Chasing:
                Accelerate(1f);
                GoToLocation(player.transform.position);
                Rotate(false);

                // The state changes first, so this catch block runs on one frame only. From the
                // next frame the Overwhelming case takes over.
                if (GetDistanceToCharacter(player) <= 5)
                {
                    progressionStates = ProgressionStates.Overwhelming;
                    ct.enabled = false;
                    animator.CrossFade("Overwhelm", 0.1f);
                    player.Overwhelm("HauserCatch");
                    Manager.GetInstance<AmbienceManager>().PlayMusic(cursedTheme, 1f);
                    this.cb.PlayOneShot(overwhelmSFX, 1.5f);
                    // LoadNextScene waits 13 seconds and then calls NextScene, which moves to the
                    // library.
                    this.StartCoroutine(LoadNextScene());
                }
                break;
            case ProgressionStates.Overwhelming:
                // Hauser is pinned to the player's position every frame and turned to face them.
                // For example, a player yaw of 30 gives Hauser a yaw of 210.
                gameObject.transform.position = player.transform.position;
                gameObject.transform.eulerAngles = new Vector3(0, player.transform.eulerAngles.y + 180, 0);
                break;
        }
    }

    /// <summary>
    /// This warp always happens and also starts the chase music, which TryWarp does not do.
    /// </summary>
    public void Warp(Vector3 destination)
    {
        Teleport(destination);
        animator.CrossFade("Walk", 0.2f);
        progressionStates = ProgressionStates.Chasing;
        ambienceManager.PlayGlobalSFX(warpSFX.Get(), 1f);
        ambienceManager.PlayMusic(chase, 1f);
    }

    public bool TryWarp(Vector3 destination)
    {
        // The warp succeeds only if Hauser's current position is at least 90 degrees away from
        // where the player is looking. Straight ahead gives 0 degrees and fails, while directly
        // behind gives 180 degrees and succeeds. The result tells the caller whether the chase has
        // started.
        if (Vector3.Angle(player.transform.forward, (this.transform.position - player.transform.position).normalized) >= 90f)
        {
            Teleport(destination);
            animator.CrossFade("Walk", 0.2f);
            progressionStates = ProgressionStates.Chasing;
            ambienceManager.PlayGlobalSFX(warpSFX.Get(), 1f);
            return true;
        }
        return false;
    }

    public void Shout()
    {
        cb.PlayOneShot(annoyed);
    }

    public void ShoutOverwhelm()
    {
        cb.PlayOneShot(overwhelm);
    }

    public void Cane()
    {
        // The pitch is picked again for each cane sound, between 0.9 and 1.1.
        caneSFX.pitch = Random.Range(0.9f, 1.1f);
        caneSFX.Play();
    }

    public void Deactivate()
    {
        ambienceManager.StopMusic();
        ambienceManager.PlayGlobalSFX(warpSFX.Get(), 1f);
        Destroy(this.gameObject);
    }

    protected override void NInteract()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Waiting1:
                Encounter1();
                break;
            case ProgressionStates.Waiting3:
                Encounter3();
                break;
        }
    }

    /// <summary>
    /// Finishing the first conversation removes the attic barrier and allows the key reaction.
    /// Finishing the third only plays the sit animation and keeps Encountering3, so CanInteract
    /// stays false afterwards.
    /// </summary>
    public override void Advance()
    {
        cb.Stop();
        switch (progressionStates)
        {
            case ProgressionStates.Encountering1:
                animator.CrossFade("Sit_01", 0.2f);
                progressionStates = ProgressionStates.Waiting2;
                atticBarrier.SetActive(false);
                break;
            case ProgressionStates.Encountering3:
                animator.CrossFade("Sit_01", 0.2f);
                break;
        }
    }

    /// <summary>
    /// Cancelling returns to the matching waiting state, so the conversation can be started again.
    /// Unlike Advance, cb is stopped only in these two cases.
    /// </summary>
    public override void OnCancelDialoge()
    {
        switch (progressionStates)
        {
            case ProgressionStates.Encountering1:
                cb.Stop();
                animator.CrossFade("Sit_01", 0.2f);
                progressionStates = ProgressionStates.Waiting1;
                break;
            case ProgressionStates.Encountering3:
                cb.Stop();
                animator.CrossFade("Sit_01", 0.2f);
                progressionStates = ProgressionStates.Waiting3;
                break;
        }
    }

    public void Blackscreen()
    {
        MapManager.Blackscreen();
        Manager.GetInstance<AmbienceManager>().StopMusic();
    }

    IEnumerator LoadNextScene()
    {
        yield return new WaitForSeconds(13f);
        NextScene();
    }

    /// <summary>
    /// Both the 13 second catch delay and any external caller use this instant transition to
    /// toLibrary.
    /// </summary>
    public override void NextScene()
    {
        MapManager.TransitionInstantly(toLibrary);
    }

    protected override void COnTriggerEnter(Collider col)
    {
        // Only colliders tagged "Door" that carry a Door component are used. A door is used only
        // if it is unlocked and closed, and Hauser's own position is passed to it.
        if (col.gameObject.tag == "Door")
        {
            Door d;
            if (col.TryGetComponent<Door>(out d))
            {
                if (!d.locked && !d.IsOpen)
                    d.UseDoor(this.transform.position);
            }
        }
    }
}
