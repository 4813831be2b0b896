/*
 * Plays four story chapters, the office, the sick ward, the electroshock ward and the cafeteria.
 * Each scene is built by a static builder registered with Load or Host.Scenes, and the player and
 * NPCs are then driven until progression states and transitions match. WalkTo here stops on
 * distance, holding W inside RunUntil until the player is within a radius. RunUntil asserts only
 * when mustHappen is true, so a walk that runs out of time doesn't fail. A Load without a builder
 * reuses the one registered earlier. Flags such as water, seasoned soup and the crown carry into
 * later loads.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>
/// Uses GameTest's Load, Find, Interact, LookAt and Host; GameScenes members are called with their
/// class name.
/// </summary>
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
        // For each of the intro's lines the test shows it, checks the name and text as one tuple,
        // and waits its read time plus .1 s. After that the voice must have stopped.
        foreach (string line in intro.lines)
        {
            intro.NextLine();
            Host.Step();
            Assert.Equal(("Randolph", line), (dialogue.nameDisplay.text, dialogue.textDisplay.text));
            Host.Run(DialogueManager.CalculateReadTime(line) + .1f);
            Assert.False(intro.GetComponent<AudioSource>().isPlaying);
        }
        intro.NextScene();
        // Waits up to the default 60 s for the office scene.
        RunUntil(() => ActiveScene == "OfficeArea");

        // He meets the player, leads him to his office, threatens the liver and catches him
        Randolph randolph = Find<Randolph>();
        PlayerController player = Find<PlayerController>();
        dialogue = Find<DialogueManager>();
        // Stops within 4 units of Randolph, close enough to start Encountering1.
        WalkTo(player, randolph.transform.position, 4f);
        Assert.Equal(Randolph.ProgressionStates.Encountering1, randolph.progressionStates);
        RunUntil(() => randolph.progressionStates == Randolph.ProgressionStates.InOfficeLiver);
        // He must end within 1 unit of his office point at (6,0,12).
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
        // A radius of 0 is met only on exact arrival, so in practice this holds W for the whole
        // 3.5 s toward z=-30, and the walk can't fail.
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
        Assert.Equal(string.Empty, Find<DialogueManager>().textDisplay.text);
    }

    [Fact]
    public void J25_Sickward()
    {
        // The patient crawls up, locks the area, talks, goes to the toilet and asks for water; the player walks off
        Load("Sickward", Sickward);
        ToiletPatient patient = Find<ToiletPatient>();
        NurseHeideltraut nurse = patient.nurse;
        PlayerController player = Find<PlayerController>();
        // ApproachPlayer is called directly and locks the area doors at once.
        patient.ApproachPlayer();
        Assert.True(patient.areaDoors[0].locked);
        RunUntil(() => patient.progressionStates == ToiletPatient.ProgressionStates.WaitingByToilet);
        WalkTo(player, patient.transform.position, 5f);
        Assert.Equal(ToiletPatient.ProgressionStates.Encounter2, patient.progressionStates);
        // Walking off 3.5 s toward z=-30 unlocks the doors and makes him call the nurse.
        WalkTo(player, new Vector3(0f, 0f, -30f), 0f, 3.5f);

        // He calls Nurse Heideltraut, who searches, chases and catches the player at her catch position
        Assert.False(patient.areaDoors[0].locked);
        RunUntil(() => nurse.state == NurseHeideltraut.States.Chasing);
        RunUntil(() => nurse.progressionStates == NurseHeideltraut.ProgressionStates.Catch);
        // The catch puts the player exactly on her catch point at (3,0,3).
        Assert.Equal(nurse.catchPosition.position, player.transform.position);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("HeideltrautCatch"));
        nurse.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        // Assert.Same requires the very SceneTransitionObject the builder created, not one with an
        // equal scene name.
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
        // With a single spawn point, the glass must appear at (-6,0,12).
        Assert.Equal(patient.waterSpawnpoints[0].position, patient.glassOfWater.transform.position);
        WalkTo(player, patient.glassOfWater.transform.position, 1f);
        Interact(player, patient.glassOfWater.transform.position);
        Assert.True(player.HasItem(GeneralPickup.PickupType.GlassOfWater));
        WalkTo(player, patient.transform.position, 2f);
        Interact(player, patient.transform.position + Vector3.up * .5f);
        Assert.True(ProgressionManager.toiletPatientHasWater);
        // Checks the flag both in ProgressionManager and as it was written to
        // Save/Progression.xml.
        Assert.Contains("\"HasWater\" type=\"System.Boolean\" value=\"True\"", System.IO.File.ReadAllText("Save/Progression.xml"));
        Assert.True(patient.bell.activeSelf);
        WalkTo(player, patient.bell.transform.position, 2f);
        Interact(player, patient.bell.transform.position);
        Assert.True(nurse.bellRung);
        // Waits until Unity reports the patient destroyed, which makes == null true.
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
        // The therapy must reach a shake intensity of exactly 20 before the transition.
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
        // Five seconds are allowed for the player's reaction line after her death.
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

    /// <summary>
    /// Once she reaches Encountering3, the player walks within 1.5 of the first seat and sits. The
    /// helper then waits for Briefing, so the therapy or generator path follows from there.
    /// </summary>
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

    [Fact]
    public void J27_Cafeteria()
    {
        // Sauer rolls in and waits in the freezer; the player turns down the birthday wish and is caught in the kitchen
        (ChefSauer sauer, BirthdayPatient patient, PlayerController player) = VisitCafeteria();
        Ask(player, patient, BirthdayPatient.ProgressionStates.Encounter2);
        // Walks 4 s toward z=30; the radius of 0 makes the time the limit.
        WalkTo(player, new Vector3(0f, 0f, 30f), 0f, 4f);
        Assert.Equal(BirthdayPatient.ProgressionStates.Waiting2_Depressed, patient.progressionStates);
        WalkTo(player, patient.transform.position, 2.5f);
        Ask(player, patient, BirthdayPatient.ProgressionStates.WaitingForSoup);
        // Refusing the wish renames him.
        Assert.Equal("Sad Birthday Patient", patient.npcName);
        WalkTo(player, new Vector3(0f, 0f, 32f), 1f);
        sauer.StartPatrolling();
        // One second toward z=70 takes the player past Sauer's patrol point into the kitchen.
        WalkTo(player, new Vector3(0f, 0f, 70f), 0f, 1f);
        RunUntil(() => sauer.progressionStates == ChefSauer.ProgressionStates.Overwhelming);
        Assert.True(player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("SauerCatch"));
        sauer.NextScene();
        RunUntil(() => ActiveScene == "Transition_Lore");
        Assert.Same(sauer.toSickroom, SceneTransition.currentTransition);

        // The recipe: the player takes its spices, seasons Sauer from behind, sits down and is served at each point
        (sauer, patient, player) = VisitCafeteria();
        // The crown flag is set for the visits that follow.
        ProgressionManager.dokhuHasCrown = true;
        Ask(player, patient, BirthdayPatient.ProgressionStates.WaitingForSeasoning);
        // Only spices whose type appears in the recipe are collected; Array.IndexOf returning -1
        // skips the rest.
        foreach (SpicePickup spice in UnityEngine.Object.FindObjectsOfType<SpicePickup>())
        {
            if (Array.IndexOf(patient.recipe, spice.spiceType) < 0) continue;
            WalkTo(player, spice.transform.position, 1f);
            Interact(player, spice.transform.position);
        }
        WalkTo(player, sauer.transform.position, 2f);
        Interact(player, sauer.transform.position + Vector3.up * .5f);
        Assert.True(patient.IsSoupSeasoned());
        Sit(player, patient.playerChair);
        // One pass per serving point, two here. At each point the test waits for Serving, places
        // the soup, checks that the point's child soup is shown, and gives 2.1 s before the next.
        foreach (Transform point in sauer.servingPoints)
        {
            RunUntil(() => sauer.progressionStates == ChefSauer.ProgressionStates.Serving);
            sauer.PlaceSoup();
            Assert.True(point.GetChild(0).gameObject.activeSelf);
            Host.Run(2.1f);
        }
        Assert.Equal(ChefSauer.ProgressionStates.GoingBackToKitchen, sauer.progressionStates);
        // Interacts with the first served soup, which records the seasoned soup and leads to a
        // transition.
        Interact(player, sauer.servingPoints[0].GetChild(0).position);
        Assert.True(ProgressionManager.soupWasSeasoned);
        RunUntil(() => ActiveScene == "Transition_Lore");

        // Next time, with soup and crown done, sitting down for the soup unlocks BIRTHDAY_BOYS
        (sauer, patient, player) = VisitCafeteria();
        Assert.False(patient.crown.activeSelf);
        Ask(player, patient, BirthdayPatient.ProgressionStates.WaitingForSeasoning);
        Sit(player, patient.playerChair);
        // GetAchievement returns whether the call succeeded and puts the state in achieved; both
        // must be true.
        Assert.True(Steamworks.SteamUserStats.GetAchievement("BIRTHDAY_BOYS", out bool achieved) && achieved);
    }

    /// <summary>
    /// Loads the cafeteria, Sauer rolls in (the scene's trigger), warps to the freezer and the player's line runs out
    /// </summary>
    static (ChefSauer, BirthdayPatient, PlayerController) VisitCafeteria()
    {
        Load("Cafeteria", Cafeteria);
        ChefSauer sauer = Find<ChefSauer>();
        sauer.RollToCafeteria();
        RunUntil(() => sauer.progressionStates == ChefSauer.ProgressionStates.Waiting2 && Find<DialogueManager>().textDisplay.text == "What the fuck?");
        Host.Run(2.5f);
        return (sauer, Find<BirthdayPatient>(), Find<PlayerController>());
    }

    /// <summary>
    /// Talks to the birthday patient (the recipe the second time) until he reaches the state
    /// </summary>
    static void Ask(PlayerController player, BirthdayPatient patient, BirthdayPatient.ProgressionStates state)
    {
        while (patient.progressionStates != state)
        {
            Interact(player, patient.transform.position + Vector3.up * .5f);
            RunUntil(() => patient.progressionStates == state || ((IInteractable)patient).CanInteract);
        }
    }

    /// <summary>
    /// Walks to within 1.5 of the seat, sits, and waits until the player is seated. A final step
    /// follows before the caller goes on.
    /// </summary>
    static void Sit(PlayerController player, Seat seat)
    {
        WalkTo(player, seat.transform.position, 1.5f);
        Interact(player, seat.transform.position);
        RunUntil(() => player.IsSitting());
        Host.Step();
    }

    #region Scenes

    /// <summary>
    /// Randolph starts at z=10 and patrols at z=20. His syringes and keycard start hidden, and each
    /// exit has its own transition.
    /// </summary>
    static void Office()
    {
        GameScenes.Base();
        Randolph randolph = Npc<Randolph>(new Vector3(0f, 0f, 10f));
        randolph.officeLocation = Point(6f, 12f);
        randolph.patrolPoints = new[] { Point(0f, 20f) };
        (randolph.liverSyringe, randolph.psycheSyringe, randolph.keycard) = (Hidden("LiverSyringe"), Hidden("PsycheSyringe"), Hidden("Keycard"));
        (randolph.toSickroom, randolph.toPrison) = (To("Sickroom"), To("Prison"));
    }

    static void Sickward()
    {
        GameScenes.Base();
        // The nurse starts far behind at z=-80. Her spawn, exit spawn and catch points decide
        // where each path brings her in.
        NurseHeideltraut nurse = Npc<NurseHeideltraut>(new Vector3(0f, 0f, -80f));
        (nurse.spawnpoint, nurse.exitSpawnpoint, nurse.catchPosition) = (Point(0f, -40f), Point(0f, 30f), Point(3f, 3f));
        nurse.patrolPoints = new[] { Point(0f, 0f) };
        (nurse.toCafeteria, nurse.toCafeteriaBell, nurse.toElectroshockWard) = (To("Cafeteria"), To("Cafeteria"), To("ElectroshockWard"));

        ToiletPatient patient = Npc<ToiletPatient>(new Vector3(0f, 0f, 8f));
        patient.nurse = nurse;
        patient.toiletLocation = Point(0f, 20f);
        // The glass is a GeneralPickup typed as GlassOfWater, which is what HasItem checks.
        patient.glassOfWater = Item<GeneralPickup>("GlassOfWater").gameObject;
        patient.glassOfWater.GetComponent<GeneralPickup>().pickupType = GeneralPickup.PickupType.GlassOfWater;
        patient.waterSpawnpoints = new[] { Point(-6f, 12f) };
        patient.areaDoors = new[] { Item<Door>("AreaDoor") };
        patient.areaDoors[0].doorOpening = Clips();
        patient.toiletSFX = GameScenes.Add<AudioSource>("Toilet");
        Bell bell = Item<Bell>("Bell");
        bell.transform.position = new Vector3(3f, 1f, 14f);
        // Ringing the bell calls nurse.BellRung, which sets the bellRung flag the test reads.
        bell.onRing.AddListener(nurse.BellRung);
        patient.bell = bell.gameObject;
        patient.bell.SetActive(false);
    }

    /// <summary>
    /// This overload takes no arguments, which is why Load can take ElectroshockWard as a
    /// parameterless builder beside the helper of the same name.
    /// </summary>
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
        // The seat uses its own transform as the sitting point.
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
        // The generator door starts locked and must be unlocked by Anne's death.
        anne.generatorDoor.locked = true;
        anne.yellowKeycard = Hidden("YellowKeycard");
        (anne.toPrison, anne.toSickroom) = (To("Prison"), To("Sickroom"));
    }

    /// <summary>
    /// Builds Sauer at z=50 with his freezer at z=40 and a patrol point at z=70. The patient and
    /// the shared chair stand near the origin. There are two serving points, each with a hidden
    /// soup, and four spices with a distributer that has two pantry and two freezer spawn points.
    /// </summary>
    static void Cafeteria()
    {
        GameScenes.Base();
        ChefSauer sauer = Npc<ChefSauer>(new Vector3(0f, 0f, 50f));
        (sauer.backWheels, sauer.frontWheels) = (new GameObject("BackWheels").transform, new GameObject("FrontWheels").transform);
        (sauer.cafeteriaDestination, sauer.freezerSpawnpoint) = (Point(0f, 60f), Point(0f, 40f));
        (sauer.wheelsSFX, sauer.cookingSFX) = (GameScenes.Add<AudioSource>("Wheels"), GameScenes.Add<AudioSource>("Cooking"));
        (sauer.steamClosedVFX, sauer.steamOpenVFX) = (Vfx(), Vfx());
        (sauer.placeSoupSFX, sauer.dontSeasonMeSFX, sauer.getOutSFX, sauer.serveSFX, sauer.screamSFX, sauer.screamInPotSFX) = (Clips(), Clips(), Clips(), Clips(), Clips(), Clips());
        sauer.soupInHand = Hidden("SoupInHand");
        sauer.patrolPoints = new[] { Point(0f, 70f) };
        sauer.toSickroom = To("Sickroom");

        BirthdayPatient patient = Npc<BirthdayPatient>(new Vector3(1.5f, 0f, 1.5f));
        patient.sauer = sauer;
        patient.crown = new GameObject("Crown");
        // The same chair is given to both the patient and Sauer.
        patient.playerChair = sauer.playerChair = Item<Seat>("Chair");
        patient.playerChair.transform.position = new Vector3(-1.5f, 0f, 1.5f);
        patient.playerChair.sittingTransform = patient.playerChair.transform;
        sauer.servingPoints = new[] { Point(-1.5f, 4f), Point(1.5f, 4f) };
        // Each serving point gets an inactive soup as its first child at local origin; J27 reads
        // GetChild(0) for that soup.
        foreach (Transform point in sauer.servingPoints)
        {
            Fleischsuppe soup = Item<Fleischsuppe>("Fleischsuppe");
            (soup.birthdayPatient, soup.toBackyard) = (patient, To("Backyard"));
            soup.transform.SetParent(point, false);
            soup.gameObject.SetActive(false);
        }

        SpiceDistributer distributer = GameScenes.Add<SpiceDistributer>("SpiceDistributer");
        distributer.birthdayPatient = patient;
        distributer.pantrySpawnpoints = new System.Collections.Generic.List<Transform> { Point(-4f, 20f), Point(-4f, 24f) };
        distributer.freezerSpawnpoints = new System.Collections.Generic.List<Transform> { Point(4f, 30f), Point(4f, 34f) };
        // Creates four spices typed 0 to 3 by casting the loop index to SpiceType.
        for (int i = 0; i < 4; i++)
        {
            SpicePickup spice = Item<SpicePickup>("Spice");
            spice.spiceType = (SpicePickup.SpiceType)i;
            distributer.spices.Add(spice);
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Names the NPC after its type. The viewMask of ~0 covers every layer, and the stopping
    /// distance is 1 unless a builder changes it.
    /// </summary>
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

    static Transform Point(float x, float z)
    {
        Transform point = new GameObject("Point").transform;
        point.position = new Vector3(x, 0f, z);
        return point;
    }

    static GameObject Hidden(string name)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// A transition asset that holds only the scene name.
    /// </summary>
    static SceneTransitionObject To(string scene)
    {
        SceneTransitionObject transition = ScriptableObject.CreateInstance<SceneTransitionObject>();
        transition.nextScene = scene;
        return transition;
    }

    /// <summary>
    /// One placeholder clip per sound collection.
    /// </summary>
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

    /// <summary>
    /// Counts 1/60 s per step, so the default 60 s is at most 3600 frames. With mustHappen false it
    /// returns without asserting.
    /// </summary>
    static void RunUntil(Func<bool> condition, float seconds = 60f, bool mustHappen = true)
    {
        for (float t = 0f; t < seconds && !condition(); t += 1f / 60f) Host.Step();
        if (mustHappen) Assert.True(condition());
    }

    #endregion
}
