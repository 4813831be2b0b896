using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;
using static GameScenes;

public class NpcGeniusLociToDentalTests : GameTest
{
    [Fact]
    public void J31_GeniusLoci()
    {
        GeniusLoci loci = null;
        PlayerController player = null;
        GameObject wall = null;
        LoopholeGuide guide = null;
        Load("GeniusLoci", () =>
        {
            player = Base();
            loci = Character<GeniusLoci>("GeniusLoci", new Vector3(0f, 0f, 60f));
            loci.npcName = "Genius Loci";
            loci.playerLight = Add<Light>("PlayerLight", player.transform);
            wall = loci.wall = new GameObject("Wall");
            loci.ambience = Clip("Ambience");
            guide = loci.firstGuide = Add<LoopholeGuide>("Guide");
            guide.transform.position = new Vector3(0f, 0f, 30f);
            guide.gameObject.AddComponent<ParticleSystem>();
            guide.gameObject.AddComponent<AudioSource>();
            guide.gameObject.AddComponent<Light>();
            guide.onNext.AddListener(loci.SayAwaken);
            loci.awaken = Voice("I see you.", "Come closer.");
            loci.dontLeave = Voice("Don't leave.");
            loci.wrongAnswer = Voice("Wrong.");
            loci.rightAnswer = Voice("Right.");
            loci.entryDoor = Door(new Vector3(0f, 0f, -5f));
            loci.exitDoor = Door(new Vector3(0f, 0f, 50f), true);
            loci.puzzleDoor1 = Door(new Vector3(5f, 0f, 20f), true);
            loci.puzzleDoor2 = Door(new Vector3(-5f, 0f, 20f), true);
            JudgementPedestal pedestal = Add<JudgementPedestal>("Pedestal");
            pedestal.transform.position = new Vector3(0f, 1f, 22f);
            pedestal.gameObject.AddComponent<AudioSource>();
            pedestal.gameObject.AddComponent<BoxCollider>();
            pedestal.roller = new GameObject("Roller").transform;
            pedestal.turnSFX = Sfx();
            pedestal.passOn2 = true;
            loci.judgementPedestals = new[] { pedestal };
            Trigger(new Vector3(0f, 0f, 5f), loci.PlayerEnter);
            GameplayTrigger answer = Trigger(new Vector3(0f, 0f, 20f), loci.PresentAnswer);
            answer.retriggerable = true;
            loci.answerTrigger = answer.gameObject;
            pedestal.onTurn.AddListener(() => loci.answerTrigger.SetActive(true));
        });
        DialogueManager dialogue = Find<DialogueManager>();

        // Entering: the light fades, control is taken, then the wall is gone and the guides begin
        WalkTo(player, new Vector3(0f, 0f, 5f));
        Host.Run(1f);
        Assert.False(player.canMove);
        Host.Run(6f);
        Assert.InRange(RenderSettings.ambientLight.b, 0f, .01f);
        Assert.False(wall.activeSelf);
        Assert.True(player.canMove);
        Assert.InRange(loci.playerLight.intensity, 1.9f, 2f);
        Assert.True(guide.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(loci.ambience, Find<AmbienceManager>().ambienceSourceA.clip);

        // Following the guide wakes the Genius Loci: its voice line with subtitles, the entry door locked
        WalkTo(player, new Vector3(0f, 0f, 12f));
        Assert.False(guide.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal("Genius Loci", dialogue.nameDisplay.text);
        Assert.Equal("I see you.", dialogue.textDisplay.text);
        Assert.True(loci.entryDoor.locked);
        loci.SayDontLeave();
        Assert.Equal(GeniusLoci.ProgressionStates.Awaking, loci.progressionState);
        Host.Run(2f);
        Assert.Equal("Come closer.", dialogue.textDisplay.text);
        Host.Run(2.5f);
        loci.SayDontLeave();
        Host.Run(2.5f);
        Assert.True(loci.puzzleDoor1.IsOpen && loci.puzzleDoor2.IsOpen);

        // The judgement: a wrong answer, then the pedestal turned right opens the exit; Skip opens it too
        WalkTo(player, new Vector3(0f, 0f, 20f));
        Assert.Equal("Wrong.", dialogue.textDisplay.text);
        Assert.False(loci.exitDoor.IsOpen);
        DevConsole.Console.Execute("Skip");
        Assert.True(loci.exitDoor.IsOpen && !loci.exitDoor.locked);
        loci.exitDoor.Close();
        loci.exitDoor.Lock();
        Host.Run(3f);
        Interact(player, new Vector3(0f, 1f, 22f));
        Assert.Equal("Right.", dialogue.textDisplay.text);
        Assert.True(loci.exitDoor.IsOpen);
    }

    #region Scene helpers

    static AudioClipCollectionObject Sfx()
    {
        AudioClipCollectionObject sfx = ScriptableObject.CreateInstance<AudioClipCollectionObject>();
        sfx.clips = new[] { Clip("Sfx") };
        return sfx;
    }

    static VoiceActingDialogue Voice(params string[] lines)
    {
        VoiceActingDialogue voice = ScriptableObject.CreateInstance<VoiceActingDialogue>();
        voice.voiceActing = Clip("Voice", 2f * lines.Length);
        for (int i = 0; i < lines.Length; i++) voice.subtitles.Add(new VoiceActingDialogue.Subtitle((float)i / lines.Length, lines[i]));
        return voice;
    }

    static Door Door(Vector3 position, bool locked = false)
    {
        Door door = Add<Door>("Door");
        door.transform.position = position;
        door.gameObject.AddComponent<AudioSource>();
        door.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        door.tag = "Door";
        door.doorOpening = Sfx();
        door.locked = locked;
        return door;
    }

    static GameplayTrigger Trigger(Vector3 position, UnityAction action)
    {
        GameplayTrigger trigger = Add<GameplayTrigger>("Trigger");
        trigger.transform.position = position;
        trigger.gameObject.AddComponent<BoxCollider>().isTrigger = true;
        trigger.unityEvent.AddListener(action);
        return trigger;
    }

    /// <summary>
    /// Turns towards the point and holds W until the player is there
    /// </summary>
    static void WalkTo(PlayerController player, Vector3 point)
    {
        LookAt(player, point + Vector3.up * 1.6f);
        Keyboard.current.wKey.Press();
        Host.Run(Vector3.Distance(player.transform.position, point) / player.movementSpeed);
        Keyboard.current.wKey.Release();
        Host.Step();
    }

    #endregion
}
