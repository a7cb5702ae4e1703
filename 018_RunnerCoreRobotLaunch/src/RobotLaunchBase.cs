/*
 * Records a robot launch that serializes its identifier, status and times as JSON but leaves out
 * the newness flag, and gets a fresh identifier and Created status when constructed.
 */
using System;
using Newtonsoft.Json;
using Runner.Core.Statuses;
using Runner.Core.Util;

namespace Runner.Core.RobotLaunch
{
    public class RobotLaunchBase : IRobotLaunch
    {
        /// <summary>
        /// JsonProperty lets Newtonsoft.Json set this private setter when deserializing.
        /// </summary>
        [JsonProperty]
        public Guid Guid { get; private set; }
        [JsonProperty]
        public TaskStatus Status { get; set; }
        [JsonProperty]
        public DateTime Start { get; set; }
        [JsonProperty]
        public DateTime End { get; set; }
        [JsonIgnore]
        public bool New { get; set; }

        public RobotLaunchBase(bool newLaunch)
        {
            // Draws again until the identifier differs from the reserved no-launch value.
            do
            {
                Guid = Guid.NewGuid();
            }
            while (Guid == ReservedGuids.NoLaunchGuidForMessage);
            Status = TaskStatus.Created;
            New = newLaunch;
        }
    }
}
