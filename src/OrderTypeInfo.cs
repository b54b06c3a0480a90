namespace FSArbitragingWindow
{
    /// <summary>
    /// Order kinds: O open, C close, T one-click stock rebalance, S stock top-up, F futures top-up.
    /// </summary>
    public enum OrderTypeInfo
    {
        O,
        C,
        T,
        S,
        F
    }
}
