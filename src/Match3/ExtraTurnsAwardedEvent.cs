namespace Match3
{
    /// <summary>
    /// Event triggered when extra turns are awarded.
    /// </summary>
    public class ExtraTurnsAwardedEvent : GameChangedEvent
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExtraTurnsAwardedEvent"/> class.
        /// </summary>
        /// <param name="turnsAwarded">The turns being awarded.</param>
        public ExtraTurnsAwardedEvent(int turnsAwarded)
        {
            TurnsAwarded = turnsAwarded;
        }

        /// <summary>
        /// Gets the turns being awarded.
        /// </summary>
        /// <value>The turns awarded.</value>
        public int TurnsAwarded { get; private set; }


        /// <summary>
        /// Prints the count as given. Nothing checks for zero or negative values.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Turns awarded: {0}", TurnsAwarded);
        }
    }
}
