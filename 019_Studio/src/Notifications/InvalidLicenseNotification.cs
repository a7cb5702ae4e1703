namespace Studio.Notifications;

/// <summary>
/// Tells the Studio that a licence was refused (no competitive licence could be had from the
/// Master server, say). It only carries the reason: nothing about it can make a licence valid.
/// </summary>
/// <param name="Message">Why the licence was refused.</param>
public sealed record InvalidLicenseNotification(string Message) : IStudioNotification;
