// Stand-in for the SOAP client LORVAVEX.MINETRA.CoreFoundation.MinetraLicenseService (the maker's licence web service,
// which hands out a project's database settings). The licence service is not here: this stand-in always refuses, so a
// project that the local project store (Projects.sys) lacks cannot be switched to.
using System;

namespace LORVAVEX.MINETRA.CoreFoundation.MinetraLicenseService
{
    public class AuthSoapHd
    {
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class CLS_ProjectInfo
    {
        public int Id { get; set; }
        public string ConfigurationName { get; set; }
        public string PasswordServer { get; set; }
        public string PasswordUser { get; set; }
        public string PasswordPassword { get; set; }
        public string PasswordDatabase { get; set; }
        public string EbookDatabase { get; set; }
        public string EstuderDatabsase { get; set; }
        public string LicenseObjectId { get; set; }
    }

    public class Service : IDisposable
    {
        public AuthSoapHd AuthSoapHdValue { get; set; }

        public CLS_ProjectInfo GetProject(int id)
        {
            throw new InvalidOperationException(string.Format(
                "El servicio de licencias rechazó la solicitud del proyecto con Id : {0}.", id));
        }

        public void Dispose()
        {
        }
    }
}
