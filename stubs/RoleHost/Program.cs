// Stand-in for the Windows Azure role host, which can't be had here. It does the host's part and no
// more: loads the service configuration (.cscfg) named on its command line, sends Trace output to
// the console, creates the WorkerRole, calls OnStart and, when that returns true, Run. The worker's
// App.config is its app configuration.
using System;
using System.Diagnostics;
using InstanceControllerWorker;
using Microsoft.WindowsAzure.ServiceRuntime;

namespace RoleHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: RoleHost <ServiceConfiguration.cscfg>");
                return 2;
            }
            Trace.Listeners.Add(new ConsoleTraceListener());
            Trace.AutoFlush = true;
            RoleEnvironment.Load(args[0], typeof(WorkerRole).Assembly.GetName().Name);

            var role = new WorkerRole();
            if (!role.OnStart())
                return 1;
            role.Run();
            return 0;
        }
    }
}
