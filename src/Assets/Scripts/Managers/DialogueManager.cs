using DevConsole;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Plays one queue of timed lines at a time. Every Talk call clears whatever was still queued, so a
/// new conversation replaces the old one instead of waiting behind it.
/// </summary>
public class DialogueManager : Manager
{
    public class Dialogue
    {
        public string text;
        public float time;
    }
    Queue<Dialogue> dialogueQueue = new Queue<Dialogue>();
    Dialogue currentDialogue;
    public bool IsQueueOccupied => dialogueQueue.Count > 0;

    [Header("Display")]
    public Image background;
    public TextMeshProUGUI nameDisplay;
    public TextMeshProUGUI textDisplay;

    [Header("SFX")]
    public AudioClip playerThink;

    bool isSkippable;
    bool dialogueMayBeCancelled = true;
    Timer skipCooldown = new Timer(0.5f);

    NPC interlocuter;
    static DialogueManager instance;

    #region Base Methods

    protected override void MAwake()
    {
        instance = this;
    }
    protected override void MStart() { }
    protected override void MUpdate()
    {
        // Called every frame for its side effect on the cooldown; the return value is not needed
        // here.
        skipCooldown.HasTimerRunOut();

        // If there is dialogue in the queue,
        if (dialogueQueue.Count > 0)
        {
            // and make sure the current dialogue is the right one and not a leftover from the last queue,
            if (currentDialogue != dialogueQueue.Peek())
            {
                // then make the new one to display
                currentDialogue = dialogueQueue.Peek();
                EnableDisplay(true);
                if (interlocuter != null)
                {
                    nameDisplay.text = interlocuter.npcName;
                }
                textDisplay.text = currentDialogue.text;
            }
            // else continue to progress the current dialogue by shortening its timer
            else
            {
                // The time counts down in place on the Dialogue object. A right-click skip only
                // counts while at least one second is left and the cooldown is not running, so a
                // line that is about to end just runs out.
                currentDialogue.time -= Time.deltaTime;

                // If the dialogue's time has run out, or the line is skippable and right-click is pressed,
                if (currentDialogue.time <= 0 || (isSkippable && InputManager.GetRMBDown() && currentDialogue.time >= 1 && !skipCooldown.IsRunning()))
                {
                    // then clear the display and dequeue this dialogue line,
                    skipCooldown.Reset();
                    nameDisplay.text = textDisplay.text = string.Empty;
                    // Nulling here also keeps the walk-away check below from cancelling in the
                    // same frame a line ended, because that check needs currentDialogue to be set.
                    currentDialogue = null;
                    dialogueQueue.Dequeue();

                    // and if the queue is now empty,
                    if (dialogueQueue.Count <= 0)
                    {
                        // then close the display
                        EnableDisplay(false);
                        // The NPC is told to Advance only here, after the last line ended by time
                        // or by skip. A walk-away cancel calls OnCancelDialoge instead.
                        ClearQueue();

                        // Let the interlocuter know if they have one
                        if (interlocuter != null)
                        {
                            interlocuter.StopLookingAt();
                            interlocuter.Advance();
                        }
                    }
                }

                // Stays 0 when either side is missing, so there is no cancel without both a player
                // and an interlocuter. The Unity bool check is also false for destroyed objects.
                float distance = 0;
                if (player && interlocuter)
                {
                    distance = Vector3.Distance(player.transform.position, interlocuter.transform.position);
                }

                // When the player walks away from the interlocuter, the conversation is cancelled
                if (dialogueMayBeCancelled && interlocuter != null && currentDialogue != null && distance > 15)
                {
                    // ClearQueue leaves interlocuter set, so OnCancelDialoge can still be called
                    // on it afterwards.
                    interlocuter.StopLookingAt();
                    ClearQueue();
                    interlocuter.OnCancelDialoge();
                }
            }
        }
    }

    #endregion

    #region Methods

    void EnableDisplay(bool enabled)
    {
        background.enabled = nameDisplay.enabled = textDisplay.enabled = enabled;
    }

    /// <summary>
    /// Each line gets its read time from CalculateReadTime. An empty array leaves the queue empty,
    /// so nothing is shown.
    /// </summary>
    public void Talk(NPC interlocuter, params string[] dialogue)
    {
        ClearQueue();
        this.interlocuter = interlocuter;
        dialogueMayBeCancelled = true;

        foreach (var line in dialogue)
        {
            dialogueQueue.Enqueue(new Dialogue()
            {
                text = line,
                time = CalculateReadTime(line)
            });
        }

        isSkippable = true;
    }

