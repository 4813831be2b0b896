using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Each test builds or loads a scene, advances time with Host.Run or Host.Step, and checks the
/// resulting state.
/// </summary>
public class CoreTests : GameTest
{
    [Fact]
    public void J1_MainMenu()
    {
        // A map save is written first, so that starting exploration can be seen deleting it while
        // Settings.xml remains.
        Directory.CreateDirectory("Save");
        File.WriteAllText("Save/Map.xml", "<Branch name=\"SaveTree\" />");
        Load("MainMenu");
        MenuManager menu = Find<MenuManager>();
        Assert.True(menu.layers.Find(x => x.name == "Main").visuals.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal("The Heilwald Loophole V1.0", menu.versionDisplay.text);

        // Console output is captured to read the missing-layer message. It is then restored to
        // stdout with AutoFlush.
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        menu.SwitchToLayer("Credits");
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("MenuLayer \"Credits\" does not exist!", log.ToString());
        // Switching to a missing layer still hides every layer.
        Assert.DoesNotContain(menu.layers, x => x.visuals.activeSelf);

        // Start Exploration: a new game with the saves but the settings cleared, in exploration mode
        menu.settingsManager.SetSensitivity(2f);
        menu.StartGameExploration();
        Assert.False(File.Exists("Save/Map.xml"));
        Assert.True(File.Exists("Save/Settings.xml"));
        Host.Run(3f);
        Assert.Equal("Intro", ActiveScene);
        // Exploration mode is 1. J2 shows the default is 0.
        Assert.Equal(1, ProgressionManager.gameMode);

        // In game, the menu is hidden until it is opened
        menu = Find<MenuManager>();
        Assert.DoesNotContain(menu.layers, x => x.visuals.activeSelf);
        menu.SwitchToLayerIfInGame(menu.inGameMenuLayer);
        Assert.True(menu.layers.Find(x => x.name == "InGame").visuals.activeSelf);
        menu.ExitMenu();
        Assert.DoesNotContain(menu.layers, x => x.visuals.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Load("MainMenu");
        Find<MenuManager>().ContinueGame();
        Host.Run(3f);
        Assert.Equal("LoopholeMap", ActiveScene);
    }

    /// <summary>
    /// Minimal savable that saves its tree under the name "Tree". Load replaces the tree with the
    /// loaded one.
    /// </summary>
    private class SavedTree : ISavable, ILoadable
    {
        public SaveTree tree = new SaveTree();

        public bool Save(out SaveTree tree, out string name)
        {
            (tree, name) = (this.tree, "Tree");
            return true;
        }

        public void Load(in SaveTree tree) => this.tree = tree;
    }

    [Fact]
    public void J2_ProgressIsSavedAndLoaded()
    {
        // No save: the defaults stay, and the area is unlocked and saved
        Load("Sickward", GameScenes.Managers);
        Assert.Equal(new List<string> { "Sickward" }, ProgressionManager.unlockedAreas);
        Assert.Equal(0, ProgressionManager.gameMode);
        Assert.True(File.Exists("Save/Progression.xml"));

        Dictionary<FieldInfo, object> saved = new Dictionary<FieldInfo, object>();
        // Every public static int, float and bool is set away from its value: 21, 12.5 or the
        // flipped bool. Other types are skipped, so unlockedAreas is checked only by its own
        // asserts.
        foreach (FieldInfo field in typeof(ProgressionManager).GetFields(BindingFlags.Public | BindingFlags.Static))
        {
            object value = field.GetValue(null) switch
            {
                int => 21,
                float => 12.5f,
                bool b => !b,
                _ => null,
            };
            if (value == null) continue;
            field.SetValue(null, value);
            saved[field] = value;
        }
        ProgressionManager.Save();

        // After the reset, matching values can only have come from Progression.xml.
        NewRun();
        Load("Cafeteria", GameScenes.Managers);
        foreach (var (field, value) in saved)
        {
            // Floats are compared to one decimal place.
            if (value is float f) Assert.Equal(f, (float)field.GetValue(null), 1);
            else Assert.Equal(value, field.GetValue(null));
        }
        // Loading a new area appends it after the existing ones and rewrites the save.
        Assert.Equal(new List<string> { "Sickward", "Cafeteria" }, ProgressionManager.unlockedAreas);
        Assert.Contains("Cafeteria", File.ReadAllText("Save/Progression.xml"));

        // A branch holding an engine type or an enum comes back as it was saved
        SavedTree tree = new SavedTree();
        tree.tree.AddBranch(new SaveTreeBranch("Spot", new Vector3(1f, 2.5f, -3f)));
        tree.tree.AddBranch(new SaveTreeBranch("Mode", MenuManager.MenuMode.InGame));
        SaveManager.Save(tree);
        SaveManager.Load(tree, "Tree", "", true);
        // A single & makes both GetBranch calls run, so both out variables are assigned.
        Assert.True(tree.tree.GetBranch("Spot", out SaveTreeBranch spot) & tree.tree.GetBranch("Mode", out SaveTreeBranch mode));
        Assert.Equal(new Vector3(1f, 2.5f, -3f), spot.value);
        Assert.Equal(MenuManager.MenuMode.InGame, mode.value);
    }

    [Fact]
    public void J3_SettingsPersist()
    {
        Load("MainMenu");
        Find<MenuManager>().settingsManager.SetSensitivity(2f);
        // The setting is written to Settings.xml as soon as it changes.
        Assert.Contains("Sensitivity", File.ReadAllText("Save/Settings.xml"));

        NewRun();
        // The run reset gives back the default of 1 until MainMenu reads the saved 2.
        Assert.Equal(1f, SettingsManager.sensitivity);
        Load("MainMenu", GameScenes.MainMenu);
        Assert.Equal(2f, SettingsManager.sensitivity);
        Host.Scenes["Sickward"] = () => GameScenes.Base();
        MapManager.Load("Sickward", false);
        Host.Step();
        PlayerController player = Find<PlayerController>();
        Mouse.current.delta.Set(new Vector2(10f, 0f));
        Host.Step();
        // Yaw is delta × lookSpeed × sensitivity. For example, 10 × lookSpeed × 2, compared to
        // three decimal places.
        Assert.Equal(10f * player.lookSpeed * 2f, player.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void J4_LoadingMaps()
    {
        Load("Base", () =>
        {
            GameScenes.Base();
            // Set before the scene starts, so the fader begins opaque.
            UnityEngine.Object.FindObjectOfType<MapManager>().fadeInOnStart = true;
        });
        Image fader = Find<MapManager>().fader;
        Assert.True(fader.color.a > 0.9f);

        // No Save/Map.xml: LoadSaved does nothing
        MapManager.LoadSaved();
        Host.Run(3f);
        Assert.Equal(1, SceneManager.sceneCount);

        MapManager.LoadAsyncAdditive("Cafeteria");
        Host.Run(0.1f);
        Assert.True(SceneManager.GetSceneByName("Cafeteria").isLoaded);
        // The save records Cafeteria as loaded. After it is unloaded, LoadSaved(false) brings it
        // back within one step.
        SaveManager.Save(Find<MapManager>());
        MapManager.UnloadAsync("Cafeteria");
        Host.Run(0.1f);
        Assert.False(SceneManager.GetSceneByName("Cafeteria").isLoaded);
        MapManager.LoadSaved(false);
        Host.Step();
        Assert.True(SceneManager.GetSceneByName("Cafeteria").isLoaded);

        // With fade: the fader goes black over two seconds, then the map loads
        MapManager.Load("Sickward");
        Host.Run(1f);
        Assert.Equal("Base", ActiveScene);
        // One second into the two-second fade, alpha is about 0.5.
        Assert.InRange(fader.color.a, 0.4f, 0.6f);
        Host.Run(1.1f);
        Assert.Equal("Sickward", ActiveScene);
        // The single-scene load also drops the additive Cafeteria.
        Assert.Equal(1, SceneManager.sceneCount);

        // Records Sickward, which becomes previousScene after the next load.
        MapManager.SetPreviousScene();
        MapManager.Load("Cafeteria", false);
        Host.Step();
        Assert.Equal("Cafeteria", ActiveScene);
        Assert.Equal("Sickward", MapManager.previousScene);

        MapManager.Reload(false);
        Host.Step();
        Assert.Equal("Base", ActiveScene);
        MapManager.Reload();
        Host.Run(4.1f);
        Assert.Equal("Base", ActiveScene);

        // The map fades in from black as it starts
        fader = Find<MapManager>().fader;
        Assert.True(fader.color.a > 0.9f);
        Host.Run(2.1f);
        Assert.Equal(0f, fader.color.a);
        MapManager.Blackscreen();
        // Blackscreen sets alpha to 1 without waiting a frame.
        Assert.Equal(1f, fader.color.a);

        // Quitting waits for the two-second fade. It has not happened at 1 s but has at 2.1 s.
        Find<MapManager>().NonStaticQuit();
        Host.Run(1f);
        Assert.False(Host.IsQuitting);
        Host.Run(1.1f);
        Assert.True(Host.IsQuitting);
    }

    [Fact]
    public void J5_Transitions()
    {
        foreach (string scene in new[] { "Transition_Lore", "Transition" })
        {
            Host.Scenes[scene] = () =>
            {
                GameScenes.Base();
                GameScenes.Add<SceneTransition>("SceneTransition").textDisplay = GameScenes.Add<TMPro.TextMeshProUGUI>("Text");
            };
        }
        // A chained assignment, so both scenes use the same bare builder.
        Host.Scenes["Cafeteria"] = Host.Scenes["Courtyard"] = () => GameScenes.Base();
        SceneTransitionObject transition = ScriptableObject.CreateInstance<SceneTransitionObject>();
        transition.nextScene = "Cafeteria";
        transition.text = "Days later, in the kitchen";

        // A transition object: its text is shown for its reading time, then its next scene loads
        Load("Sickward", () => GameScenes.Base());
        MapManager.Transition(transition);
        // 2.1 s covers the fade before the transition scene loads.
        Host.Run(2.1f);
        Assert.Equal("Transition_Lore", ActiveScene);
        Assert.Equal("Days later, in the kitchen", Find<SceneTransition>().textDisplay.text);
        Assert.Equal("Sickward", MapManager.previousScene);
        // The text is still up at read time + 1.9 s and gone by read time + 2.2 s.
        Host.Run(DialogueManager.CalculateReadTime(transition.text) + 1.9f);
        Assert.Equal("Transition_Lore", ActiveScene);
        Host.Run(0.3f);
        Assert.Equal("Cafeteria", ActiveScene);

        // A transition by name is saved, and the Transition scene goes on to it
        MapManager.Transition("Courtyard");
        Host.Run(2.1f);
        Assert.Equal("Transition", ActiveScene);
        Host.Run(2.1f);
        Assert.Equal("Courtyard", ActiveScene);
        // The transition by name leaves its target in Transition.xml.
        Assert.Contains("Courtyard", File.ReadAllText("Save/Transition.xml"));

        MapManager.TransitionInstantly(transition);
        // The instant variant loads within one step, with no fade.
        Host.Step();
        Assert.Equal("Transition_Lore", ActiveScene);
        Assert.Equal("Courtyard", MapManager.previousScene);
    }

    [Fact]
    public void J6_LoopholeMap()
    {
        Load("Sickward", GameScenes.Managers);
        ProgressionManager.unlockedAreas.Add("OfficeArea");
        ProgressionManager.ObtainKeycard(Keycard.KeycardType.Green);
        ProgressionManager.ObtainNewspaper(Newspaper.NewspaperType.Office_Sickroom);
        ProgressionManager.ObtainNewspaper(Newspaper.NewspaperType.Office_Prison);

        Host.Scenes["Sickward"] = () => GameScenes.Base();
        Host.Scenes["LoopholeMap"] = () =>
        {
            GameScenes.Managers();
            LoopholeMapController map = GameScenes.Add<LoopholeMapController>("Map");
            map.loopholeVFX = map.gameObject.AddComponent<LoopholeVFX>();
            map.itemsOfKnowledgeDisplay = GameScenes.Add<TMPro.TextMeshProUGUI>("Items");
            map.select = GameScenes.Clip("Select");
            map.greenKeycard = new GameObject("Green");
            map.yellowKeycard = new GameObject("Yellow");
            map.purpleKeycard = new GameObject("Purple");
            map.redKeycard = new GameObject("Red");
            map.turquoiseKeycard = new GameObject("Turquoise");
            // Nodes lie on the diagonal (x, 0, x). Each starts with its missing-exploration marker
            // playing.
            LoopholeMapNode Node(string area, float x)
            {
                LoopholeMapNode node = GameScenes.Add<LoopholeMapNode>(area);
                node.transform.position = new Vector3(x, 0f, x);
                node.targetMap = area;
                node.missingExplorationVFX = GameScenes.Add<ParticleSystem>("Marker", node.transform);
                node.missingExplorationVFX.Play();
                return node;
            }
            LoopholeMapNode office = map.currentNode = Node("OfficeArea", 0f);
            office.topRight = Node("Sickward", 10f);
            // Only Sickward links back to the office. Cafeteria is not unlocked and is expected
            // hidden.
            office.topRight.bottomLeft = office;
            office.bottomRight = Node("Cafeteria", -10f);
        };
        MapManager.Load("LoopholeMap", false);
        Host.Step();
        LoopholeMapController map = Find<LoopholeMapController>();
        LoopholeMapNode office = map.currentNode, sickward = office.topRight;
        Assert.Equal("Items of Knowledge: 2/9", map.itemsOfKnowledgeDisplay.text);
        Assert.True(map.greenKeycard.activeSelf);
        Assert.False(map.yellowKeycard.activeSelf);
        Assert.False(office.bottomRight.gameObject.activeSelf);
        Assert.False(office.missingExplorationVFX.gameObject.activeSelf);
        Assert.True(sickward.missingExplorationVFX.isPlaying);
        Assert.True(Steamworks.SteamUserStats.GetAchievement("RANDOLPHS_OFFICE", out bool achieved) && achieved);

        // Keys, arrows, mouse and stick move between the unlocked nodes
        Press(Keyboard.current.dKey);
        Assert.Same(office, map.currentNode);
        Press(Keyboard.current.wKey);
        Assert.Same(sickward, map.currentNode);
        Press(Keyboard.current.downArrowKey);
        Assert.Same(office, map.currentNode);
        // A mouse delta up and to the right moves toward the top-right node. The stick down and to
        // the left moves back.
        Mouse.current.delta.Set(new Vector2(300f, 300f));
        Host.Step();
        Mouse.current.delta.Set(Vector2.zero);
        Assert.Same(sickward, map.currentNode);
        Gamepad.current.leftStick.Set(new Vector2(-1f, -1f));
        Host.Run(0.2f);
        Gamepad.current.leftStick.Set(Vector2.zero);
        Assert.Same(office, map.currentNode);
        Press(Keyboard.current.upArrowKey);
        // Five moves: W, down arrow, mouse, stick and up arrow. D played nothing.
        Assert.Equal(5, Find<AmbienceManager>().globalSFXSource.oneShots.FindAll(x => x == map.select).Count);

        // Entering the node loads its map
        Press(Gamepad.current.crossButton);
        Host.Run(2.1f);
        Assert.True(map.loopholeVFX.enabled);
        Assert.Equal("Sickward", ActiveScene);
    }

    /// <summary>
    /// An area with the Receptionist at the desk in front of the player, and a voice-acted trigger behind
    /// </summary>
    private static void Reception()
    {
        GameScenes.Base();
        Receptionist receptionist = GameScenes.Character<Receptionist>("Receptionist", new Vector3(0f, 0f, 2.5f));
        receptionist.npcName = "Receptionist";
        // Lifts the controller's capsule one unit, level with the look point at height 1 used by
        // the tests.
        receptionist.GetComponent<CharacterController>().center = Vector3.up;
        VoiceActingDialogueTrigger trigger = GameScenes.Add<VoiceActingDialogueTrigger>("VoiceTrigger");
        // Placed where J7 teleports the player at z = -30.
        trigger.transform.position = new Vector3(0f, 1f, -30f);
        trigger.GetComponent<BoxCollider>().isTrigger = true;
        trigger.interlocuter = receptionist;
        trigger.audioSource = trigger.gameObject.AddComponent<AudioSource>();
        trigger.voiceActing = ScriptableObject.CreateInstance<VoiceActingDialogue>();
        // A 10 s clip, with subtitles at 0 s and 0.4 s.
        trigger.voiceActing.voiceActing = GameScenes.Clip("Voice", 10f);
        trigger.voiceActing.subtitles.Add(new VoiceActingDialogue.Subtitle(0f, "One"));
        trigger.voiceActing.subtitles.Add(new VoiceActingDialogue.Subtitle(0.4f, "Two"));
    }

    [Fact]
    public void J7_Dialogue()
    {
        Load("DentalFacility", Reception);
        PlayerController player = Find<PlayerController>();
        Receptionist receptionist = Find<Receptionist>();
        DialogueManager dialogue = Find<DialogueManager>();
        // Waiting2 is the state in which talking starts Encounter1.
        receptionist.progressionStates = Receptionist.ProgressionStates.Waiting2;

        // Talking shows the NPC's name and line; right-click skips to the next line
        Interact(player, new Vector3(0f, 1f, 2.5f));
        Assert.Equal("Receptionist", dialogue.nameDisplay.text);
        Assert.Equal("You think you don't, huh?", dialogue.textDisplay.text);
        Host.Run(0.5f);
        Press(Mouse.current.rightButton);
        Assert.Equal("Well, let me check...", dialogue.textDisplay.text);

        // Walking away cancels
        Keyboard.current.sKey.Press();
        Host.Run(3f);
        Keyboard.current.sKey.Release();
        Assert.Equal(Receptionist.ProgressionStates.Waiting2, receptionist.progressionStates);
        Assert.Equal("", dialogue.textDisplay.text);

        // Every line for its reading time, then Advance
        player.Teleport(Vector3.zero);
        Press(Keyboard.current.eKey);
        // 26 s covers every line's read time. The move to Waiting3 comes a second later.
        Host.Run(26f);
        Assert.Equal(Receptionist.ProgressionStates.Encounter1, receptionist.progressionStates);
        Host.Run(1f);
        Assert.Equal(Receptionist.ProgressionStates.Waiting3, receptionist.progressionStates);

        // A persistent dialogue is not cancelled by walking away
        receptionist.RemindingOfAppointment();
        player.Teleport(new Vector3(0f, 0f, -20f));
        Host.Run(2.8f);
        Assert.Equal(Receptionist.ProgressionStates.Waiting2, receptionist.progressionStates);

        // The console's Cancel and Advance
        receptionist.Encounter1();
        DevConsole.Console.Execute("Cancel");
        Assert.Equal(Receptionist.ProgressionStates.Waiting2, receptionist.progressionStates);
        receptionist.Encounter1();
        DevConsole.Console.Execute("Advance");
        Assert.Equal(Receptionist.ProgressionStates.Waiting3, receptionist.progressionStates);

        dialogue.TalkPlayer("Where am I?");
        Host.Step();
        // A player line shows an empty name.
        Assert.Equal(("", "Where am I?"), (dialogue.nameDisplay.text, dialogue.textDisplay.text));

        // Voice-acted subtitles are timed from the clip and can't be skipped
        player.Teleport(new Vector3(0f, 0f, -30f));
        Host.Run(3.9f);
        Assert.Equal("One", dialogue.textDisplay.text);
        // Right-click leaves "One" in place. "Two" appears only at its own time.
        Press(Mouse.current.rightButton);
        Assert.Equal("One", dialogue.textDisplay.text);
        Host.Run(0.2f);
        Assert.Equal("Two", dialogue.textDisplay.text);
        Host.Run(6f);
        Assert.Equal("", dialogue.textDisplay.text);
    }

    [Fact]
    public void J8_Interaction()
    {
        Load("DentalFacility", () =>
        {
            Reception();
            FireDoor door = GameScenes.Add<FireDoor>("FireDoor");
            door.transform.position = new Vector3(20f, 0f, 0f);
            GameScenes.Add<RangeDetector>("Range", door.transform);
            GeneralPickup bucket = GameScenes.Add<GeneralPickup>("Bucket");
            (bucket.transform.position, bucket.prompt) = (new Vector3(17f, 1f, 0f), "Take bucket");
            bucket.gameObject.AddComponent<BoxCollider>();
        });
        PlayerController player = Find<PlayerController>();
        Receptionist receptionist = Find<Receptionist>();
        TMPro.TextMeshProUGUI prompt = Find<InteractionManager>().promptDisplay;

        // One that can't be used shows nothing, one that can shows its prompt; click or cross uses it
        LookAt(player, new Vector3(0f, 1f, 2.5f));
        // The receptionist's starting state offers no interaction, so no prompt is shown.
        Assert.Equal("", prompt.text);
        receptionist.progressionStates = Receptionist.ProgressionStates.Waiting2;
        Host.Step();
        Assert.Equal("Talk", prompt.text);
        Press(Mouse.current.leftButton);
        Assert.Equal(Receptionist.ProgressionStates.Encounter1, receptionist.progressionStates);
        Assert.Equal("", prompt.text);
        // After Cancel, the cross button starts the same dialogue again.
        DevConsole.Console.Execute("Cancel");
        Press(Gamepad.current.crossButton);
        Assert.Equal(Receptionist.ProgressionStates.Encounter1, receptionist.progressionStates);

        // The fire door registers its interaction in range, and E uses it
        player.Teleport(new Vector3(15f, 0f, 0f));
        Host.Step();
        Assert.Equal("Open", prompt.text);

        // Looking at another interactable shows its prompt; looking away brings the registered one back
        LookAt(player, new Vector3(17f, 1f, 0f));
        Assert.Equal("Take bucket", prompt.text);
        LookAt(player, new Vector3(15f, 1f, 5f));
        Assert.Equal("Open", prompt.text);
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        Press(Keyboard.current.eKey);
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        Assert.Contains("Opening", log.ToString());
        Assert.Equal("", prompt.text);
    }

    /// <summary>
    /// A trigger box across the corridor ahead of the player
    /// </summary>
    private static T Across<T>(float z) where T : Trigger
    {
        T trigger = GameScenes.Add<T>(typeof(T).Name);
        trigger.transform.position = new Vector3(0f, 1f, z);
        trigger.GetComponent<BoxCollider>().isTrigger = true;
        trigger.GetComponent<BoxCollider>().size = new Vector3(4f, 2f, 1f);
        return trigger;
    }

    [Fact]
    public void J9_AmbienceAndMusic()
    {
        // 60 s clips, so no clip ends during the test.
        AudioClip calm = GameScenes.Clip("Calm", 60f), chase = GameScenes.Clip("Chase", 60f), wind = GameScenes.Clip("Wind", 60f);
        Load("Courtyard", () =>
        {
            GameScenes.Base();
            // Trigger boxes at z = 3, 8, 13 and 18, each 1 deep and 4 wide.
            Across<MusicTrigger>(3f).music = calm;
            Across<MusicTrigger>(8f).music = chase;
            Across<MusicTrigger>(13f).music = chase;
            Across<AmbienceTrigger>(18f).ambience = wind;
        });
        AmbienceManager ambience = Find<AmbienceManager>();
        // Holds W, then waits a second for fades to settle.
        void Walk(float seconds)
        {
            Keyboard.current.wKey.Press();
            Host.Run(seconds);
            Keyboard.current.wKey.Release();
            Host.Run(1f);
        }

        // Walking in starts the music; the next clip cross-fades from the one source to the other
        Walk(0.7f);
        Assert.Equal((calm, true, 1f, 0f), (ambience.musicSourceA.clip, ambience.musicSourceA.isPlaying, ambience.musicSourceA.volume, ambience.musicSourceB.volume));
        Walk(1f);
        Assert.Equal((chase, 0f, 1f), (ambience.musicSourceB.clip, ambience.musicSourceA.volume, ambience.musicSourceB.volume));

        // The same clip again does not restart it
        float time = ambience.musicSourceB.time;
        Walk(1f);
        // At about z = 13.5 the player has passed the second chase trigger.
        Assert.Equal(13.5f, Find<PlayerController>().transform.position.z, 1);
        Assert.Equal(calm, ambience.musicSourceA.clip);
        // More than a second of progress shows the same clip kept playing instead of restarting.
        Assert.True(ambience.musicSourceB.time > time + 1f);

        Walk(1f);
        Assert.Equal((wind, 1f), (ambience.ambienceSourceA.clip, ambience.ambienceSourceA.volume));

        // Stopping fades out; global SFX play on their own source
        ambience.StopMusic();
        ambience.StopAmbience();
        // 1.1 s lets the fade-outs finish.
        Host.Run(1.1f);
        Assert.Equal((0f, 0f, 0f), (ambience.musicSourceA.volume, ambience.musicSourceB.volume, ambience.ambienceSourceA.volume));
        Find<DialogueManager>().playerThink = calm;
        Find<DialogueManager>().PlayerThinkSFX();
        Assert.Contains(calm, ambience.globalSFXSource.oneShots);
    }

    [Fact]
    public void J10_DevConsole()
    {
        Load("PatientHall", () =>
        {
            GameScenes.Base();
            foreach (Clock.Type type in new[] { Clock.Type.Main, Clock.Type.Preset })
            {
                Clock clock = GameScenes.Add<Clock>(type + "Clock");
                clock.gameObject.AddComponent<AudioSource>();
                clock.clockType = type;
                clock.animate = false;
                clock.shortPointer = GameScenes.Add<Transform>("Short", clock.transform);
                clock.longPointer = GameScenes.Add<Transform>("Long", clock.transform);
            }
        });
        Host.Scenes["Cafeteria"] = () => GameScenes.Base();
        Clock[] clocks = UnityEngine.Object.FindObjectsOfType<Clock>();

        // An instance binding runs on every live object of its type
        DevConsole.Console.Execute("Solve");
        // Solve sets Main to 10:59 and Preset to 8:00. The order of FindObjectsOfType is relied on
        // here.
        Assert.Equal(new[] { (Clock.Type.Main, 10, 59), (Clock.Type.Preset, 8, 0) }, Array.ConvertAll(clocks, x => (x.clockType, x.hours, x.minutes)));

        ProgressionManager.loopholesUsed = 7;
        DevConsole.Console.Execute("Save");
        // Save writes the changed static as value="7".
        Assert.Contains("value=\"7\"", File.ReadAllText("Save/Progression.xml"));

        // An unknown command is reported and changes nothing
        StringWriter log = new StringWriter();
        System.Console.SetOut(log);
        DevConsole.Console.Execute("Fly high");
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });
        // Only the first word is reported as the command.
        Assert.Contains("Unknown command \"Fly\"", log.ToString());
        Host.Run(2.1f);
        // After 2.1 s the scene and clocks are unchanged.
        Assert.Equal(("PatientHall", 10, 59), (ActiveScene, clocks[0].hours, clocks[0].minutes));

        // A static binding with its argument
        DevConsole.Console.Execute("Load Cafeteria");
        Host.Run(2.1f);
        Assert.Equal("Cafeteria", ActiveScene);
    }

    [Fact]
    public void J11_Achievements()
    {
        Load("Attic", GameScenes.Managers);
        static bool Achieved(string key) => Steamworks.SteamUserStats.GetAchievement(key, out bool achieved) && achieved;

        ProgressionManager.UnlockAchievement("FEARLESS");
        // Unlocking twice leaves the achievement achieved.
        ProgressionManager.UnlockAchievement("FEARLESS");
        Assert.True(Achieved("FEARLESS"));

        // An area is complete by its rules, and then its achievement is awarded
        Assert.False(ProgressionManager.IsAreaComplete("Attic") || ProgressionManager.IsAreaComplete("Sickward"));
        ProgressionManager.dokhuHasGregory = true;
        Assert.False(ProgressionManager.IsAreaComplete("Attic"));
        // The Attic needs dokhuHasGregory and these four areas unlocked. The Sickward also needs
        // toiletPatientHasWater.
        ProgressionManager.unlockedAreas.AddRange(new[] { "HausersLibrary", "ElectroshockWard", "Courtyard", "Cafeteria" });
        Assert.True(ProgressionManager.IsAreaComplete("Attic"));
        Assert.False(ProgressionManager.IsAreaComplete("Sickward"));
        ProgressionManager.toiletPatientHasWater = true;
        Assert.True(ProgressionManager.IsAreaComplete("Sickward"));
        Assert.False(ProgressionManager.IsAreaComplete("HausersLibrary"));
        ProgressionManager.ObtainKeycard(Keycard.KeycardType.Red);
        Assert.True(ProgressionManager.IsAreaComplete("HausersLibrary"));
        // IsAreaComplete itself awards the achievements. The Courtyard, never checked, stays
        // unawarded.
        Assert.True(Achieved("THE_ATTIC") && Achieved("THE_SICKWARD") && Achieved("HAUSERS_LIBRARY"));
        Assert.False(Achieved("THE_COURTYARD"));

        ProgressionManager.soupWasSeasoned = true;
        ProgressionManager.CheckForBirthdays();
        // Seasoned soup alone is not enough. dokhuHasCrown is needed as well.
        Assert.False(Achieved("BIRTHDAY_BOYS"));
        ProgressionManager.dokhuHasCrown = true;
        ProgressionManager.CheckForBirthdays();
        Assert.True(Achieved("BIRTHDAY_BOYS"));
    }

    private class Crumbling : MonoBehaviour, IDestructable
    {
        public bool crumbled;

        IEnumerator IDestructable.Destroy()
        {
            // Finishes one second after it starts.
            yield return new WaitForSeconds(1f);
            crumbled = true;
        }
    }

    [Fact]
    public void J23_DestructionManager()
    {
        Load("Sickward", GameScenes.Managers);
        GameObject wall = new GameObject("Wall");
        Crumbling crumbling = wall.AddComponent<Crumbling>();
        DestructionManager.Destroy(crumbling, wall);
        Host.Run(0.9f);
        // The wall survives until the coroutine ends. After that it is destroyed, and Unity's bool
        // conversion on the destroyed object gives false.
        Assert.True(wall && !crumbling.crumbled);
        Host.Run(0.2f);
        Assert.True(crumbling.crumbled);
        Assert.False(wall);
    }
}
