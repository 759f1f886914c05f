// Plain stand-in for Unity's Input System: an action that the player performs, and an asset that references it.
namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        // The player's press: seen as performed on the next frame only.
        public void Perform() => _performedFrame = Time.frameCount + 1;
        public bool WasPerformedThisFrame() => _performedFrame == Time.frameCount;

        private int _performedFrame = -1;
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}
