// Stands in for NGUI's NGUITools: only the sound volume that the game reads.
public static class NGUITools {
    /// <summary>
    /// The volume of the UI's sounds, 0 to 1.
    /// </summary>
    public static float soundVolume = 1f;
}
