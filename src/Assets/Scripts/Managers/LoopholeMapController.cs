/*
 * Drives the loophole map screen, where the view glides between connected nodes and the player
 * picks an area to load. Start fills in a knowledge counter and hides the icons of keycards not
 * yet held. Each frame, Update moves toward the current node and reads keys or a direction built
 * up by HandleNavigationInput. It then steps to an active neighbour if one matches. On a confirm
 * input it loads that node's map once, with a fade and a ramping screen effect.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class LoopholeMapController : MonoBehaviour
{
    public LoopholeMapNode currentNode;
    [Header("SFX")]
    public AudioClip select;
    public AudioClip enter;
    private AmbienceManager ambienceManager;
    [Header("VFX")]
    public LoopholeVFX loopholeVFX;
    [Header("UI")]
    public TextMeshProUGUI itemsOfKnowledgeDisplay;
    public GameObject greenKeycard;
    public GameObject yellowKeycard;
    public GameObject purpleKeycard;
    public GameObject redKeycard;
    public GameObject turquoiseKeycard;
    private enum Directions
    {
        None,
        TopRight,
        BottomRight,
        BottomLeft,
        TopLeft
    }
    /// <summary>
    /// Mouse and stick input are added up here until the total is long enough to pick a direction.
    /// </summary>
    private Vector2 directionVector = Vector2.zero;
    private Directions chosenDirection;
    /// <summary>
    /// Set once a map load has started, so further confirm input cannot load again.
    /// </summary>
    private bool isEntering;
    private void Start()
    {
        ambienceManager = Manager.GetInstance<AmbienceManager>();
        // The total of 9 is fixed text here and is not read from ProgressionManager.
        itemsOfKnowledgeDisplay.text = string.Format("Items of Knowledge: {0}/9", ProgressionManager.GetNumObtainedNewspapers());
        if (!ProgressionManager.HasKeycard(Keycard.KeycardType.Green))
        {
            greenKeycard.SetActive(value: false);
        }
        if (!ProgressionManager.HasKeycard(Keycard.KeycardType.Yellow))
        {
            yellowKeycard.SetActive(value: false);
        }
        if (!ProgressionManager.HasKeycard(Keycard.KeycardType.Purple))
        {
            purpleKeycard.SetActive(value: false);
        }
        if (!ProgressionManager.HasKeycard(Keycard.KeycardType.Red))
        {
            redKeycard.SetActive(value: false);
        }
        if (!ProgressionManager.HasKeycard(Keycard.KeycardType.Turquoise))
        {
            turquoiseKeycard.SetActive(value: false);
        }
    }
    private void Update()
    {
        // Lerping by 5 times deltaTime closes a share of the remaining gap each frame, so motion
        // eases out. The target is 2 units above the node.
        base.transform.position = Vector3.Lerp(base.transform.position, currentNode.transform.position + Vector3.up * 2f, Time.deltaTime * 5f);
        LoopholeMapNode node = null;
        HandleNavigationInput();
        // Branches are tried in order, and only the first whose input is present and whose
        // neighbour exists and is active moves. A move clears the accumulated direction. If the
        // chosen neighbour is missing, chosenDirection stays set.
        if ((InputManager.GetWKeyDown() || InputManager.GetUpArrowDown() || chosenDirection == Directions.TopRight) && currentNode.TryGetTopRight(out node))
        {
            currentNode = node;
            ambienceManager.PlayGlobalSFX(select);
            directionVector = Vector2.zero;
            chosenDirection = Directions.None;
        }
        else if ((InputManager.GetDKeyDown() || InputManager.GetRightArrowDown() || chosenDirection == Directions.BottomRight) && currentNode.TryGetBottomRight(out node))
        {
            currentNode = node;
            ambienceManager.PlayGlobalSFX(select);
            directionVector = Vector2.zero;
            chosenDirection = Directions.None;
        }
        else if ((InputManager.GetSKeyDown() || InputManager.GetDownArrowDown() || chosenDirection == Directions.BottomLeft) && currentNode.TryGetBottomLeft(out node))
        {
            currentNode = node;
            ambienceManager.PlayGlobalSFX(select);
            directionVector = Vector2.zero;
            chosenDirection = Directions.None;
        }
        else if ((InputManager.GetAKeyDown() || InputManager.GetLeftArrowDown() || chosenDirection == Directions.TopLeft) && currentNode.TryGetTopLeft(out node))
        {
            currentNode = node;
            ambienceManager.PlayGlobalSFX(select);
            directionVector = Vector2.zero;
            chosenDirection = Directions.None;
        }
        // Navigation above still runs after entering; only this confirm step is blocked.
        if (isEntering || (!InputManager.GetEKeyDown() && !InputManager.GetEnterKeyDown() && !InputManager.GetLMBDown() && !InputManager.GetCrossButtonDown()))
        {
            return;
        }
        ambienceManager.PlayGlobalSFX(enter);
        MapManager.Load(currentNode.targetMap, fade: true, 0.5f);
        StartCoroutine(VFX());
        isEntering = true;
    }

    private void HandleNavigationInput()
    {
        // Mouse deltas are scaled by 0.01, while the stick is scaled by deltaTime. A fully held
        // stick therefore needs about 4 seconds to reach the threshold.
        directionVector.x += InputManager.GetMouseDeltaX() * 0.01f;
        directionVector.y += InputManager.GetMouseDeltaY() * 0.01f;
        directionVector.x += InputManager.GetLeftStickX() * Time.deltaTime;
        directionVector.y += InputManager.GetLeftStickY() * Time.deltaTime;
        // Below length 4 no direction is chosen, and any earlier choice is kept.
        if (!(directionVector.magnitude < 4f))
        {
            // Each diagonal covers 45 degrees on either side, so the four cones cover every
            // direction. On a boundary the earlier test wins: (4,0) is exactly 45 degrees from
            // (1,1) and gives TopRight, while (3,-3) gives BottomRight.
            if (Vector2.Angle(directionVector, new Vector2(1f, 1f)) <= 45f)
            {
                chosenDirection = Directions.TopRight;
            }
            else if (Vector2.Angle(directionVector, new Vector2(1f, -1f)) <= 45f)
            {
                chosenDirection = Directions.BottomRight;
            }
            else if (Vector2.Angle(directionVector, new Vector2(-1f, -1f)) <= 45f)
            {
                chosenDirection = Directions.BottomLeft;
            }
            else if (Vector2.Angle(directionVector, new Vector2(-1f, 1f)) <= 45f)
            {
                chosenDirection = Directions.TopLeft;
            }
        }
    }

    private IEnumerator VFX()
    {
        loopholeVFX.enabled = true;
        float t = 0f;
        while (t <= 1f)
        {
            // Intensity ramps at half speed, reaching 1 in about two seconds.
            t += Time.deltaTime * 0.5f;
            loopholeVFX.intensity = t;
            yield return null;
        }
    }
}
