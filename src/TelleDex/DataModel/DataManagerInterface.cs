/*
 * Contracts for per-domain data managers and the repository that owns them. A manager takes an
 * operation request, with or without string-keyed supporting data, receives server responses
 * through HandleServerOperationResponse and exposes a DataReady event that carries an
 * OperationResponsePackage. The repository routes server requests, returns managers by
 * DataManagerName and holds session-wide values such as the current user and session token.
 */
using System;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel
{
    public delegate void ContestEvent(int contestId);
    public delegate void DataReadyDelegate(OperationResponsePackage responsePackage);

    public interface IDataManager
    {
        event DataReadyDelegate DataReady;
        void Initialize();
        void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData);
        void RequestOperationAction(OperationName operationName);
        void HandleServerOperationResponse(OperationName operationName, ResponseData responseData);
        void ExecuteIntervalAction();
    }

    public interface IDataRepositoryManager
    {
        event ContestEvent ContestFinished;

        // Properties
        int UserId { get; }
        int ContestEventNotificationCounter { get; }
        int TotalCurrentNotificationCounter { get; }
        TelleDex.DataModel.UserData.IUser CurrentUser { get; set; }
        Int64 SessionToken { get; set; }
        /// <summary>
        /// This is a TimeSpan, so it stores an offset and not a point in time.
        /// </summary>
        System.TimeSpan ServerClockSync { get; set; }
        List<KVPortfolio> KVPortfolios { get; set; }
        string LatestPriceData { get; set; }
        
        // Data Managers
        void RequestServerOperation(OperationName operationName, TelleDexRequestBase request);
        IDataManager GetDataManager(DataManagerName dataManagerName);

        // Methods
        void InitializeInstruments();
        void InitializeAllDataManagers();
        void WriteDebug(string message);
    }

    public delegate void RequestForServerDelegate(OperationName opName, ResponseData responseData);
}
