/// <summary>
/// Something with a prompt text, an availability flag and an action.
/// </summary>
public interface IInteractable
{
    string Prompt { get; }
    bool CanInteract { get; }

    void Interact();
}
