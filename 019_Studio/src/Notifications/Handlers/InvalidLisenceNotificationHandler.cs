using System.Reactive;
using QLicense;
using Studio.Interactions;

namespace Studio.Notifications.Handlers;

/// <summary>
/// Reports an <see cref="InvalidLicenseNotification"/> to the user through
/// <see cref="MessageInteractions.CompetitiveLicenseError"/>, whose handler adds whether the local
/// licence or the demo mode can be used instead. It only reports: the result it passes on is
/// always a refusal, and no licence is checked, stored or made valid here.
/// </summary>
public sealed class InvalidLisenceNotificationHandler : IStudioNotificationHandler
{
    /// <inheritdoc/>
    public bool CanHandle(IStudioNotification notification) => notification is InvalidLicenseNotification;

    /// <inheritdoc/>
    public IObservable<Unit> Handle(IStudioNotification notification)
    {
        if (notification is not InvalidLicenseNotification invalidLicense)
        {
            throw new ArgumentException(
                $"{nameof(InvalidLisenceNotificationHandler)} handles only {nameof(InvalidLicenseNotification)}.",
                nameof(notification));
        }

        var refusal = new LicenseValidationResult(LicenseStatus.Invalid, invalidLicense.Message);

        return MessageInteractions.CompetitiveLicenseError.Handle(refusal);
    }
}
