// Stand-in for LORVAVEX.PROCNASA.Funciones (the maker's PROCNASA library). Codifica_ is the one-way encoding of the
// passwords kept in CNF_USUARIO.cPASS: here the SHA-256 of the UTF-8 text, as lower-case hex (db/40_cli.sql stores its
// seed user's password the same way). sqlEscape doubles single quotes for a value placed in SQL text.
using System.Security.Cryptography;
using System.Text;

namespace LORVAVEX.PROCNASA
{
    public static class Funciones
    {
        public static string Codifica_(string texto)
        {
            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(texto ?? string.Empty));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    sb.Append(b.ToString("x2"));
                }
                return sb.ToString();
            }
        }

        public static string sqlEscape(string texto)
        {
            return texto == null ? null : texto.Replace("'", "''");
        }
    }
}
