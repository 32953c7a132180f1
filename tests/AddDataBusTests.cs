/*
 * Exercises AddDataBus on AppBuilder. It checks how the DataLinkBus section is bound, how a config
 * delegate replaces that binding, how DataLinkBusType picks what gets initialised, and which
 * message each broken node list raises. Each test reads the static DataBus.Current, which the
 * latest AddDataBus call sets.
 */
using Garretor.App;
using Garretor.App.DataLinkBus;
using Garretor.DataLinkBus;
using Garretor.DataLinkBus.Core;
using Garretor.DataLinkBus.DataRegister.Model;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>
/// Activator.CreateInstance&lt;T&gt; builds this register block, so it needs a public parameterless
/// constructor.
/// </summary>
public class Block : DataEntityBase
{
}

public class AddDataBusTests
{
    // The DataLinkBus section: node 1 the master, node 2 current, type Default.
    private static readonly IConfiguration Section = new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string>
        {
            ["DataLinkBus:DataLinkBusType"] = "Default",
            ["DataLinkBus:Nodes:0:NodeId"] = "1",
            ["DataLinkBus:Nodes:0:IsMaster"] = "true",
            ["DataLinkBus:Nodes:1:NodeId"] = "2",
            ["DataLinkBus:Nodes:1:IsCurrent"] = "true",
        })
        .Build();

    // "1CM 2L": node 1 current and master, node 2 at 127.0.0.1; the others at 10.0.0.{id}.
    private static List<DataBusNode> Nodes(string nodes) => nodes.Split(' ').Select(x => new DataBusNode
    {
        NodeId = x[0] - '0',
        IsCurrent = x.Contains('C'),
        IsMaster = x.Contains('M'),
        IP = x.Contains('L') ? "127.0.0.1" : $"10.0.0.{x[0]}",
    }).ToList();

    [Fact]
    public void WithoutConfigBindsSectionAndInitialisesBoth()
    {
        // Step messages from BeginStep and EndStep go to Console, so the output is captured here
        // for the last assertion.
        var output = new StringWriter();
        Console.SetOut(output);
        var app = new AppBuilder(Section);
        IDataLinkBusBuilder given = null;

        var returned = app.AddDataBus<Block>(x => given = x);

        // AddDataBus returns the same builder, so calls can be chained.
        Assert.Same(app, returned);
        Assert.Same(app, given.AppBuilder);
        Assert.Equal(2, given.Config.Nodes.Count);
        Assert.IsType<Block>(DataBus.Current.DataRegister);
        // Node 2 is the one marked IsCurrent in Section, so InitDataFlow picks it.
        Assert.Equal(2, DataBus.Current.DataFlowNode.NodeId);
        Assert.Equal($"DataLinkBus begin{Environment.NewLine}DataLinkBus end{Environment.NewLine}", output.ToString());
    }

    [Theory]
    [InlineData(DataLinkBusType.OnlyDataFlow, false, true)]
    [InlineData(DataLinkBusType.OnlyDataRegister, true, false)]
    public void ConfigDelegateWinsAndTypePicksWhatIsInitialised(DataLinkBusType type, bool register, bool flow)
    {
        // The config delegate's nodes 3M 4C replace the bound ones, so a current node of 4 rather
        // than 2 shows that the delegate wins.
        new AppBuilder(Section).AddDataBus<Block>(x => { }, x =>
        {
            x.DataLinkBusType = type;
            x.Nodes = Nodes("3M 4C");
        });

        Assert.Equal(register, DataBus.Current.DataRegister != null);
        // With flow false this compares null with null, because DataFlowNode is never set.
        Assert.Equal(flow ? 4 : null, DataBus.Current.DataFlowNode?.NodeId);
    }

    [Theory]
    [InlineData("1M 2", "Current Node Not Exist")]
    [InlineData("1CM 2C", "Current Node Not Unique")]
    [InlineData("1C 2", "Master Node Not Exist")]
    [InlineData("1CM 2M", "Master Node Not Unique")]
    [InlineData("1CM 1", "NodeId Repeats")]
    [InlineData("1CM 2L", "IP Used 127.0.0.1")]
    public void EachNodeRuleThrowsItsOwnMessage(string nodes, string message)
    {
        // Assert.Throws needs the exact type Exception, so a derived exception fails the test.
        var error = Assert.Throws<Exception>(() => new AppBuilder(Section).AddDataBus<Block>(x => { }, x => x.Nodes = Nodes(nodes)));

        // Contains allows the message to carry more text around the rule's words.
        Assert.Contains(message, error.Message);
    }
}
