/*
 * Switches the ambience to the assigned clip when the trigger fires.
 */
using UnityEngine;

public class AmbienceTrigger : Trigger {

    public AudioClip ambience;

    public override bool OnTrigger() {
        Manager.GetInstance<AmbienceManager>().PlayAmbience(ambience);
        return true;
    }
}
