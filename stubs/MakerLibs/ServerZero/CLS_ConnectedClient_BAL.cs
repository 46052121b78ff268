// Stand-in for the maker's LORVAVEX.PROCNASA.BusinessLayer.CLS_ConnectedClient_BAL: the process-wide list of clients
// connected to the program. The monitor only takes the single instance (GetInstance); nothing reads it.
namespace LORVAVEX.PROCNASA.BusinessLayer
{
    public class CLS_ConnectedClient_BAL
    {
        private static readonly CLS_ConnectedClient_BAL _instance = new CLS_ConnectedClient_BAL();

        private CLS_ConnectedClient_BAL() { }

        public static CLS_ConnectedClient_BAL GetInstance()
        {
            return _instance;
        }
    }
}
