/*
 * Maps each AnalyticType value to the string key sent with analytics events, through a static
 * dictionary that GetAnalyticKey reads. Most keys are the enum name in lower case. A few differ:
 * FACEBOOK_WRITE_PERMISSION maps to "facebook_write_permissions", and LOAD_END maps to
 * "load_complete". Changing a key string changes the event name that is reported, even if the enum
 * member stays the same.
 */
using System.Collections.Generic;

public static class AnalyticDescription {
    /// <summary>
    /// Members take implicit ordinals in declaration order, so inserting one shifts the integer
    /// value of every member after it.
    /// </summary>
    public enum AnalyticType {
        SESSION_START,
        ADX_AFFILIATE,
        MAIN_MENU,
        USER_INFO,
        FACEBOOK_WRITE_PERMISSION,
        TUTORIAL_CINEMATIC,
        LEVEL_STARTED,
        LEVEL_COMPLETED,
        DAILY_SPIN,
        FIFTH_LIFE_UNLOCKED,
        REQUEST_SENT,
        REQUEST_ACCEPTED,
        GATE_REACHED,
        GATE_UNLOCKED,
        BOOST_BOUGHT,
        SALE,
        CHEAT_SALE,
        STORY_WRITTEN_ON_FACEBOOK,
        GAME_ECONOMY,
        DEPRECATED_MESSAGE,
        LOAD_START,
        LOAD_END,
        LOAD_PROGRESS,
        PAYMENT_FUNNEL,
    }

    /// <summary>
    /// Every enum member has exactly one entry here. A member added to the enum without a matching
    /// entry compiles fine but fails at lookup time.
    /// </summary>
    private static Dictionary<AnalyticType, string> _analyticStrings = new Dictionary<AnalyticType, string>() {
        { AnalyticType.SESSION_START, "session_start" },
        { AnalyticType.ADX_AFFILIATE, "adx_affiliate" },
        { AnalyticType.MAIN_MENU, "main_menu" },
        { AnalyticType.USER_INFO, "user_info" },
        { AnalyticType.FACEBOOK_WRITE_PERMISSION, "facebook_write_permissions" },
        { AnalyticType.TUTORIAL_CINEMATIC, "tutorial_cinematic" },
        { AnalyticType.LEVEL_STARTED, "level_started" },
        { AnalyticType.LEVEL_COMPLETED, "level_completed" },
        { AnalyticType.DAILY_SPIN, "daily_spin" },
        { AnalyticType.FIFTH_LIFE_UNLOCKED, "fifth_life_unlocked" },
        { AnalyticType.REQUEST_SENT, "request_sent" },
        { AnalyticType.REQUEST_ACCEPTED, "request_accepted" },
        { AnalyticType.GATE_REACHED, "gate_reached" },
        { AnalyticType.GATE_UNLOCKED, "gate_unlocked" },
        { AnalyticType.BOOST_BOUGHT, "boost_bought" },
        { AnalyticType.SALE, "sale" },
        { AnalyticType.CHEAT_SALE, "cheat_sale" },
        { AnalyticType.STORY_WRITTEN_ON_FACEBOOK, "story_written_on_facebook" },
        { AnalyticType.GAME_ECONOMY, "game_economy" },
        { AnalyticType.DEPRECATED_MESSAGE, "deprecated_message" },
        { AnalyticType.LOAD_START, "load_start" },
        { AnalyticType.LOAD_END, "load_complete" },
        { AnalyticType.LOAD_PROGRESS, "load_progress" },
        { AnalyticType.PAYMENT_FUNNEL, "payment_funnel" },
    };

    /// <summary>
    /// Uses the dictionary indexer, so an unmapped value, such as an int cast outside the enum's
    /// range, throws KeyNotFoundException instead of returning null.
    /// </summary>
    public static string GetAnalyticKey(AnalyticType type) {
        return _analyticStrings[type];
    }
}
