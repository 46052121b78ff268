//------------------------------------------------------------------------------
// Service reference "AuditaNET.Authenticator": client proxy of the SAT web service Autenticacion (Autentica: the token for the other services)
// (only the members the program calls). Endpoint, binding and address come from the start program's .config:
// <system.serviceModel><client><endpoint contract="AuditaNET.Authenticator.IAutenticacion" .../>.
//------------------------------------------------------------------------------
namespace AuditaNET.Authenticator
{
    [System.ServiceModel.ServiceContract(Namespace = "http://DescargaMasivaTerceros.gob.mx", ConfigurationName = "AuditaNET.Authenticator.IAutenticacion")]
    public interface IAutenticacion
    {
        [System.ServiceModel.OperationContract(Action = "http://DescargaMasivaTerceros.gob.mx/IAutenticacion/Autentica", ReplyAction = "http://DescargaMasivaTerceros.gob.mx/IAutenticacion/AutenticaResponse")]
        string Autentica();
    }

    public partial class AutenticacionClient : System.ServiceModel.ClientBase<IAutenticacion>, IAutenticacion
    {
        public AutenticacionClient()
        {
        }

        public AutenticacionClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string Autentica()
        {
            return base.Channel.Autentica();
        }
    }
}
