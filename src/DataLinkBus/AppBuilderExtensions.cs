/*
 * Registers the data link bus on an app builder. It fills a DataBusConfig from the caller's
 * delegate or from the "DataLinkBus" configuration section, then checks the node list. Next it
 * passes the builder and config to the caller's options through a DefaultDataBusBuilder. Finally
 * it creates a DataBus and initialises its data register, its data flow or both, according to
 * DataLinkBusType.
 */
using Garretor.DataLinkBus;
using Garretor.DataLinkBus.Core;
using Garretor.DataLinkBus.DataRegister.Model;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;

namespace Garretor.App.DataLinkBus
{
    public static class AppBuilderExtensions
    {
        /// <summary>
        /// TDataRegisterBlock reaches InitDataRegister only for the Default and OnlyDataRegister
        /// types. options must not be null; config may be.
        /// </summary>
        public static IAppBuilder AddDataBus<TDataRegisterBlock>(this IAppBuilder builder, Action<IDataLinkBusBuilder> options, Action<DataBusConfig> config = null) where TDataRegisterBlock : DataEntityBase
        {
            options.NotNull(nameof(options));

            ((INoticeStepMessage)builder).BeginStep("DataLinkBus");

            var configuration = builder.GetConfiguration();

            var dataBusBuilder = new DefaultDataBusBuilder();

            var dataLinkBusConfig = new DataBusConfig();

            //是否优先使用配置
            if (config != null)
            {
                // When a delegate is supplied, the configuration section is not bound at all.
                config(dataLinkBusConfig);
            }
            else
            {
                configuration.Bind("DataLinkBus", dataLinkBusConfig);
            }

            // The check runs before options is invoked, so the delegate sees a config that has
            // passed every rule.
            DataBusConfigCheck(dataLinkBusConfig);

            dataBusBuilder.AppBuilder = builder;
            dataBusBuilder.Config = dataLinkBusConfig;

            options(dataBusBuilder);

            //初始化
            switch (dataLinkBusConfig.DataLinkBusType)
            {
                //默认初始化
                case DataLinkBusType.Default:
                    // Default initialises the register before the data flow.
                    var db = new Garretor.DataLinkBus.Core.DataBus(dataLinkBusConfig)
                                .InitDataRegister<TDataRegisterBlock>()
                                .InitDataFlow();
                    break;
                case DataLinkBusType.OnlyDataFlow:
                    var dataFlow = new Garretor.DataLinkBus.Core.DataBus(dataLinkBusConfig)                                
                                .InitDataFlow();
                    break;
                case DataLinkBusType.OnlyDataRegister:
                    var dataRegister = new Garretor.DataLinkBus.Core.DataBus(dataLinkBusConfig)
                                .InitDataRegister<TDataRegisterBlock>();
                    break;
            }


            ((INoticeStepMessage)builder).EndStep("DataLinkBus");

            return builder;
        }

        private static void DataBusConfigCheck(DataBusConfig config)
        {
            // Grouping by IsCurrent and taking the true group means exactly one node must be
            // current. Flags [false, true, true] give a true group of 2 and throw "Not Unique";
            // all false gives no true group and throws "Not Exist".
            var currentNodes = config.Nodes.GroupBy(x => x.IsCurrent).FirstOrDefault(x => x.Key);
            if (currentNodes == null)
            {
                throw new Exception("DataLinkBusConfig-Current Node Not Exist！");
            }
            else if (currentNodes.Count() > 1)
            {
                throw new Exception("DataLinkBusConfig-Current Node Not Unique！");
            }

            // Same rule for IsMaster: exactly one master node.
            var masterNodes = config.Nodes.GroupBy(x => x.IsMaster).FirstOrDefault(x => x.Key);
            if (masterNodes == null)
            {
                throw new Exception("DataLinkBusConfig-Master Node Not Exist！");
            }
            else if (masterNodes.Count() > 1)
            {
                throw new Exception("DataLinkBusConfig-Master Node Not Unique！");
            }

            var nodeIdGroups = config.Nodes.GroupBy(x => x.NodeId);
            // Fewer groups than nodes means a repeated id. For example, ids 1, 2, 2 give 2 groups
            // for 3 nodes.
            if (nodeIdGroups.Count() != config.Nodes.Count())
            {
                throw new Exception("DataLinkBusConfig-NodeId Repeats！");
            }

            var loopbackNodes = config.Nodes.FindAll(x => x.IP == "127.0.0.1");
            if (loopbackNodes.Count() > 0)
            {
                throw new Exception("DataLinkBusConfig-IP Used 127.0.0.1 Which is Forbiden！");
            }
        }
    }
}
