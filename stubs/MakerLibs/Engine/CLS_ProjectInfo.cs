// Stand-in for the maker's CoreFoundation CHK_NET entity LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects.CLS_ProjectInfo:
// one project (company) of the project catalogue with the data of its database. Only the members the in-build code calls.
namespace LORVAVEX.MINETRA.CoreFoundation.CHK_NET.EntityObjects
{
    public class CLS_ProjectInfo
    {
        public string EbookServer { get; set; }
        public string EbookUser { get; set; }
        public string EstuderPassword { get; set; }
        public string EbookDatabase { get; set; }
        // Read and set by CLS_Execute's project switch (src/Classes/CLS_Execute.cs) and filled from Projects.sys.
        public int Id { get; set; }
        public int IdSerial { get; set; }
        public string ConfigurationName { get; set; }
        public string PasswordServer { get; set; }
        public string PasswordUser { get; set; }
        public string PasswordPassword { get; set; }
        public string PasswordDatabase { get; set; }
        public string EstuderDatabase { get; set; }
        public string LicenseSerial { get; set; }
        public string LicenseObjectId { get; set; }
    }
}
