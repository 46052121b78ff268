// The monitoring service of AuditaNET. Under Mono: mono-service AuditaNETService.exe (see README.md).
using System.ServiceProcess;

namespace AuditaNETService
{
    public static class Program
    {
        public static void Main()
        {
            ServiceBase.Run(new AuditaNETService());
        }
    }
}
