namespace FSArbitragingWindow
{
    /// <summary>
    /// An arbitrage record's status: 0 new, 1 opened (stock buys and futures sells all filled),
    /// 2 to 3 once all four legs have moved, 4 close started, 5 one side cleared, 6 both cleared.
    /// </summary>
    public static class ArbitrageStatus
    {
        public const int 平仓开始 = 4;

        public const int 已完成 = 6;
    }

    /// <summary>
    /// A leg's status: 0 until all its lines are filled, then 1.
    /// </summary>
    public static class FSArbitragingStatus
    {
        public const int ARBITRAGEING = 1;
    }
}
