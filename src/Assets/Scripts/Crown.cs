/*
 * The paper crown stays in the scene only after the soup was seasoned and before it was taken.
 * Taking it plays dialogue, records and saves that it was obtained, then removes the object.
 */
using UnityEngine;

public class Crown : MonoBehaviour, IInteractable {
	string IInteractable.Prompt => "Take Crown";
	bool IInteractable.CanInteract => true;

	void Start()
	{
		if (!ProgressionManager.soupWasSeasoned || ProgressionManager.crownWasObtained) {
			Destroy(gameObject);
		}
	}

	void IInteractable.Interact() {
		DialogueManager manager = Manager.GetInstance<DialogueManager>();
		
		manager.TalkPlayer(new string[] {
			"It's the birthday patient's paper crown",
			"What is it doing here?",
			"Maybe he wants to give it to me for seasoning the soup?",
		});

		manager.PlayerThinkSFX();

		ProgressionManager.crownWasObtained = true;

		ProgressionManager.Save();

		Destroy(gameObject);
	}
}
