/*
 * TelleDexRequestBase gives every request a user ID and a 64-bit token. TelleDexResponseBase gives
 * every response a status string, error text and an isSuccess check. The remaining types add an ID
 * or a loosely typed data payload.
 */
using System;

namespace TelleDex.ApiModels
{
    #region Basic Request/Response objects to include with every API call
    public class TelleDexRequestBase
    {
        [Required]
        public int _UserID { get; set; }
        [Required]
        public Int64 _Token { get; set; }
    }
    public class TelleDexResponseBase
    {
        public const string STATUS_SUCCESS = "success";
        public const string STATUS_FAILED = "fail";
        public string status { get; set; }
        public string errors { get; set; }
        /// <summary>
        /// string == compares ordinally and with case, so "Success" or a null status counts as a
        /// failure.
        /// </summary>
        public virtual bool isSuccess { get { return status == STATUS_SUCCESS; } }
    }
    public class DynamicRequest : TelleDexRequestBase
    {
        /// <summary>
        /// Typed as object, so any payload can be passed and nothing is checked at compile time.
        /// </summary>
        public object data { get; set; }
    }
    public class RootDataRequest : TelleDexRequestBase
    {
        public object data { get; set; }
    }
    public class IDResponse : TelleDexResponseBase
    {
        public int ID { get; set; }
    }
    public class IDRequest : TelleDexRequestBase
    {
        public int ID { get; set; }
    }

    #endregion
}
