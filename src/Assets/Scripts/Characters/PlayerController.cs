using System.Collections;
using UnityEngine;

public class PlayerController : ControllableCharacter
{
    [Header("Camera")]
    public Camera cam;
    public float lookSpeed = 0.1f;
    public float maxPitch = 80f;
    public float handheldShakeFrequency = 0.5f;
    public float handheldShakeIntensity = 0.5f;
    public LoopholeVFX loopholeVFX;

    [Header("Abilities")]
    public bool canMove = true;
    public bool canRun = true;
    public bool canCrouch = true;
    public float runSpeed = 2f;
    public float crouchSpeed = .5f;
    public float crouchCameraOffset = .8f;

    [Header("Area")]
    public bool isOffLimits;

    [Header("Interaction")]
    public float interactionDistance = 3f;
    public LayerMask interactionMask = ~0;

    [Header("Items")]
    public AudioClip pickUpSFX;

    public bool IsMoving { get; private set; }
    public bool IsWalkingOrRunning => IsMoving && !isCrouching;

    private GeneralPickup.PickupType items;

    private bool isCrouching;
    private bool isFrozen;
    private bool isOverwhelmed;
    private bool isInMenu;

    private Seat seat;
    private bool isSitting;
    private bool isTransitioning;
    private Vector3 standingPosition;

    private float pitch;
    private float shakeTime;
    private Vector3 cameraPosition;

    private IInteractable lookedAtInteractable;
    private InteractionManager interactionManager;
    private MenuManager menuManager;

    #region Base Methods

    protected override void CCStart()
    {
        cameraPosition = cam.transform.localPosition;
        interactionManager = Manager.GetInstance<InteractionManager>();
        menuManager = Manager.GetInstance<MenuManager>();
    }

    protected override void CCUpdate()
    {
        bool hasControl = !isFrozen && !isOverwhelmed && !isInMenu;

        #region Movement
        Vector2 input = Vector2.zero;
        if (hasControl && canMove && !IsSittingOrTransitioning())
        {
            input = Vector2.ClampMagnitude(new Vector2(
                InputManager.CombineResultsSum(InputManager.GetWASDX, InputManager.GetLeftStickX),
                InputManager.CombineResultsSum(InputManager.GetWASDY, InputManager.GetLeftStickY)), 1f);
        }
        IsMoving = input.magnitude > 0f;
        isCrouching = hasControl && canCrouch && InputManager.CombineButtonResultsOr(InputManager.GetLeftControl, InputManager.GetSquareButton);
        bool isRunning = canRun && !isCrouching && InputManager.CombineButtonResultsOr(InputManager.GetLeftShift, InputManager.GetRT);

        if (ct.enabled)
        {
            float speed = movementSpeed * (isCrouching ? crouchSpeed : isRunning ? runSpeed : 1f);
            Move((transform.right * input.x + transform.forward * input.y) * speed, true, false);
            SimulateGravity();
        }
        #endregion

        #region Look
        if (hasControl)
        {
            float sensitivity = lookSpeed * SettingsManager.sensitivity;
            transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y + InputManager.CombineResultsSum(InputManager.GetMouseDeltaX, InputManager.GetRightStickX) * sensitivity, 0f);
            pitch = Mathf.Clamp(pitch - InputManager.CombineResultsSum(InputManager.GetMouseDeltaY, InputManager.GetRightStickY) * sensitivity, -maxPitch, maxPitch);
        }

        // Handheld camera shake
        shakeTime += Time.deltaTime * handheldShakeFrequency;
        float shakeX = (Mathf.PerlinNoise(shakeTime, 0f) - .5f) * handheldShakeIntensity;
        float shakeY = (Mathf.PerlinNoise(0f, shakeTime) - .5f) * handheldShakeIntensity;
        cam.transform.localEulerAngles = new Vector3(pitch + shakeX, shakeY, 0f);
        cam.transform.localPosition = Vector3.Lerp(cam.transform.localPosition, cameraPosition + (isCrouching ? Vector3.down * crouchCameraOffset : Vector3.zero), Time.deltaTime * 10f);
        #endregion