    /// <summary>
    /// The given objects are queued by reference and their time is decreased while they play.
    /// Passing the same instances again starts them with the time already used up.
    /// </summary>
    public void Talk(NPC interlocuter, params Dialogue[] dialogue)
    {
        ClearQueue();
        this.interlocuter = interlocuter;
        dialogueMayBeCancelled = true;

        foreach (var line in dialogue)
        {
            dialogueQueue.Enqueue(line);
        }

        isSkippable = true;
    }

    /// <summary>
    /// Customize this by changing the voice acting clip
    /// </summary>
    public void Talk(NPC interlocuter, VoiceActingDialogue dialogue)
    {
        // This builds the dialogue lines for our Talk() method, turning the normalized timestamps into durations
        List<Dialogue> dialogues = new List<Dialogue>();
        // Each line lasts until the next timestamp, and the last one until the end of the clip.
        // Example: timestamps 0, 0.25 and 0.75 with an 8 s clip give 2 s, 4 s and 2 s. Timestamps
        // out of order give a negative time, and that line ends on its first frame.
        for (int i = 0; i < dialogue.subtitles.Count; i++)
        {
            if (i < dialogue.subtitles.Count - 1)
            {
                dialogues.Add(new Dialogue()
                {
                    text = dialogue.subtitles[i].line,
                    time = (dialogue.subtitles[i + 1].timestamp - dialogue.subtitles[i].timestamp) * dialogue.voiceActing.length
                });

            }
            else
            {
                dialogues.Add(new Dialogue()
                {
                    text = dialogue.subtitles[i].line,
                    time = (1.0f - dialogue.subtitles[i].timestamp) * dialogue.voiceActing.length
                });
            }
        }

        // The inner Talk sets isSkippable to true, so the assignment below must come after it.
        Talk(interlocuter, dialogues.ToArray());

        // To make sure the dialogue can't be skipped
        isSkippable = false;
    }

    /// <summary>
    /// With no interlocuter the name field stays empty and the walk-away cancel never fires.
    /// </summary>
    public void TalkPlayer(params string[] dialogue)
    {
        ClearQueue();
        interlocuter = null;
        dialogueMayBeCancelled = true;

        foreach (var line in dialogue)
        {
            dialogueQueue.Enqueue(new Dialogue()
            {
                text = line,
                time = CalculateReadTime(line)
            });
        }

        isSkippable = true;
    }

    public void PlayerThinkSFX()
    {
        GetInstance<AmbienceManager>().PlayGlobalSFX(playerThink, 1f);
    }

    /// <summary>
    /// Call this after Talk, since every Talk overload sets dialogueMayBeCancelled back to true.
    /// </summary>
    public void MakeDialoguePersistent()
    {
        dialogueMayBeCancelled = false;
    }

    public void ClearQueue()
    {
        dialogueQueue.Clear();
        nameDisplay.text = textDisplay.text = string.Empty;
        currentDialogue = null;
        EnableDisplay(false);
    }

    /// <summary>
    /// Example: "hello there friend" is 3 words, so 3 / 180 * 60 = 1 s plus 1 = 2 s. Splitting on
    /// single spaces counts double spaces as extra words, and an empty string still counts as one
    /// word (about 1.33 s).
    /// </summary>
    public static float CalculateReadTime(string text)
    {
        // divide the lines into the individual words, count them and divide by an average reading speed
        // then turn that into seconds and add a little extra before vanishing
        return (text.Split(' ').Length / 180.0f * 60.0f) + 1;
    }

    #region DevConsole

    /// <summary>
    /// Console bindings are static and go through the instance set in MAwake. They ignore how far
    /// the queue had got.
    /// </summary>
    [Binding("Advance")]
    public static void AdvanceDialoge()
    {
        instance.EnableDisplay(false);
        instance.ClearQueue();

        // Let the interlocuter know if they have one
        if (instance.interlocuter != null)
        {
            instance.interlocuter.StopLookingAt();
            instance.interlocuter.Advance();
        }
    }

    [Binding("Cancel")]
    public static void CancelDialoge()
    {
        // StopLookingAt runs before the queue is cleared, and OnCancelDialoge runs only
        // afterwards.
        instance.EnableDisplay(false);
        if (instance.interlocuter != null)
        {
            instance.interlocuter.StopLookingAt();
        }
        instance.ClearQueue();
        if (instance.interlocuter != null)
        {
            instance.interlocuter.OnCancelDialoge();
        }
    }

    #endregion

    #endregion
}
