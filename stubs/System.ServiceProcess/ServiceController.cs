// Stand-in for the Windows service manager (System.ServiceProcess): Mono's ServiceController throws,
// so this lists the services of this stand-in machine, WMI's Winmgmt among them, all running.
namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController
    {
        private static readonly string[] Names = { "Winmgmt", "RpcSs", "EventLog", "Spooler", "SCardSvr" };

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get { return Array.IndexOf(Names, ServiceName) >= 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public static ServiceController[] GetServices()
        {
            return Array.ConvertAll(Names, n => new ServiceController(n));
        }
    }
}
