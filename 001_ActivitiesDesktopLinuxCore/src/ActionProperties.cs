/*
 * A record holding a settable action count that starts at zero; records compare equal when their
 * counts match.
 */
using Splat;

namespace Activities.Desktop.Linux.Core
{
    internal record ActionProperties
    {
        public int NActions { get; set; } = 0;
    }
}
