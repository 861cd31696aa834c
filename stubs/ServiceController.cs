// Stand-in for the Windows service control manager, which these machines lack (Mono's
// System.ServiceProcess throws NotImplementedException on Linux). It controls no real
// service: it keeps the named service's status in memory, Running at first.
using System;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        Running
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message) : base(message) { }
    }

    public class ServiceController
    {
        private readonly string serviceName;

        public ServiceController(string name)
        {
            serviceName = name;
            Status = ServiceControllerStatus.Running;
        }

        public ServiceControllerStatus Status { get; private set; }

        public void Stop()
        {
            Status = ServiceControllerStatus.Stopped;
        }

        public void Start()
        {
            Status = ServiceControllerStatus.Running;
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
                throw new TimeoutException("Service " + serviceName + " did not reach " + desiredStatus + " within " + timeout + ".");
        }
    }
}
