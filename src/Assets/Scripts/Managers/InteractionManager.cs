/*
 * Keeps a list of the interactables that are currently available and shows the prompt of the one
 * with the highest priority. Register adds one entry per interactable and Unregister removes it,
 * and both recompute the chosen entry and refresh the prompt display at once. Interact runs the
 * chosen interactable and then unregisters it, so it must be registered again before it can be
 * used a second time.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InteractionManager : Manager
{
    public class Interaction
    {
        public IInteractable interactable;
        public string prompt;
        public int priority;

        public Interaction(IInteractable interactable, string prompt, int priority = 0)
        {
            this.interactable = interactable;
            this.prompt = prompt;
            this.priority = priority;
        }
    }

    [Header("Display")]
    public Image background;
    public TextMeshProUGUI promptDisplay;

    List<Interaction> interactionQueue;
    Interaction highestPriorityInteraction;

    #region Base Methods

    protected override void MStart()
    {
        interactionQueue = new List<Interaction>();
    }

    #endregion

    #region Methods

    public void Register(IInteractable interactable, string prompt, int priority = 0)
    {
        // An interactable that is already listed is ignored, even if the new prompt or priority
        // differs.
        if (!interactionQueue.Exists(x => x.interactable == interactable))
        {      
            interactionQueue.Add(new Interaction(interactable, prompt, priority));
            FindHighestPriorityInteraction();
        }
    }

    public void Unregister(IInteractable interactable)
    {
        interactionQueue.RemoveAll(x => x.interactable == interactable);
        FindHighestPriorityInteraction();
    }

    public void ShowPrompt(IInteractable interactable)
    {
        if (background != null)
        {
            // Uses a 60% alpha white, while FindHighestPriorityInteraction uses solid white; the
            // text comes from the interactable's own Prompt property, not from its registered
            // entry.
            background.color = new Color(1, 1, 1, 0.6f);
        }

        promptDisplay.text = interactable.Prompt;
    }

    public void HidePrompt()
    {
        if (background != null)
        {
            background.color = Color.clear;
        }

        promptDisplay.text = string.Empty;
    }

    public void Interact()
    {
        if (highestPriorityInteraction != null)
        {      
            highestPriorityInteraction.interactable.Interact();
            // Removal happens after Interact returns, and Unregister then selects and displays the
            // next highest entry, or clears the display if none is left.
            Unregister(highestPriorityInteraction.interactable);
        }
    }

    public void FindHighestPriorityInteraction()
    {
        if (interactionQueue.Count > 0)
        {
            int highestPriorityLevel = 0;
            int highestPriorityIndex = 0;

            for (int i = 0; i < interactionQueue.Count; i++)
            {
                // The comparison is strict and starts from 0, so among equal priorities the
                // earliest registered entry wins, and if every priority is 0 or below, index 0 is
                // chosen. Example: priorities [0, 2, 2] pick index 1.
                if (interactionQueue[i].priority > highestPriorityLevel)
                {
                    highestPriorityLevel = interactionQueue[i].priority;
                    highestPriorityIndex = i;
                }
            }

            highestPriorityInteraction = interactionQueue[highestPriorityIndex];

            if (background != null)
            {
                background.color = Color.white;
            }
            promptDisplay.text = highestPriorityInteraction.prompt;
        }
        else
        {
            highestPriorityInteraction = null;

            if (background != null)
            {
                background.color = Color.clear;
            }          
            promptDisplay.text = string.Empty;
        }
    }

    #endregion
}
