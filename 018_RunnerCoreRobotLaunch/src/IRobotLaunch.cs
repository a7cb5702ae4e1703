/*
 * Describes one robot launch: its fixed identifier, task status, start and end times, and whether
 * it is new.
 */
using System;
using Runner.Core.Statuses;

namespace Runner.Core.RobotLaunch
{
    public interface IRobotLaunch
    {
        Guid Guid { get; }
        TaskStatus Status { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        bool New { get; set; }
    }
}
