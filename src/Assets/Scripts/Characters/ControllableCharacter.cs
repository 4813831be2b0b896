/*
 * Gives characters that move through a CharacterController a shared speed model, ground-hugging
 * movement, smoothed rotation, gravity and teleporting. A unitless multiplier, uniformSpeed, is
 * eased toward a target by Accelerate or toward zero by Decelerate each frame, and Move scales the
 * requested motion by it. The base CStart and CUpdate hooks are passed on to CCStart and CCUpdate,
 * so subclasses add their own layer beneath this one.
 */
using UnityEngine;

[RequireComponent(typeof(CharacterController))]
public abstract class ControllableCharacter : Character
{
    [Header("Movement")]
    public float movementSpeed = 5f;
    public float acceleration = 5f;
    public float deceleration = 4f;
    public float rotationSpeed = 10f;
    /// <summary>
    /// Speed multiplier applied by Move; the Accelerate helpers ease it toward 1 to 4, and
    /// SetUniformSpeed scales it by localScale.x.
    /// </summary>
    protected float uniformSpeed;
    /// <summary>
    /// Change in uniformSpeed made by the latest Accelerate or Decelerate call; for example, going
    /// from 0.20 to 0.28 stores 0.08.
    /// </summary>
    protected float uniformSpeedDelta { get; private set; }

    [Header("Physics")]
    public float gravityMultiplier = 1f;
    public LayerMask groundMask;

    protected CharacterController ct;
    /// <summary>
    /// Vertical speed built up by SimulateGravity; it is reset to zero whenever the controller
    /// reports it is grounded.
    /// </summary>
    private float velocity = 0f;
    protected Timer stateTimer = new Timer(3f);

    [Header("Statemachine")] public FSM.FiniteStateMachine fsm;
    public FSM.SubStateMachine ssm;

    protected void Awake()
    {
        base.Awake();
        ct = GetComponentInChildren<CharacterController>();
    }

    protected virtual void CCStart()
    {
    }

    protected override void CStart()
    {
        CCStart();
    }

    protected virtual void CCUpdate()
    {
    }

    protected override void CUpdate()   
    {
        CCUpdate();
    }

    protected void Accelerate(float targetUniformSpeed = 1f)
    {
        float oldSpeed = uniformSpeed;
        // Lerp with t = deltaTime * acceleration gives an exponential approach that never quite
        // reaches the target: at 60 fps with acceleration 5, t is about 0.083, so a speed of 0
        // becomes about 0.083 after one frame toward 1. If t reaches 1, Lerp clamps and the speed
        // jumps straight to the target.
        uniformSpeed = Mathf.Lerp(uniformSpeed, targetUniformSpeed, Time.deltaTime * acceleration);
        uniformSpeedDelta = uniformSpeed - oldSpeed;
    }

    protected void AccelerateToOne() => Accelerate(1f);

    protected void AccelerateToTwo() => Accelerate(2f);

    protected void AccelerateToThree() => Accelerate(3f);

    protected void AccelerateToFour() => Accelerate(4f);

    protected void Decelerate()
    {
        float oldSpeed = uniformSpeed;
        uniformSpeed = Mathf.Lerp(uniformSpeed, 0f, Time.deltaTime * deceleration);
        uniformSpeedDelta = uniformSpeed - oldSpeed;
    }

    protected void DecelerateHalf()
    {
        float oldSpeed = uniformSpeed;
        // Same easing as Decelerate at half the rate.
        uniformSpeed = Mathf.Lerp(uniformSpeed, 0f, Time.deltaTime * deceleration * .5f);
        uniformSpeedDelta = uniformSpeed - oldSpeed;
    }

    protected void Move(Vector3 motion, bool stickToGround = true, bool useUniformSpeed = true)
    {
        Vector3 dir = motion;
        // Keeps only the horizontal direction; the requested magnitude is taken back from motion
        // on the final Move.
        dir.Scale(new Vector3(1, 0, 1));
        dir.Normalize();

        // The ray starts at the capsule centre and reaches half the height plus 2, so ground up to
        // 2 units below the feet is found.
        if (stickToGround && Physics.Raycast(new Ray(transform.position + ct.center, Vector3.down), out RaycastHit hit, ct.height * .5f + 2f, groundMask))
        {
            // For a unit normal n, (n×d)×n equals d − n(d·n), the projection of d onto the ground
            // plane. It is not renormalised, so on slopes the step is slightly shorter.
            dir = Vector3.Cross(Vector3.Cross(hit.normal, dir), hit.normal);
        }

        // Displacement is direction × |motion| × multiplier × deltaTime, so motion is read as a
        // per-second velocity.
        ct.Move(dir * motion.magnitude * (useUniformSpeed ? uniformSpeed : 1f) * Time.deltaTime);
    }

    protected void Rotate(Vector3 absoluteMovementVector)
    {
        absoluteMovementVector.Scale(new Vector3(1, 0, 1));
        transform.rotation = Quaternion.Lerp(transform.rotation,
            Quaternion.LookRotation(absoluteMovementVector.normalized, Vector3.up), Time.deltaTime * rotationSpeed);
    }

    protected void Rotate(bool invert = false)
    {
        // Zeroes the y of the inherited currentMotionVector in place before facing along it.
        currentMotionVector.Scale(new Vector3(1, 0, 1));
        transform.rotation = Quaternion.Lerp(transform.rotation,
            Quaternion.LookRotation(currentMotionVector.normalized*(invert ? -1 : 1), Vector3.up), Time.deltaTime * rotationSpeed);
    }

    protected void SimulateGravity()
    {
        if (!ct.enabled) return;
        velocity += Physics.gravity.y * gravityMultiplier * Time.deltaTime;
        // Once grounded, the accumulated fall speed is discarded, so the Move below is zero that
        // frame.
        if (ct.isGrounded) velocity = 0f;
        ct.Move(Vector3.up * velocity * Time.deltaTime);
    }

    public void Teleport(Vector3 newPosition)
    {
        // CharacterController keeps its own position, so it is disabled while the transform is set
        // to stop the teleport being overridden.
        ct.enabled = false;
        transform.position = newPosition;
        ct.enabled = true;
    }

    public void Teleport(Vector3 newPosition, float newYRotation)
    {
        ct.enabled = false;
        transform.position = newPosition;
        transform.eulerAngles = new Vector3(0f, newYRotation, 0f);
        ct.enabled = true;
    }

    protected bool GetUniformSpeedZero()
    {
        // Compares against a small threshold because Decelerate's Lerp only approaches zero.
        return uniformSpeed <= 0.001f;
    }

    protected bool HasStateTimerRunOut()
    {
        return stateTimer.HasTimerRunOut();
    }

    protected void ResetStateTimer(float time)
    {
        stateTimer = new Timer(time);
    }

    protected void ResetStateTimer(float minTime, float maxTime)
    {
        stateTimer = new Timer(Random.Range(minTime, maxTime));
    }

    public void SetUniformSpeed(float speed)
    {
        uniformSpeed = speed * transform.localScale.x;
    }
}
