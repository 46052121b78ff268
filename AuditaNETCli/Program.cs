// The command line of AuditaNET: AuditaNETCli.exe <login> <password> <option> <parameters...>
// Options (CLS_Execute): -pd, -de, -x <id>, -pi <id>, -pxm <folder> ...; see README.md.
using System;
using LORVAVEX.MINETRA.Satelites.AuditaNET.Core.Classes;
using LORVAVEX.PROCNASA.BusinessLayer;

namespace AuditaNETCli
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // An empty id lets each process use its own ServerZero client id.
            var response = (CLS_ServerZeroClient.Response)new CLS_Execute().ExecuteOption(
                string.Empty, string.Join(" ", args), AppDomain.CurrentDomain.BaseDirectory);
            Console.WriteLine("OK: " + response.OK);
            Console.WriteLine(response.Description);
            return response.OK ? 0 : 1;
        }
    }
}
