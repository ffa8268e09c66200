using System.ServiceProcess;

static class ServiceProgram
{
    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    static void Main()
    {
        ServiceBase[] ServicesToRun = new ServiceBase[] 
			{ 
				new UpdateService() 
			};
        // Blocks until the service stops; only works when started by the Service Control Manager.
        ServiceBase.Run(ServicesToRun);
    }
}
