/*
 * WCF service contract with one operation that passes a string array of startup arguments.
 */
namespace DALSAFEN.Logic.Communication
{
    using System.ServiceModel;

    [ServiceContract]
    public interface IVTSIPCMethods
    {
        [OperationContract]
        void HandleStartup(string[] args);
    }
}
