using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class NpcOfficeToCafeteriaTests : GameTest
{
    [Fact]
    public void J24_Office()
    {
        // The Intro timeline fires Randolph's lines one by one; each runs out (his voice stops), then OfficeArea loads
        Host.Scenes["OfficeArea"] = Office;
        Load("Intro");
        RandolphIntro intro = Find<RandolphIntro>();
        DialogueManager dialogue = Find<DialogueManager>();
        foreach (string line in intro.lines)
        {
            intro.NextLine();
            Host.Step();
            Assert.Equal(("Randolph", line), (dialogue.nameDisplay.text, dialogue.textDisplay.text));
            Host.Run(DialogueManager.CalculateReadTime(line) + .1f);
            Assert.False(intro.GetComponent<AudioSource>().isPlaying);
        }
        intro.NextScene();
        RunUntil(() => ActiveScene == "OfficeArea");

        // He meets the player, leads him to his office, threatens the liver and catches him
        Randolph randolph = Find<Randolph>();
        PlayerController player = Find<PlayerController>();
        dialogue = Find<DialogueManager>();
        WalkTo(player, randolph.transform.position, 4f);
        Assert.Equal(Randolph.ProgressionStates.Encountering1, randolph.progressionStates);
        RunUntil(() => randolph.progressionStates == Randolph.ProgressionStates.InOfficeLiver);
        Assert.True(Vector3.Distance(randolph.transform.position, randolph.officeLocation.position) <= 1f);
        Host.Step();
        Assert.Equal("I'm now going to remove your liver!", dialogue.textDisplay.text);
        RunUntil(() => randolph.progressionStates == Randolph.ProgressionStates.Overwhelm_Liver);
        Assert.True(randolph.liverSyringe.activeSelf);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Overwhelmed_01"));
        randolph.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Equal("Sickroom", SceneTransition.currentTransition.nextScene);

        // Walking off twice: he chases, talks again, then catches for the psyche syringe and the prison
        Load("OfficeArea");
        randolph = Find<Randolph>();
        player = Find<PlayerController>();
        WalkTo(player, randolph.transform.position, 4f);
        WalkTo(player, new Vector3(0f, 0f, -30f), 0f, 3.5f);
        Assert.Equal(Randolph.States.Chasing, randolph.state);
        RunUntil(() => randolph.progressionStates == Randolph.ProgressionStates.Encountering2);
        WalkTo(player, new Vector3(0f, 0f, -60f), 0f, 3.5f);
        RunUntil(() => randolph.progressionStates == Randolph.ProgressionStates.Overwhelm_Psyche);
        Assert.True(randolph.psycheSyringe.activeSelf);
        randolph.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Equal("Prison", SceneTransition.currentTransition.nextScene);

        // The anesthetics stun him and drop the keycard
        Load("OfficeArea");
        randolph = Find<Randolph>();
        player = Find<PlayerController>();
        player.PickUp(GeneralPickup.PickupType.Anesthetics);
        WalkTo(player, randolph.transform.position, 2f);
        Interact(player, randolph.transform.position + Vector3.up * .5f);
        Assert.Equal(Randolph.ProgressionStates.Stunned, randolph.progressionStates);
        Assert.True(randolph.keycard.activeSelf);
        Assert.False(player.HasItem(GeneralPickup.PickupType.Anesthetics));
        Assert.Equal(string.Empty, dialogue.textDisplay.text);
    }

    [Fact]
    public void J25_Sickward()
    {
        // The patient crawls up, locks the area, talks, goes to the toilet and asks for water; the player walks off
        Load("Sickward", Sickward);
        ToiletPatient patient = Find<ToiletPatient>();
        NurseHeideltraut nurse = patient.nurse;
        PlayerController player = Find<PlayerController>();
        patient.ApproachPlayer();
        Assert.True(patient.areaDoors[0].locked);
        RunUntil(() => patient.progressionStates == ToiletPatient.ProgressionStates.WaitingByToilet);
        WalkTo(player, patient.transform.position, 5f);
        Assert.Equal(ToiletPatient.ProgressionStates.Encounter2, patient.progressionStates);
        WalkTo(player, new Vector3(0f, 0f, -30f), 0f, 3.5f);

        // He calls Nurse Heideltraut, who searches, chases and catches the player at her catch position
        Assert.False(patient.areaDoors[0].locked);
        RunUntil(() => nurse.state == NurseHeideltraut.States.Chasing);
        RunUntil(() => nurse.progressionStates == NurseHeideltraut.ProgressionStates.Catch);
        Assert.Equal(nurse.catchPosition.position, player.transform.position);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("HeideltrautCatch"));
        nurse.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Same(nurse.toCafeteria, SceneTransition.currentTransition);

        // Again: the player fetches the glass that appeared at a spawn point and gives it to him
        Load("Sickward");
        patient = Find<ToiletPatient>();
        nurse = patient.nurse;
        player = Find<PlayerController>();
        patient.ApproachPlayer();
        RunUntil(() => patient.progressionStates == ToiletPatient.ProgressionStates.WaitingByToilet);
        WalkTo(player, patient.transform.position, 5f);
        RunUntil(() => patient.glassOfWater.activeSelf);
        Assert.Equal(patient.waterSpawnpoints[0].position, patient.glassOfWater.transform.position);
        WalkTo(player, patient.glassOfWater.transform.position, 1f);
        Interact(player, patient.glassOfWater.transform.position);
        Assert.True(player.HasItem(GeneralPickup.PickupType.GlassOfWater));
        WalkTo(player, patient.transform.position, 2f);
        Interact(player, patient.transform.position + Vector3.up * .5f);
        Assert.True(ProgressionManager.toiletPatientHasWater);
        Assert.Contains("\"HasWater\" type=\"System.Boolean\" value=\"True\"", System.IO.File.ReadAllText("Save/Progression.xml"));
        Assert.True(patient.bell.activeSelf);
        WalkTo(player, patient.bell.transform.position, 2f);
        Interact(player, patient.bell.transform.position);
        Assert.True(nurse.bellRung);
        RunUntil(() => patient == null);

        // With the crowbar, she comes from the exit and the catch sends the player to the electroshock ward
        player.PickUp(GeneralPickup.PickupType.Crowbar);
        nurse.ExitSpawn();
        RunUntil(() => nurse.progressionStates == NurseHeideltraut.ProgressionStates.Catch);
        nurse.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Same(nurse.toElectroshockWard, SceneTransition.currentTransition);
    }

    [Fact]
    public void J26_ElectroshockWard()
    {
        // The waiting room: Anne enters, talks, goes to the lab; the player sneaks after her and is caught
        NurseAnne anne = ElectroshockWard(NurseAnne.ProgressionStates.FumblingInLab);
        PlayerController player = Find<PlayerController>();
        WalkTo(player, anne.transform.position, 3f);
        RunUntil(() => anne.progressionStates == NurseAnne.ProgressionStates.Overwhelm_Lab);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("AnneCatch"));
        anne.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Same(anne.toPrison, SceneTransition.currentTransition);

        // The player waits: she picks him up, leads him to the treatment room, he sits down for the briefing and the therapy
        anne = ToTreatment(false);
        Assert.True(anne.treatmentRoomSeats[0].locked);
        RunUntil(() => Find<PlayerController>().handheldShakeIntensity == 20f);
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Same(anne.toSickroom, SceneTransition.currentTransition);

        // A generator switched off: she questions it, goes to the generators and dies there, the yellow keycard shows
        anne = ToTreatment(true);
        RunUntil(() => anne.progressionStates == NurseAnne.ProgressionStates.Questioning);
        RunUntil(() => anne.progressionStates == NurseAnne.ProgressionStates.Dead);
        Assert.False(anne.generatorDoor.locked);
        Assert.True(anne.yellowKeycard.activeSelf);
        Assert.False(anne.treatmentRoomSeats[0].locked);
        RunUntil(() => Find<DialogueManager>().textDisplay.text == "What the hell just happened?", 5f);
    }

    /// <summary>
    /// Loads the ward, lets the scene's trigger call WaitForEnter and runs until Anne reaches the state
    /// </summary>
    static NurseAnne ElectroshockWard(NurseAnne.ProgressionStates state, bool generatorOff = false)
    {
        Load("ElectroshockWard", ElectroshockWard);
        NurseAnne anne = Find<NurseAnne>();
        if (generatorOff) Interact(Find<PlayerController>(), anne.generators[0].transform.position);
        anne.WaitForEnter();
        RunUntil(() => anne.progressionStates == NurseAnne.ProgressionStates.Encountering1);
        RunUntil(() => anne.progressionStates == state, 120f);
        return anne;
    }

    static NurseAnne ToTreatment(bool generatorOff)
    {
        NurseAnne anne = ElectroshockWard(NurseAnne.ProgressionStates.Encountering3, generatorOff);
        PlayerController player = Find<PlayerController>();
        Seat seat = anne.treatmentRoomSeats[0];
        WalkTo(player, seat.transform.position, 1.5f);
        Interact(player, seat.transform.position);
        RunUntil(() => anne.progressionStates == NurseAnne.ProgressionStates.Briefing);
        return anne;
    }

    #region Scenes

    static void Office()
    {
        GameScenes.Base();
        Randolph randolph = Npc<Randolph>(new Vector3(0f, 0f, 10f));
        randolph.officeLocation = Point(6f, 12f);
        randolph.patrolPoints = new[] { Point(0f, 20f) };
        randolph.liverSyringe = Hidden("LiverSyringe");
        randolph.psycheSyringe = Hidden("PsycheSyringe");
        randolph.keycard = Hidden("Keycard");
        randolph.toSickroom = To("Sickroom");
        randolph.toPrison = To("Prison");
    }

    static void Sickward()
    {
        GameScenes.Base();
        NurseHeideltraut nurse = Npc<NurseHeideltraut>(new Vector3(0f, 0f, -80f));
        nurse.spawnpoint = Point(0f, -40f);
        nurse.exitSpawnpoint = Point(0f, 30f);
        nurse.catchPosition = Point(3f, 3f);
        nurse.patrolPoints = new[] { Point(0f, 0f) };
        (nurse.toCafeteria, nurse.toCafeteriaBell, nurse.toElectroshockWard) = (To("Cafeteria"), To("Cafeteria"), To("ElectroshockWard"));

        ToiletPatient patient = Npc<ToiletPatient>(new Vector3(0f, 0f, 8f));
        patient.nurse = nurse;
        patient.toiletLocation = Point(0f, 20f);
        patient.glassOfWater = Item<GeneralPickup>("GlassOfWater").gameObject;
        patient.glassOfWater.GetComponent<GeneralPickup>().pickupType = GeneralPickup.PickupType.GlassOfWater;
        patient.waterSpawnpoints = new[] { Point(-6f, 12f) };
        patient.areaDoors = new[] { Item<Door>("AreaDoor") };
        patient.areaDoors[0].doorOpening = Clips();
        patient.toiletSFX = GameScenes.Add<AudioSource>("Toilet");
        Bell bell = Item<Bell>("Bell");
        bell.transform.position = new Vector3(3f, 1f, 14f);
        bell.onRing.AddListener(nurse.BellRung);
        patient.bell = bell.gameObject;
        patient.bell.SetActive(false);
    }

    static void ElectroshockWard()
    {
        GameScenes.Base();
        NurseAnne anne = Npc<NurseAnne>(new Vector3(0f, 0f, 20f));
        (anne.leftTaser, anne.rightTaser, anne.bodySparksVFX, anne.playerTaseVFX) = (Vfx(), Vfx(), Vfx(), Vfx());
        (anne.taserSFX, anne.moans) = (Clips(), Clips());
        anne.fumblingSource = GameScenes.Add<AudioSource>("Fumbling");
        anne.labPatrolPoints = new[] { Point(0f, 60f) };
        anne.treatmentRoomPosition = Point(6f, 6f);
        anne.primaryTreatmentRoomDoor = Item<Door>("TreatmentRoomDoor");
        Seat seat = Item<Seat>("Seat");
        seat.transform.position = new Vector3(4f, 0f, 2f);
        seat.sittingTransform = seat.transform;
        anne.treatmentRoomSeats = new[] { seat };
        anne.treatmentRoomFumblePositions = new[] { Point(8f, 8f) };
        Generator generator = Item<Generator>("Generator");
        generator.transform.position = new Vector3(0f, 1f, -2f);
        (generator.lever, generator.leverInterpolation) = (generator.transform, AnimationCurve.Linear(0f, 0f, 1f, 1f));
        (generator.light, generator.lightRenderer) = (generator.gameObject.AddComponent<Light>(), generator.gameObject.AddComponent<MeshRenderer>());
        anne.generators = new System.Collections.Generic.List<Generator> { generator };
        anne.generatorPosition = Point(0f, -20f);
        anne.generatorDoor = Item<Door>("GeneratorDoor");
        anne.generatorDoor.locked = true;
        anne.yellowKeycard = Hidden("YellowKeycard");
        (anne.toPrison, anne.toSickroom) = (To("Prison"), To("Sickroom"));
    }

    #endregion

    #region Helpers

    static T Npc<T>(Vector3 position) where T : NPC
    {
        T npc = GameScenes.Character<T>(typeof(T).Name, position);
        npc.npcName = typeof(T).Name;
        npc.viewMask = ~0;
        npc.stoppingDistance = 1f;
        return npc;
    }

    /// <summary>
    /// An object with the collider that the player's view hits and an audio source
    /// </summary>
    static T Item<T>(string name) where T : Component
    {
        T item = GameScenes.Add<T>(name);
        item.gameObject.AddComponent<BoxCollider>();
        item.gameObject.AddComponent<AudioSource>();
        return item;
    }

    static ParticleSystem Vfx() => GameScenes.Add<ParticleSystem>("VFX");

    static Transform Point(float x, float z, Transform parent = null)
    {
        Transform point = new GameObject("Point").transform;
        point.SetParent(parent, false);
        point.position = new Vector3(x, 0f, z);
        return point;
    }

    static GameObject Hidden(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    static SceneTransitionObject To(string scene)
    {
        SceneTransitionObject transition = ScriptableObject.CreateInstance<SceneTransitionObject>();
        transition.nextScene = scene;
        return transition;
    }

    static AudioClipCollectionObject Clips()
    {
        AudioClipCollectionObject clips = ScriptableObject.CreateInstance<AudioClipCollectionObject>();
        clips.clips = new[] { GameScenes.Clip("Clip") };
        return clips;
    }

    /// <summary>
    /// Turns to the point and holds W until the player is that close to it (or the time is up)
    /// </summary>
    static void WalkTo(PlayerController player, Vector3 point, float within, float seconds = 20f)
    {
        LookAt(player, point + Vector3.up * 1.6f);
        Keyboard.current.wKey.Press();
        RunUntil(() => Vector3.Distance(player.transform.position, point) <= within, seconds, false);
        Keyboard.current.wKey.Release();
        Host.Step();
    }

    static void RunUntil(Func<bool> condition, float seconds = 60f, bool mustHappen = true)
    {
        for (float t = 0f; t < seconds && !condition(); t += 1f / 60f) Host.Step();
        if (mustHappen) Assert.True(condition());
    }

    #endregion
}
