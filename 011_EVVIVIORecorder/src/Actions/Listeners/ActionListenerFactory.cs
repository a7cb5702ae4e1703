/*
 * Maps each recorder mode to its registration and builds action listeners on request. The
 * registrations are read into a dictionary only on first use, and when several share a mode,
 * DistinctBy keeps the first. Create looks the mode up and hands off to that registration's
 * factory.
 */
using BR.Recorder;

using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVIVIO.Recorder.Actions.Listeners
{
    public sealed class ActionListenerFactory : IActionListenerFactory
    {
        private readonly Lazy<Dictionary<RecorderOrPickerMode, ActionListenerRegistration>> _registrationsLazy;

        public ActionListenerFactory(IEnumerable<ActionListenerRegistration> registrations)
        {
            ArgumentNullException.ThrowIfNull(registrations);

            _registrationsLazy = new(() =>
                registrations
                    .DistinctBy(x => x.RecorderMode)
                    .ToDictionary(x => x.RecorderMode, x => x));
        }

        Dictionary<RecorderOrPickerMode, ActionListenerRegistration> Registrations => _registrationsLazy.Value;

        public IEnumerable<RecorderOrPickerMode> GetRegisteredModes()
        {
            return Registrations.Keys;
        }

        public IActionListener Create(RecorderOrPickerMode recorderMode)
        {
            // An unregistered mode throws NotSupportedException rather than returning null, so
            // callers should check GetRegisteredModes first.
            if (!Registrations.TryGetValue(recorderMode, out var registration))
            {
                throw new NotSupportedException($"The {recorderMode} mode is not supported.");
            }

            return registration.Factory.Create();
        }
    }
}
