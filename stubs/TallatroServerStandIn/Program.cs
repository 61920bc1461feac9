// Plain stand-in for the Tallatro API server: args are [seed.json] [--urls http://127.0.0.1:PORT].
await Tallatro.ServerStandIn.StandInServer.Build(args).RunAsync();
