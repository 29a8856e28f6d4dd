/*
 * Supplies a clock for game code: local time shifted by an adjustable offset, which a console
 * command can set.
 */
using System.Collections.Generic;
using System;
using Opencoding.CommandHandlerSystem;

public static class TimeManager
{
    public static TimeSpan Offset { get; set; }

    public static DateTime Now
    {
        get
        {
            return DateTime.Now.Add(Offset);
        }
    }

    [CommandHandler(Description = "Applies an offset to Now")]
    static void SetHoursOffset(
        [Autocomplete(typeof(TimeManager), "Autocomplete")]
        int offset)
    {
        // Replaces any earlier offset rather than adding to it; negative hours move time back.
        Offset = TimeSpan.FromHours(offset);
    }

    public static IEnumerable<string> Autocomplete() { return new string[] { "1", "2", "4", "8", "16", "24" }; }
}
