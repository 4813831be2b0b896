// The start's part of Unity: builds the objects that the game's scene files hold, from the game's real classes.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class GameScenes
{
    /// <summary>
    /// Maps each scene name to the method that builds its objects, and Program calls it before
    /// loading MainMenu. Only MainMenu and Intro are mapped here, so OfficeArea, which Program
    /// waits for, gets no builder from this class.
    /// </summary>
    public static void Register()
    {
        Host.Scenes["MainMenu"] = MainMenu;
        Host.Scenes["Intro"] = Intro;
    }

    #region Scenes

    public static void MainMenu()
    {
        // The main menu gets the managers and a Main-mode menu, but no player.
        Managers();
        Menu(MenuManager.MenuMode.Main);
    }

    public static void Intro()
    {
        // Base puts the player at the origin, so Randolph stands 5 units from it along z.
        Base();
        RandolphIntro randolph = Character<RandolphIntro>("Randolph", new Vector3(0f, 0f, 5f));
        randolph.npcName = "Randolph";
        // This gives 10 seconds of silence: 10 × 44100 = 441000 samples at 44100 Hz.
        randolph.talk = Clip("RandolphTalk", 10f);
    }

    /// <summary>
    /// The objects every area holds: the managers with their UI texts, the in-game menu and the player
    /// </summary>
    public static PlayerController Base()
    {
        // The order is managers, then the menu in InGame mode, then the player, which is returned
        // for the caller to adjust.
        Managers();
        Menu(MenuManager.MenuMode.InGame);
        return Player();
    }

    #endregion

    #region Objects

    public static void Managers()
    {
        // All managers share this one object, while each image, text and audio source they use
        // gets its own root object from Add.
        GameObject managers = new GameObject("Managers");
        managers.AddComponent<InputManager>();
        managers.AddComponent<ProgressionManager>();
        managers.AddComponent<DestructionManager>();

        MapManager map = managers.AddComponent<MapManager>();
        map.fader = Add<Image>("Fader");

        DialogueManager dialogue = managers.AddComponent<DialogueManager>();
        dialogue.background = Add<Image>("DialogueBackground");
        dialogue.nameDisplay = Add<TextMeshProUGUI>("DialogueName");
        dialogue.textDisplay = Add<TextMeshProUGUI>("DialogueText");

        InteractionManager interaction = managers.AddComponent<InteractionManager>();
        interaction.background = Add<Image>("PromptBackground");
        interaction.promptDisplay = Add<TextMeshProUGUI>("Prompt");

        AmbienceManager ambience = managers.AddComponent<AmbienceManager>();
        ambience.globalSFXSource = Add<AudioSource>("GlobalSFX");
        ambience.ambienceSourceA = Add<AudioSource>("AmbienceA");
        ambience.ambienceSourceB = Add<AudioSource>("AmbienceB");
        ambience.musicSourceA = Add<AudioSource>("MusicA");
        ambience.musicSourceB = Add<AudioSource>("MusicB");
        // The chained assignment sets both the ambience mode and the music mode to None.
        ambience.ambienceMode = ambience.musicMode = AmbienceManager.MusicMode.None;
    }

    public static MenuManager Menu(MenuManager.MenuMode mode)
    {
        // The menu's own object also takes its AudioSource and the SettingsManager below.
        MenuManager menu = Add<MenuManager>("Menu");
        menu.menuMode = mode;
        menu.background = Add<RectTransform>("MenuBackground");
        menu.foreground = Add<RectTransform>("MenuForeground");
        menu.audioSource = menu.gameObject.AddComponent<AudioSource>();
        menu.startGameSFX = Clip("StartGame");
        menu.layersBackground = new GameObject("LayersBackground");
        menu.layers = new List<MenuLayer>();
        // Each layer gets an object of the same name. mainMenuLayer and inGameMenuLayer then pick
        // two of them by name, and Settings is only listed.
        foreach (string layer in new[] { "Main", "InGame", "Settings" })
        {
            menu.layers.Add(new MenuLayer { name = layer, visuals = new GameObject(layer) });
        }
        menu.mainMenuLayer = "Main";
        menu.inGameMenuLayer = "InGame";
        menu.versionDisplay = Add<TextMeshProUGUI>("Version");
        menu.settingsManager = menu.gameObject.AddComponent<SettingsManager>();
        return menu;
    }

    public static PlayerController Player()
    {
        PlayerController player = Character<PlayerController>("Player", Vector3.zero);
        player.gameObject.tag = "Player";
        // Character<T> adds no CharacterController, so this needs one to come with
        // PlayerController. Its center is raised to (0, 1, 0).
        player.GetComponent<CharacterController>().center = Vector3.up;
        player.cam = Add<Camera>("Camera", player.transform);
        // Add parents with worldPositionStays false, so this 1.6 height is measured from the
        // player's position.
        player.cam.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        player.loopholeVFX = player.cam.gameObject.AddComponent<LoopholeVFX>();
        player.loopholeVFX.enabled = false;
        player.pickUpSFX = Clip("PickUp");
        return player;
    }

    /// <summary>
    /// A character with the animator and audio source that Character finds in its children
    /// </summary>
    public static T Character<T>(string name, Vector3 position) where T : Character
    {
        GameObject character = new GameObject(name);
        character.transform.position = position;
        character.AddComponent<Animator>();
        character.AddComponent<AudioSource>();
        // T is added last, so the Animator and AudioSource are already on the object when it looks
        // for them. The object's own transform stands in as the head.
        T component = character.AddComponent<T>();
        component.head = character.transform;
        return component;
    }

    public static T Add<T>(string name, Transform parent = null) where T : Component
    {
        GameObject gameObject = new GameObject(name);
        // Without a parent the object stays at the root. With one, false keeps its local values,
        // so it starts at the parent's origin.
        if (parent != null) gameObject.transform.SetParent(parent, false);
        return gameObject.AddComponent<T>();
    }

    public static AudioClip Clip(string name, float seconds = 1f)
    {
        // The clip is mono at 44100 Hz and not streamed. The cast truncates, so 1.5 seconds gives
        // 66150 samples.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    #endregion
}