        #region Interaction
        IInteractable interactable = null;
        if (hasControl && Physics.Raycast(new Ray(cam.transform.position, cam.transform.forward), out RaycastHit hit, interactionDistance, interactionMask))
        {
            hit.transform.TryGetComponent(out interactable);
        }
        if (interactable != null && !interactable.CanInteract) interactable = null;

        // On looking away, show the highest-priority registered interaction's prompt again, or clear it
        if (interactable != null) interactionManager.ShowPrompt(interactable);
        else if (lookedAtInteractable != null) interactionManager.FindHighestPriorityInteraction();
        lookedAtInteractable = interactable;

        if (hasControl && InputManager.CombineButtonResultsOr(InputManager.GetEKeyDown, InputManager.GetLMBDown, InputManager.GetCrossButtonDown))
        {
            if (interactable != null) interactable.Interact();
            else interactionManager.Interact();
        }
        #endregion

        if (isSitting && !seat.locked && hasControl && InputManager.CombineButtonResultsOr(InputManager.GetSpacebarDown, InputManager.GetCircleButtonDown))
        {
            GetUp();
        }

        if (hasControl && menuManager && InputManager.CombineButtonResultsOr(InputManager.GetTabKeyDown, InputManager.GetOptionsButtonDown))
        {
            isInMenu = true;
            Time.timeScale = 0f;
            menuManager.SwitchToLayerIfInGame(menuManager.inGameMenuLayer);
        }
    }

    #endregion

    #region Items

    public bool HasItem(GeneralPickup.PickupType item)
    {
        return (items & item) == item;
    }

    public void PickUp(GeneralPickup.PickupType item)
    {
        items |= item;
        PickUpSFX();
    }

    public void Discard(GeneralPickup.PickupType item)
    {
        items &= ~item;
    }

    public void PickUpSFX()
    {
        cb.PlayOneShot(pickUpSFX);
    }

    public void UseAnesthetics()
    {
        Discard(GeneralPickup.PickupType.Anesthetics);
    }

    #endregion

    #region Sitting

    public void Sit(Seat seat)
    {
        this.seat = seat;
        standingPosition = transform.position;
        StartCoroutine(InternalSit());
    }

    private IEnumerator InternalSit()
    {
        isTransitioning = true;
        ct.enabled = false;
        yield return StartCoroutine(MoveTo(seat.sittingTransform, 1f));
        isTransitioning = false;
        isSitting = true;
    }

    public void GetUp()
    {
        if (!isSitting) return;

        isSitting = false;
        Teleport(standingPosition);
    }

    public bool IsSitting()
    {
        return isSitting;
    }

    public bool IsSittingOrTransitioning()
    {
        return isSitting || isTransitioning;
    }

    #endregion

    #region Control

    public void Freeze(bool val)
    {
        isFrozen = val;
    }

    public void Overwhelm(string animation, Transform position = null)
    {
        isOverwhelmed = true;
        if (position != null) Teleport(position.position, position.eulerAngles.y);
        animator.CrossFadeInFixedTime(animation, .2f);
    }

    public void UseLoophole(Transform loopholePosition)
    {
        isFrozen = true;
        ct.enabled = false;
        StartCoroutine(MoveTo(loopholePosition, 2f));
    }

    public void ExitMenu()
    {
        isInMenu = false;
        Time.timeScale = 1f;
        menuManager.HideLayers();
    }

    public CharacterController GetCharacterController()
    {
        return ct;
    }

    private IEnumerator MoveTo(Transform target, float duration)
    {
        Vector3 startPosition = transform.position;
        Quaternion startRotation = transform.rotation;
        float t = 0f;
        while (t < 1f)
        {
            t += Time.deltaTime / duration;
            transform.position = Vector3.Lerp(startPosition, target.position, t);
            transform.rotation = Quaternion.Lerp(startRotation, Quaternion.Euler(0f, target.eulerAngles.y, 0f), t);
            yield return null;
        }
    }

    #endregion
}
