/// <summary>
/// Holds the game's current phase.
/// </summary>
public class StateManager {
    private string currentState;

    /// <summary>
    /// Gets the current phase.
    /// </summary>
    public string GetCurrentState() {
        return currentState;
    }

    /// <summary>
    /// Enters a phase.
    /// </summary>
    public void SetState(string state) {
        currentState = state;
    }
}
