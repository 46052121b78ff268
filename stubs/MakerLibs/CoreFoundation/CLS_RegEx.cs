// Stand-in for LORVAVEX.MINETRA.CoreFoundation.SATParser.BusinessLayer.CLS_RegEx (the maker's CFDI parser library):
// the RFC pattern check (3 letters for a company or 4 for a person, 6 digits of the date, 3 characters of homoclave).
using System.Text.RegularExpressions;

namespace LORVAVEX.MINETRA.CoreFoundation.SATParser.BusinessLayer
{
    public static class CLS_RegEx
    {
        private static readonly Regex Rfc = new Regex(@"^[A-ZÑ&]{3,4}[0-9]{6}[A-Z0-9]{3}$");

        public static bool IsRFCValid(string rfc)
        {
            return rfc != null && Rfc.IsMatch(rfc);
        }
    }
}
