using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.Threading.Tasks;

namespace Miratix.Business.RH.ClientService
{
    [ServiceContract(ConfigurationName = "ClientService.IClientService")]
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    public interface IClientService
    {

        /// <remarks/>
        [OperationContract(Action = "http://tempuri.org/IClientService/ExecuteTask", ReplyAction = "http://tempuri.org/IClientService/ExecuteTaskResponse")]
        void ExecuteTask(string ensamblado, string clase, string parameters);

        /// <remarks/>
        [OperationContract(Action = "http://tempuri.org/IClientService/ExecuteTask", ReplyAction = "http://tempuri.org/IClientService/ExecuteTaskResponse")]
        Task ExecuteTaskAsync(string ensamblado, string clase, string parameters);

        /// <remarks/>
        [OperationContract(Action = "http://tempuri.org/IClientService/ExecuteMethod", ReplyAction = "http://tempuri.org/IClientService/ExecuteMethodResponse")]
        string ExecuteMethod(string ensamblado, string clase, string method, string parameters);

        /// <remarks/>
        [OperationContract(Action = "http://tempuri.org/IClientService/ExecuteMethod", ReplyAction = "http://tempuri.org/IClientService/ExecuteMethodResponse")]
        Task<string> ExecuteMethodAsync(string ensamblado, string clase, string method, string parameters);
    }
}
