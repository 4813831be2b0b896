/*
 * A roaming threat driven mostly by sound. After Activate, it alternates between idling and
 * walking to random patrol points on random timers, screaming and stepping on timers of their own.
 * Charge sends it straight at the player, faster and louder. Once it is close and its state timer
 * has run out, it deactivates.
 */
using UnityEngine;

public class RoamingSickness : MonoBehaviour
{
    public AudioClipCollectionObject screams;
    public AudioClipCollectionObject footstepsBase;
    public AudioClipCollectionObject footstepsSickness;
    public Transform[] patrolPoints;

    int patrolIdx = 0;

    private AudioSource audioSource;

    private Timer screamTimer = new Timer(1.0f);
    private Timer footstepTimer = new Timer(0.9f);

    private bool active;
    
    enum States
    {
        Idling,
        Walking,
        Charging
    };

    private States state = States.Idling;
    private Timer stateTimer = new Timer(1.0f);

    private PlayerController player;

    private void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        player = FindObjectOfType<PlayerController>();
    }

    private void Update()
    {
        if (!active)
        {
            return;
        }

        switch (state)
        {
            case States.Idling:
                Scream();
                if (stateTimer.HasTimerRunOut())
                {
                    state = States.Walking;
                    // A walk gets a random length of 4 to 10, and the idle after it 2 to 4. The
                    // first idle uses the initial length of 1.
                    stateTimer = new Timer(Random.Range(4.0f, 10.0f));
                }
                break;
            case States.Walking:
                Scream();
                Footsteps();

                // Moves at 5 units per second. Within 1 unit of the point, a random point is
                // picked, possibly the same one. The int overload excludes Length, so the index
                // stays in range.
                transform.position = Vector3.MoveTowards(transform.position, patrolPoints[patrolIdx].position, Time.deltaTime * 5.0f);

                if (Vector3.Distance(transform.position, patrolPoints[patrolIdx].position) <= 1.0f)
                {
                    patrolIdx = Random.Range(0, patrolPoints.Length);
                }

                if (stateTimer.HasTimerRunOut())
                {
                    state = States.Idling;
                    stateTimer = new Timer(Random.Range(2.0f, 4.0f));
                }
                break;
            case States.Charging:
                Scream(1.5f, 3.0f);
                Footsteps(0.3f, 0.5f);

                transform.position = Vector3.MoveTowards(transform.position, player.transform.position, Time.deltaTime * 25.0f);

                // Charge does not restart stateTimer, so this exit needs the player within 5 units
                // and whatever timer was running to have expired.
                if (Vector3.Distance(transform.position, player.transform.position) <= 5.0f && stateTimer.HasTimerRunOut())
                {
                    active = false;
                }
                break;
        }
    }

    private void Scream(float intervalMin = 3.0f, float intervalMax = 6.0f)
    {
        if (screamTimer.HasTimerRunOut())
        {
            // The pitch is set on the source, so it also applies to footsteps until the next
            // scream.
            audioSource.pitch = Random.Range(0.9f, 1.1f);
            audioSource.PlayOneShot(screams.Get());

            screamTimer = new Timer(Random.Range(intervalMin, intervalMax));
        }
    }

    private void Footsteps(float intervalMin = 0.8f, float intervalMax = 1.2f)
    {
        if (footstepTimer.HasTimerRunOut())
        {
            // Two clips are layered at a 0.4 volume scale. Charging shortens the gap from 0.8–1.2
            // to 0.3–0.5.
            audioSource.PlayOneShot(footstepsBase.Get(), 0.4f);
            audioSource.PlayOneShot(footstepsSickness.Get(), 0.4f);

            footstepTimer = new Timer(Random.Range(intervalMin, intervalMax));
        }
    }

    public void Charge()
    {
        audioSource.PlayOneShot(screams.Get(), 2.0f);
        state = States.Charging;
    }

    public void Activate()
    {
        active = true;
    }

    public void UnlockFearlessAchievement()
    {
        ProgressionManager.UnlockAchievement("FEARLESS");
    }
}
