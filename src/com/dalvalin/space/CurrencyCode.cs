namespace com.dalvalin.space
{
    /// <summary>
    /// The int value is the currency's wallet id, so Diamonds must stay 2.
    /// </summary>
    public enum CurrencyCode { Cash = 0, Keys = 1, Diamonds = 2, Tickets = 3, Item = 4, Stars = 5 }
}
