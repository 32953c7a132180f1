using Garretor.DataLinkBus.Core;

namespace Garretor.App
{
    /// <summary>
    /// 数据传输IOC构造者
    /// </summary>
    public class DefaultDataBusBuilder : IDataLinkBusBuilder
    {
        /// <summary>
        /// 配置
        /// </summary>
        public DataBusConfig Config { get; set; }

        /// <summary>
        /// 应用构造者
        /// </summary>
        public IAppBuilder AppBuilder { get; set; }
    }
}
