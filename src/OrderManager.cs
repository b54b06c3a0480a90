using System.Collections.ObjectModel;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The one shared holder of the arbitrage records and the order groups. The groups of the
    /// batches the server already holds are loaded when it is created.
    /// </summary>
    public class OrderManager
    {
        private static readonly object instanceLock = new object();
        private static OrderManager instance;

        public ObservableCollection<FSArbitraging> ArbitragingList { get; set; }

        public ObservableCollection<OrderProxyInfo> ProxyInfoItems { get; private set; }

        private OrderManager(ObservableCollection<FSArbitraging> arbitragingList)
        {
            ArbitragingList = arbitragingList;
            // Loading the groups first touches DataManager, whose records call GetInstance back:
            // they must find this holder, not build a second one.
            instance = this;
            ProxyInfoItems = DataManager.GetGroupProxyData();
        }

        /// <summary>
        /// The first call creates the holder, with the given records list when there is one.
        /// </summary>
        public static OrderManager GetInstance(ObservableCollection<FSArbitraging> arbitragingList = null)
        {
            lock (instanceLock)
            {
                if (instance == null)
                {
                    instance = new OrderManager(arbitragingList);
                }
                return instance;
            }
        }
    }
}
