namespace Match3
{
    /// <summary>
    /// Names for why a gem went through a portal, in the terms the board views use.
    /// </summary>
    public static class GemTeleport
    {
        public static class PortalCause
        {
            /// <summary>
            /// Carried through by gravity: the gem fell into the portal entrance.
            /// </summary>
            public const GemWentThroughPortalEvent.Cause GravityBoost = GemWentThroughPortalEvent.Cause.Fall;

            /// <summary>
            /// Moved through by a swap (a glump or the home moshling walking through a portal).
            /// </summary>
            public const GemWentThroughPortalEvent.Cause Swap = GemWentThroughPortalEvent.Cause.Swap;
        }
    }
}
