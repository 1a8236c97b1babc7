/*
 * Base for the client's data managers: subclasses override Initialize, RequestOperationAction,
 * HandleServerOperationResponse and ExecuteIntervalAction, and report results to listeners through
 * the DataReady event by calling sendResponsePackage. The base versions do nothing, except
 * RequestOperationAction, which throws NotImplementedException.
 */
using TelleDex.Common;
using TelleDex.DataModel.BankingData;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.PortfolioData;
using System;
using System.Collections.Generic;
using TelleDex.DataModel.UserData;
using UnityEngine;


namespace TelleDex.DataModel
{
    public abstract class DataManagerBase : IDataManager
    {
        protected int secondsBeforeStaleData;

        public event DataReadyDelegate DataReady;

        public RequestForServerDelegate ServerOperationRequested;
        

        public virtual void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
        {

        }

        /// <summary>
        /// A null status is treated as success. Errors are taken from the status's GeneralDetails,
        /// and nothing is raised when no handler is subscribed to DataReady.
        /// </summary>
        protected void sendResponsePackage(OperationName operationName, object responseObject, OperationResponseStatus responseStatus)
        {
            if (responseStatus == null)
            {
                responseStatus = OperationResponseStatus.SuccessStatus();
            }
            OperationResponsePackage respPack = new OperationResponsePackage();
            respPack.CurrentOperationName = operationName;
            respPack.ResponseStatus = responseStatus;
            respPack.ResponseObject = responseObject;            
            respPack.Errors = responseStatus.GeneralDetails;
            if (DataReady != null)
            {
                DataReady(respPack);
            }
        }

        public virtual void Initialize()
        {
           
        }

        public virtual void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// For operations that need no supporting data.
        /// </summary>
        public void RequestOperationAction(OperationName operationName)
        {
            // Passes null supportingData, so an override reached this way must not read from it.
            RequestOperationAction(operationName, null);
        }

        public virtual void ExecuteIntervalAction()
        {
            
        }
    }
}
