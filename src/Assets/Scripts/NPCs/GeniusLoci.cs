/*
 * Runs a scripted room. PlayerEnter freezes the player, fades the ambient light and the player
 * light to black, and swaps the ambience. It then removes a wall, gives back walking and
 * crouching, starts the first guide and brightens the light. Each voice line sets the AudioSource
 * clip, opens a persistent dialogue and plays the clip. NUpdate moves progressionState on when the
 * clip stops playing, and after the DontLeave line it unlocks and uses both puzzle doors.
 * PresentAnswer checks the judgement pedestals and opens the exit if they are all valid, and
 * PlayerExit fades the lighting back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DevConsole;

public class GeniusLoci : NPC
{
    /// <summary>
    /// This is captured at the start of the PlayerEnter fade, and InternalPlayerExit fades back to
    /// it. PlayerExit therefore relies on PlayerEnter having run first.
    /// </summary>
    [HideInInspector] Color initialAmbienceColor;
    [HideInInspector] AmbienceManager ambienceManager;
    public Light playerLight;
    public GameObject wall;
    public AudioClip ambience, breathing;

    public LoopholeGuide firstGuide;
    private DialogueManager dialogueManager;

    [Header("Judgement")]
    public GameObject answerTrigger;
    public JudgementPedestal[] judgementPedestals;

    [Header("Voicelines")]
    public VoiceActingDialogue awaken;
    public VoiceActingDialogue dontLeave, canYouHearThem, aBlindJudge, heideltraut, anne, hauser, sauer, wolfram;
    public VoiceActingDialogue wrongAnswer, rightAnswer, beCareful;

    AudioSource audioSource;

    [Header("Doors")]
    public Door entryDoor;
    public Door exitDoor;
    public Door puzzleDoor1, puzzleDoor2;

    public enum ProgressionStates
    {
        Waiting1,
        Awaking,
        Waiting2,
        DontLeave,
        WaitingForPuzzle        
    }

    public ProgressionStates progressionState;

    protected override void NStart()
    {
        ambienceManager = Manager.GetInstance<AmbienceManager>();
        audioSource = GetComponent<AudioSource>();
        dialogueManager = Manager.GetInstance<DialogueManager>();
    }

    /// <summary>
    /// The state is checked every frame. Awaking becomes Waiting2 only after the awaken clip stops
    /// playing, and Waiting2 is the only state in which SayDontLeave does anything.
    /// </summary>
    protected override void NUpdate()
    {
        switch (progressionState)
        {
            case ProgressionStates.Awaking:
                if (!audioSource.isPlaying)
                    progressionState = ProgressionStates.Waiting2;
                break;
            case ProgressionStates.DontLeave:
                if (!audioSource.isPlaying)
                {
                    // The state is changed first, so the doors are unlocked and used just once, on
                    // the frame the DontLeave clip ends.
                    progressionState = ProgressionStates.WaitingForPuzzle;
                    puzzleDoor1.locked = false;
                    puzzleDoor1.Interact();
                    puzzleDoor2.locked = false;
                    puzzleDoor2.Interact();
                }
                break;
        }
    }

    [Binding("PlayerEnter")]
    public void PlayerEnter()
    {
        StartCoroutine(InternalPlayerEnter());
    }

    IEnumerator InternalPlayerEnter()
    {
        player.canMove = false;
        player.canCrouch = false;
        player.canRun = false;

        ambienceManager.StopAmbience();
        // t rises by 0.5 per second, so each fade loop takes about 2 seconds. Over that time the
        // ambient light goes toward black and the light intensity from 1 toward 0. The last values
        // written are from the final t at or below 1, so they may not reach the end values
        // exactly.
        float t = 0;
        initialAmbienceColor = RenderSettings.ambientLight;
        while (t <= 1f)
        {
            RenderSettings.ambientLight = Color.Lerp(initialAmbienceColor, Color.black, t);
            playerLight.intensity = 1f - t;
            t += Time.deltaTime * 0.5f;
            yield return null;
        }
        ambienceManager.PlayAmbience(ambience);
        // The new ambience plays for 2 seconds in darkness before the wall is hidden.
        yield return new WaitForSeconds(2f);
        wall.SetActive(false);
        t = 0;
        player.canMove = true;
        player.canCrouch = true;
        // The range is raised to 30 and the intensity ramps from 0 to 2. Running stays off until
        // PlayerExit turns it back on.
        playerLight.range = 30f;
        firstGuide.Begin();
        while (t <= 1f)
        {
            playerLight.intensity = t * 2f;
            t += Time.deltaTime * 0.5f;
            yield return null;
        }
    }

    public void PlayerExit()
    {
        StartCoroutine(InternalPlayerExit());
    }

    IEnumerator InternalPlayerExit()
    {
        player.canRun = true;
        float t = 0f;
        while (t <= 1f)
        {
            // This mirrors the entry fade: over about 2 seconds, intensity goes from 2 to 1 and
            // the ambient light from black back to the captured colour.
            playerLight.intensity = Mathf.Lerp(2f, 1f, t);
            RenderSettings.ambientLight = Color.Lerp(Color.black, initialAmbienceColor, t);
            t += Time.deltaTime * 0.5f;
            yield return null;
        }
    }

    public void Breathe()
    {
        ambienceManager.PlayAmbience(breathing);
    }
    // TEXTS
    public void SayAwaken()
    {
        audioSource.clip = awaken.voiceActing;
        dialogueManager.Talk(this, awaken);
        // Every voice line calls MakeDialoguePersistent straight after Talk and before the clip
        // plays.
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
        progressionState = ProgressionStates.Awaking;
        // The entry door is closed and locked as soon as the awakening line starts.
        entryDoor.Close();
        entryDoor.locked = true;
    }
    public void SayDontLeave() {
        // This guard means repeated triggers, or a call while the awaken clip is still playing, do
        // nothing.
        if (progressionState == ProgressionStates.Waiting2) {
            audioSource.clip = dontLeave.voiceActing;
            dialogueManager.Talk(this, dontLeave);
            dialogueManager.MakeDialoguePersistent();
            audioSource.Play();
            progressionState = ProgressionStates.DontLeave;
        }
    }
    /// <summary>
    /// This and the other Say methods below change no state, so they play each time they are
    /// called.
    /// </summary>
    public void SayCanYouHearThem()
    {
        audioSource.clip = canYouHearThem.voiceActing;
        dialogueManager.Talk(this, canYouHearThem);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SayABlindJudge()
    {
        audioSource.clip = aBlindJudge.voiceActing;
        dialogueManager.Talk(this, aBlindJudge);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SayHeideltraut()
    {
        audioSource.clip = heideltraut.voiceActing;
        dialogueManager.Talk(this, heideltraut);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SayAnne()
    {
        audioSource.clip = anne.voiceActing;
        dialogueManager.Talk(this, anne);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SayHauser()
    {
        audioSource.clip = hauser.voiceActing;
        dialogueManager.Talk(this, hauser);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SaySauer()
    {
        audioSource.clip = sauer.voiceActing;
        dialogueManager.Talk(this, sauer);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SayWolfram()
    {
        audioSource.clip = wolfram.voiceActing;
        dialogueManager.Talk(this, wolfram);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }
    public void SayBeCareful()
    {
        audioSource.clip = beCareful.voiceActing;
        dialogueManager.Talk(this, beCareful);
        dialogueManager.MakeDialoguePersistent();
        audioSource.Play();
    }

    public void PresentAnswer()
    {
        // The trigger is disabled before the check, so one activation produces one verdict.
        // Nothing here turns it back on after a wrong answer.
        answerTrigger.SetActive(false);

        // Every pedestal must be valid, and the loop stops at the first one that is not. An empty
        // judgementPedestals array counts as a correct answer.
        bool correctAnswer = true;
        foreach (var p in judgementPedestals)
            if (!p.IsInValidConfiguration())
            {
                correctAnswer = false;
                break;
            }
        if (correctAnswer)
        {
            audioSource.clip = rightAnswer.voiceActing;
            dialogueManager.Talk(this, rightAnswer);
            dialogueManager.MakeDialoguePersistent();
            audioSource.Play();
            exitDoor.Lock(false);
            exitDoor.OpenDoor(player.transform.position);
        }
        else
        {
            audioSource.clip = wrongAnswer.voiceActing;
            dialogueManager.Talk(this, wrongAnswer);
            dialogueManager.MakeDialoguePersistent();
            audioSource.Play();
        }
    }

    /// <summary>
    /// This opens the exit without checking any pedestal and without a voice line.
    /// </summary>
    [Binding("Skip")]
    public void Skip()
    {
        exitDoor.Lock(false);
        exitDoor.OpenDoor(player.transform.position);
    }
}
