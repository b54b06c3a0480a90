/*
 * Empty abstract base; its protected constructor lets only derived classes create instances.
 */
namespace FSArbitragingWindow
{
    public abstract class ArbitragingOrderProxyItemBase
    {
        protected ArbitragingOrderProxyItemBase()
        {
        }
    }
}
