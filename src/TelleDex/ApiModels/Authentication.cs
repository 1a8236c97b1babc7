/*
 * Holds the request bodies for registering and logging in, and the login reply that carries a
 * numeric session token, the user record, a time zone, the server time and three optional
 * timestamps. Data-annotation attributes require most fields, check that Email looks like an
 * address and require Password to have at least eight characters; PushToken is optional on both
 * requests.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TelleDex.DataModel;

namespace TelleDex.ApiModels
{
    public class req_Register
    {
        [Required]
        public string Username { get; set; }

        [EmailAddress]
        [Required]
        public string Email { get; set; }

        [MinLength(8)]
        [Required]
        public string Password { get; set; }

        [Required]
        public string Country { get; set; }

        [Required]
        public string State_Province { get; set; }
        
        public string PushToken { get; set; }
    }

    public class req_Login
    {
        [Required]
        public string Username { get; set; }

        [Required]
        public string Password { get; set; }

        public string PushToken { get; set; }
    }

    public class resp_Login : TelleDexResponseBase
    {
        public long session_token { get; set; }

        public DataModel.UserInfo user { get; set; }

        public int TimeZone { get; set; }

        public DateTime ServerTime { get; set; }

        public DateTime? KVPortfolioStamp { get; set; }

        public DateTime? InstrumentsStamp { get; set; }

        public DateTime? ContestTypesStamp { get; set; }
    }
}
