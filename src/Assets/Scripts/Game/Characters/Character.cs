/*
 * Base component for characters. It finds its Animator in Awake and its AudioSource in Start, and
 * it randomizes the skin blend once. Each frame it eases the head-aim rig toward a look target and
 * records the latest displacement, then calls the subclass hook CUpdate. Subclasses extend it
 * through CStart, CUpdate, COnTriggerEnter and Die.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public abstract class Character : MonoBehaviour
{
    public enum VariableAnimations
    {
        Idle,
        Walk,
        Jog,
        Run,

        Dodge,
        ParryVertical,
        ParryHorizontal
    }

    [Header("Status")]
    public ResettableFloat hp = new ResettableFloat(100) { initialValue = 100, value = 100 };


    //Motion
    protected Animator animator;
    /// <summary>
    /// Holds the last non-zero per-frame displacement. Frames without movement leave it unchanged,
    /// so it keeps the previous direction after the character stops.
    /// </summary>
    protected Vector3 currentMotionVector;

    Vector3 lastPosition;


    //Head Aiming
    [Header("Head Aiming")]
    public Transform headAimTarget;
    public MultiAimConstraint headAimConstraint;
    /// <summary>
    /// Null means no look target, and Update then fades the aim weight toward zero.
    /// </summary>
    protected Transform currentLookAtTransform = null;


    //Vision
    [Header("Vision")]
    public Transform head;


    //Appearance
    [Header("Appearance")]
    public SkinnedMeshRenderer bodyRenderer;


    //SFX
    [Header("SFX")]
    public AudioClipCollectionObject footstepsSFX;
    public AudioClipCollectionObject overlayFootstepsSFX; //this option is for when you'd like an alternative something to play along with the footstep


    int footstepsTriplingPrevention = 0;
    public AudioClipCollectionObject damageSFX;

    protected AudioSource cb;
    public ResettableFloat damageThreshold;
    protected bool isOnLink = false;

    protected void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    void Start()
    {
        // cb is assigned only here, so Step needs Start to have run first.
        cb = GetComponentInChildren<AudioSource>();
        lastPosition = transform.position;
        UpdateAppearance();
        CStart();
    }

    protected virtual void CStart()
    {

    }

    protected virtual void CUpdate()
    {

    }

    void Update()
    {
        if (headAimConstraint != null)
        {
            if (currentLookAtTransform != null)
            {
                // A factor of deltaTime*10 eases both the target and the weight; at 60 fps each
                // frame closes about a sixth of the remaining gap.
                headAimTarget.position = Vector3.Lerp(headAimTarget.position, currentLookAtTransform.position, Time.deltaTime * 10);
                headAimConstraint.weight = Mathf.Lerp(headAimConstraint.weight, 1, Time.deltaTime * 10);
            }
            else
            {
                headAimConstraint.weight = Mathf.Lerp(headAimConstraint.weight, 0, Time.deltaTime * 10);
            }
        }

        if (transform.position != lastPosition)
        {
            currentMotionVector = transform.position - lastPosition;
        }
        lastPosition = transform.position;

        CUpdate();
    }

    //Look
    public void LookAt(Transform lookAtTarget)
    {
        currentLookAtTransform = lookAtTarget;
    }

    public void StopLookingAt()
    {
        currentLookAtTransform = null;
    }

    //Appearance
    protected void UpdateAppearance()
    {
        // Characters without a body renderer keep their default look.
        if (!bodyRenderer)
            return;

        MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        // Reading the current block first keeps the renderer's other per-instance properties, so
        // only _SkinBlendFactor is replaced, with a random value from 0 to 1.
        bodyRenderer.GetPropertyBlock(mpb);

        mpb.SetFloat("_SkinBlendFactor", Random.Range(0f, 1f));

        bodyRenderer.SetPropertyBlock(mpb);
    }

    protected virtual void COnTriggerEnter(Collider col)
    {

    }

    void OnTriggerEnter(Collider other)
    {
        // isOnLink follows trigger enter and exit for objects tagged Link, and subclasses still
        // get every trigger through COnTriggerEnter.
        if (other.gameObject.tag == "Link")
        {
            isOnLink = true;
        }

        COnTriggerEnter(other);
    }

    void OnTriggerExit(Collider other)
    {
        if (other.gameObject.tag == "Link")
        {
            isOnLink = false;
        }
    }

    public virtual IEnumerator Die()
    {
        yield return null;
    }

    //SFX
    public void Step(float volume)
    {
        cb.PlayOneShot(footstepsSFX.Get(), volume);

        // The optional overlay clip plays together with the footstep at 90% of its volume.
        if (overlayFootstepsSFX) cb.PlayOneShot(overlayFootstepsSFX.Get(), volume * 0.9f);
    }
}
