/*
 * Shapes for the instrument list, market data, key-value portfolios and payments: card deposit,
 * withdrawal and in-app deposit. Request types with no fields of their own still send the user ID
 * and token from their base class. Responses with no fields carry only status and errors, and some
 * payloads come back as raw strings.
 */
using System;
using System.Collections.Generic;

namespace TelleDex.ApiModels
{
    public class InstrumentBase
    {
        public int ID { get; set; }
        [MaxLength(10), Required]
        public string Symbol { get; set; }
        [MaxLength(100)]
        public string Name { get; set; }
        [MaxLength(20)]
        public string Type { get; set; }
        /// <summary>
        /// The image is sent as base64 text inside the JSON, not as a link.
        /// </summary>
        public string ImageBase64 { get; set; }
        public string Sector { get; set; }
    }
    public class req_GetInstruments : TelleDexRequestBase
    {
    }
    public class resp_GetInstruments : TelleDexResponseBase
    {
        public List<InstrumentBase> instruments { get; set; }
    }
    public class req_GetKVPortfolios : TelleDexRequestBase
    {
    }
    public class resp_GetKVPortfolios : TelleDexResponseBase
    {
        /// <summary>
        /// Returned as an unparsed string.
        /// </summary>
        public string data { get; set; }
    }
    public class req_GetMarketData : TelleDexRequestBase
    {
    }
    public class resp_GetMarketData : TelleDexResponseBase
    {
        public string data { get; set; }
    }
    #region Payment
    public class PaymentFormCC
    {
        [Required]
        public string FirstName { get; set; }
        [Required]
        public string LastName { get; set; }
        [Required]
        public string ccNumber { get; set; }
        [Required]
        public string ccExpires { get; set; }
        [Required]
        public string ccCVV { get; set; }
        [Required]
        public string ccZip { get; set; }
        /// <summary>
        /// decimal is a value type and is never null, so an unset amount arrives as 0 despite
        /// Required.
        /// </summary>
        [Required]
        public decimal Amount { get; set; }
    }
    public class PaymentConfirmationCC
    {
        public string ConfirmationCode { get; set; }
    }

    public class req_DepositCC : TelleDexRequestBase
    {
        [Required]
        public PaymentFormCC form { get; set; }
    }
    /// <summary>
    /// Success or failure is read only from the inherited status.
    /// </summary>
    public class resp_DepositCC : TelleDexResponseBase
    {
    }



    public class req_WithdrawalPP : TelleDexRequestBase
    {
        [Required]
        public string Email { get; set; }
        [Required]
        public decimal Amount { get; set; }
    }

    public class resp_WithdrawalPP : TelleDexResponseBase
    {
    }
    public class req_DepositInApp : TelleDexRequestBase
    {
        [Required]
        public decimal Amount { get; set; }
        /// <summary>
        /// Optional, unlike Amount.
        /// </summary>
        public string InAppConfirmation { get; set; }
    }
    public class resp_DepositInApp : TelleDexResponseBase
    {
    }
    #endregion
}
