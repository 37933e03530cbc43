InspectionServer.InspectionServer.Build(args).Run();
