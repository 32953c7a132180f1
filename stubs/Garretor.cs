// Stand-in for two libraries that no registry serves: the app framework (Garretor.App) and the
// data bus library (Garretor.DataLinkBus.*). Only the members that this project calls are here.
// The stand-in DataBus links no nodes over the network: it only keeps what it was initialised with.
using Garretor.DataLinkBus;
using Garretor.DataLinkBus.DataRegister.Model;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;

namespace Garretor.App
{
    public interface IAppBuilder
    {
        IConfiguration GetConfiguration();
    }

    public interface INoticeStepMessage
    {
        void BeginStep(string name);

        void EndStep(string name);
    }

    public class AppBuilder : IAppBuilder, INoticeStepMessage
    {
        private readonly IConfiguration configuration;

        public AppBuilder(IConfiguration configuration)
        {
            this.configuration = configuration;
        }

        public IConfiguration GetConfiguration() => configuration;

        public void BeginStep(string name) => Console.WriteLine($"{name} begin");

        public void EndStep(string name) => Console.WriteLine($"{name} end");
    }

    public static class CheckExtensions
    {
        public static void NotNull(this object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}

namespace Garretor.DataLinkBus
{
    public enum DataLinkBusType
    {
        Default,
        OnlyDataFlow,
        OnlyDataRegister
    }
}

namespace Garretor.DataLinkBus.DataRegister.Model
{
    public abstract class DataEntityBase
    {
    }
}

namespace Garretor.DataLinkBus.Core
{
    using Garretor.App;

    public interface IDataLinkBusBuilder
    {
        DataBusConfig Config { get; set; }

        IAppBuilder AppBuilder { get; set; }
    }

    public class DataBusConfig
    {
        public DataLinkBusType DataLinkBusType { get; set; }

        public List<DataBusNode> Nodes { get; set; } = new List<DataBusNode>();
    }

    public class DataBusNode
    {
        public int NodeId { get; set; }

        public string IP { get; set; }

        public bool IsCurrent { get; set; }

        public bool IsMaster { get; set; }
    }

    public class DataBus
    {
        private readonly DataBusConfig config;

        public DataBus(DataBusConfig config)
        {
            this.config = config;
            Current = this;
        }

        public static DataBus Current { get; private set; }

        public DataEntityBase DataRegister { get; private set; }

        public DataBusNode DataFlowNode { get; private set; }

        public DataBus InitDataRegister<TDataRegisterBlock>() where TDataRegisterBlock : DataEntityBase
        {
            DataRegister = Activator.CreateInstance<TDataRegisterBlock>();
            return this;
        }

        public DataBus InitDataFlow()
        {
            DataFlowNode = config.Nodes.Find(x => x.IsCurrent);
            return this;
        }
    }
}
