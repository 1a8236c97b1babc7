/*
 * Contract for a server proxy: GetData sends a request for an operation, and the
 * ServerDataReceived event delivers the responses.
 */
using TelleDex.ApiModels;
using UnityEngine;

namespace TelleDex.Server
{
    public delegate void ServerDataReady(Common.OperationName operationName, Common.ResponseData responseData);

    public interface IServerProxy
    {
        event ServerDataReady ServerDataReceived;
        void GetData(Common.OperationName operationName, TelleDexRequestBase request);
    }
}
