// Starts the statistics server stand-in; the argument is the address that it listens on.
using System;
using System.Threading;

using var server = new RbStatsServer.StatsServer(args.Length > 0 ? args[0] : "http://localhost:8080/");
Console.WriteLine("[stats server] listening; Ctrl+C ends it");
Thread.Sleep(Timeout.Infinite);
