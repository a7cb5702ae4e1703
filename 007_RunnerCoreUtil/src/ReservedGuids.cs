/*
 * Two fixed Guid values, parsed once from string literals when the class initializes, then shared
 * read-only.
 */
using System;

namespace Runner.Core.Util
{
    public static class ReservedGuids
    {
        public static readonly Guid NoLaunchGuidForMessage = new Guid("00000000-0000-0000-0000-000000000000");
        public static readonly Guid RunnerContactGuid = new Guid("11111111-1111-1111-1111-111111111111");
    }
}
