/*
 * Base class for scene managers: Awake records each instance in a static registry, caches the
 * scene's PlayerController in player, then calls MAwake, while Start and Update forward to MStart
 * and MUpdate. Subclasses override these hooks. GetInstance<T> returns the first registered
 * manager of type T, or null if there is none.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Manager : MonoBehaviour
{
    private static List<Manager> instances = new List<Manager>();

    protected PlayerController player;

    #region HF methods

    private void Awake()
    {
        instances.Add(this);

        player = FindObjectOfType<PlayerController>();
        MAwake();
    }

    protected virtual void MAwake() { }

    private void Start()
    {
        MStart();
    }

    protected virtual void MStart() { }

    private void Update()
    {
        MUpdate();
    }

    protected virtual void MUpdate() { }

    #endregion

    #region STATICS

    public static T GetInstance<T>() where T : Manager
    {
        foreach (Manager i in instances)
        {
            if (i is T)
            {
                return i as T;
            }
        }

        return null;
    }

    public static void ClearInstances()
    {
        instances.Clear();
        instances = new List<Manager>();
    }

    #endregion
}
