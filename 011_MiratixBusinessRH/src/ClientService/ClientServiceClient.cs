using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading.Tasks;

namespace Miratix.Business.RH.ClientService
{
    /// <summary>
    /// Cliente WCF del servicio remoto ClientService (IClientService), que ejecuta en el equipo del
    /// dispositivo los métodos del driver indicados por ensamblado, clase y método.
    /// </summary>
    public class ClientServiceClient : ClientBase<IClientService>, IClientService
    {
        public ClientServiceClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public void ExecuteTask(string ensamblado, string clase, string parameters)
        {
            Channel.ExecuteTask(ensamblado, clase, parameters);
        }

        public Task ExecuteTaskAsync(string ensamblado, string clase, string parameters)
        {
            return Channel.ExecuteTaskAsync(ensamblado, clase, parameters);
        }

        public string ExecuteMethod(string ensamblado, string clase, string method, string parameters)
        {
            return Channel.ExecuteMethod(ensamblado, clase, method, parameters);
        }

        public Task<string> ExecuteMethodAsync(string ensamblado, string clase, string method, string parameters)
        {
            return Channel.ExecuteMethodAsync(ensamblado, clase, method, parameters);
        }
    }
}
