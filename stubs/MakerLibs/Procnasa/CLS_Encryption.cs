// Stand-in for LORVAVEX.PROCNASA.BusinessLayer.CLS_Encryption (the maker's PROCNASA library). The maker's keys and
// algorithm are not here: this stand-in decrypts nothing and encrypts nothing; both calls give an empty text. Its only
// caller builds the licence-service credentials, which the licence-service stand-in refuses anyway.
namespace LORVAVEX.PROCNASA.BusinessLayer
{
    public static class CLS_Encryption
    {
        public static string AES256_Decrypt(string texto)
        {
            return string.Empty;
        }

        public static string Encrypt(string texto)
        {
            return string.Empty;
        }
    }
}
