/*
 * Creates element pickers by mode from the registrations supplied to the constructor. The
 * registrations become a dictionary keyed by mode on first use, and each Create asks the matching
 * registration's factory for a picker.
 */
using BR.Recorder;

using System;
using System.Collections.Generic;
using System.Linq;

namespace EVVIVIO.Recorder.Picker
{
    public sealed class ElementPickerFactory : IElementPickerFactory
    {
        private readonly Lazy<Dictionary<RecorderOrPickerMode, ElementPickerRegistration>> _registrationsLazy;

        public ElementPickerFactory(IEnumerable<ElementPickerRegistration> registrations)
        {
            ArgumentNullException.ThrowIfNull(registrations);

            // As in ActionListenerFactory: read on first use, the first registration of a mode wins.
            _registrationsLazy = new(() =>
                registrations
                    .DistinctBy(x => x.PickerMode)
                    .ToDictionary(x => x.PickerMode, x => x));
        }

        public IEnumerable<RecorderOrPickerMode> GetRegisteredModes()
        {
            // The first call to either method builds the dictionary.
            return _registrationsLazy.Value.Keys;
        }

        public IElementPicker Create(RecorderOrPickerMode pickerMode)
        {
            if (!_registrationsLazy.Value.TryGetValue(pickerMode, out var registration))
            {
                // An unregistered mode throws NotSupportedException instead of returning null.
                throw new NotSupportedException($"The {pickerMode} mode is not supported.");
            }

            return registration.Factory.Create();
        }
    }
}
