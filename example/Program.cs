/*
 * Loads a JSON configuration from the path given as the first argument, adds the data bus with
 * RegisterBlock as its register type, and prints the node count and which parts of the current bus
 * were set up.
 */
using Garretor.App;
using Garretor.App.DataLinkBus;
using Garretor.DataLinkBus.Core;
using Garretor.DataLinkBus.DataRegister.Model;
using Microsoft.Extensions.Configuration;
using System;
using System.IO;

var configuration = new ConfigurationBuilder()
    .AddJsonFile(Path.GetFullPath(args[0]))
    .Build();

new AppBuilder(configuration).AddDataBus<RegisterBlock>(x => Console.WriteLine($"Nodes: {x.Config.Nodes.Count}"));

// DataBus.Current is the bus that AddDataBus built.
var bus = DataBus.Current;
Console.WriteLine(bus.DataRegister == null ? "DataRegister: none" : $"DataRegister: {bus.DataRegister.GetType().Name}");
// DataFlowNode stays null when the flow side was not initialised.
Console.WriteLine(bus.DataFlowNode == null ? "DataFlow: none" : $"DataFlow: node {bus.DataFlowNode.NodeId} at {bus.DataFlowNode.IP}");

public class RegisterBlock : DataEntityBase
{
}
