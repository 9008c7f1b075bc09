/// <summary>
/// The game's phases.
/// </summary>
public class GameStates {
    /// <summary>
    /// The phase in which the player drives.
    /// </summary>
    public readonly string actionPhase = "actionPhase";
}
