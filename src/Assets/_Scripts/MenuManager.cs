/*
 * Runs the menu screen. On start it loads saved settings, shows the version, and sets the cursor
 * and the visible layer according to menuMode. It starts or continues a game by calling MapManager
 * while it zooms the menu art. Layers are shown one at a time by name, and hiding them locks the
 * cursor again.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One menu page, found by name; its visuals object is switched on and off.
/// </summary>
[System.Serializable]
public class MenuLayer
{
    public string name;
    public GameObject visuals;
    public GameObject defaultSelection;
}

public class MenuManager : Manager
{
    public enum MenuMode
    {
        Main,
        InGame,
        Credit
    }

    public RectTransform background;
    public RectTransform foreground;
    public AudioSource audioSource;
    public AudioClip startGameSFX;
    public GameObject layersBackground;
    public List<MenuLayer> layers;
    public string mainMenuLayer;
    public string inGameMenuLayer;
    public MenuMode menuMode;
    public TextMeshProUGUI versionDisplay;

    public SettingsManager settingsManager;

    EventSystem eventSystem;

    protected override void MStart()
    {
        // Settings are read into settingsManager first; the step is skipped silently when no
        // settings file exists.
        SaveManager.Load(settingsManager, "Settings", "", false);

        #region Version
        if (versionDisplay != null) versionDisplay.text = $"The Heilwald Loophole V{Application.version}";
        #endregion
        if (menuMode == MenuMode.Main)
        {
            InputManager.LockCursor(false);
            SwitchToLayer(mainMenuLayer);
            Time.timeScale = 1;
        }
        else if (menuMode == MenuMode.InGame)
        {
            HideLayers();
        }
        else if (menuMode == MenuMode.Credit)
        {
            InputManager.LockCursor(false);
        }
    }

    public void StartGame()
    {
        StartCoroutine(InternalStartGame());
        // MapManager.Load fades for about two seconds before it replaces the scene, so the zoom
        // and the sound play during the fade.
        MapManager.Load("Intro");
        audioSource.PlayOneShot(startGameSFX);
        // Deletes every save except Settings, so a new game drops the old progression and map
        // saves.
        SaveManager.Clear("Settings");
        HideLayers();
    }

    public void StartGameExploration()
    {
        StartGame();
        // Set after StartGame has cleared the saves, so this Save writes gameMode 1 into the new
        // Progression file.
        ProgressionManager.gameMode = 1;
        ProgressionManager.Save();
    }

    public void ContinueGame()
    {
        StartCoroutine(InternalStartGame());
        // Unlike StartGame, this clears no saves.
        MapManager.Load("LoopholeMap");
        audioSource.PlayOneShot(startGameSFX);
        HideLayers();
    }

    IEnumerator InternalStartGame()
    {
        float t = 0;
        while (t <= 1)
        {
            background.localScale = Vector3.one * (1 + t * 0.2f);
            foreground.localScale = Vector3.one * (1 + t * 0.3f);
            // In scaled time at 0.25 per second, over four seconds the background grows to 1.2
            // times its size and the foreground to 1.3 times.
            t += Time.deltaTime * 0.25f;
            yield return null;
        }
    }

    public void SwitchToLayer(string name)
    {
        // Hiding first leaves at most one layer visible. An unknown name leaves none visible, but
        // the cursor is still unlocked below.
        HideLayers();
        MenuLayer layer = layers.Find(x => x.name == name);
        if (layer != null)
        {
            layer.visuals.SetActive(true);
            layersBackground?.SetActive(true);
        }
        else
        {
   UnityEngine.Debug.LogWarning($"MenuLayer \"{name}\" does not exist!");
        }
        InputManager.LockCursor(false);
    }

    public void SwitchToLayerIfMain(string name)
    {
        if (menuMode == MenuMode.Main) SwitchToLayer(name);
    }

    public void SwitchToLayerIfInGame(string name)
    {
        if (menuMode == MenuMode.InGame) SwitchToLayer(name);
    }

    public void HideLayers()
    {
        foreach (MenuLayer layer in layers)
        {
            layer.visuals.SetActive(false);
        }
        InputManager.LockCursor(true);
        layersBackground?.SetActive(false);
    }

    public void HideAll()
    {
        foreach (MenuLayer layer in layers)
        {
            layer.visuals.SetActive(false);
        }
        InputManager.LockCursor(true);
        layersBackground?.SetActive(false);
    }

    public void ExitMenu()
    {
        player.ExitMenu();
    }
}
