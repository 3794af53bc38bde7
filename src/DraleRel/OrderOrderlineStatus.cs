namespace DraleRel
{
    /// <summary>
    /// Lifecycle of an order line from entry through kitchen handling; values are persisted as
    /// numbers, so existing values must not be renumbered.
    /// </summary>
    public enum OrderOrderlineStatus
    {
        /// <summary>
        /// No status assigned yet; negative so it is distinct from every real state.
        /// </summary>
        None = -1,
        Received = 0,
        /// <summary>
        /// Denne er når en bruker har trykket på en vare, men før"Send til kjøkken" er trykket. Når bruker er klar til å
        /// sende til kjøkken, så endres varer med "InMaking" status til "Awaiting". Det ble gjort for å forhindre at 
        /// tidlgiere innsatte varer fikk "Awaiting" når bruker fjærner et "OrderOrderline" fra ordren.
        /// </summary>
        InMaking = 1,
        /// <summary>
        /// Denne status'en er helt i starten når et element er tatt inn i ordren, og avventer å bli sendt til kjøkken.
        /// </summary>
        Awaiting = 2,
        /// <summary>
        /// Denne status'en er satt når et element er sendt til kjøkken skjermen.
        /// </summary>
        Completed = 3,
        /// <summary>
        /// Denne status'en er satt når et element er tatt hå av "Kitchen View"
        /// </summary>
        Claimed = 4,
        /// <summary>
        /// Canceled lines keep their own value so they can be told apart from completed ones.
        /// </summary>
        Canceled = 5,
    }
}
