namespace PlayerShotsPlugin
{
    /// <summary>The storyboards of the shot chart template.</summary>
    public enum TitleWindowStoryboardTypes
    {
        Stopped,
        AppearanceSb,
        DisappearanceSb,
        IdleSb
    }
}
