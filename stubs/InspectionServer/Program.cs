var app = InspectionServer.InspectionServer.Build(args);
app.Start();
Console.WriteLine("Inspection services replacement listening on " + string.Join(", ", app.Urls));
app.WaitForShutdown();
