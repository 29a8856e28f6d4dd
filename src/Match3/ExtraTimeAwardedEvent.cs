namespace Match3
{
    /// <summary>
    /// Event triggered when extra time is awarded.
    /// </summary>
    public class ExtraTimeAwardedEvent : GameChangedEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtraTimeAwardedEvent"/> class.
        /// </summary>
        /// <param name="timeAwarded">The time in seconds being awarded.</param>
        public ExtraTimeAwardedEvent(float timeAwarded)
        {
            TimeAwarded = timeAwarded;
        }

        /// <summary>
        /// Gets the time in seconds being awarded.
        /// </summary>
        /// <value>The time awarded.</value>
        public float TimeAwarded { get; private set; }

        /// <summary>
        /// The float value is printed with default formatting, so 2.5 seconds shows as "Time
        /// awarded: 2.5".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Time awarded: {0}", TimeAwarded);
        }
    }
}
