// Plain stand-in for the sign-in server (Butler): starts ButlerServerApp where --urls says.
ButlerServer.ButlerServerApp.Build(args).Run();
