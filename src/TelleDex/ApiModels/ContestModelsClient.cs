/*
 * Contest data shapes. The base types describe a contest type, a state, a scheduled contest, a
 * contestant and a trade. Each API call has its own request and response class built from them.
 * Requests carry the user ID and token, and responses carry the status. MyContestInfo extends a
 * scheduled contest with the caller's own entry and standings. Display, ShowInIndex and
 * DateWithTime attach labels and flags for admin pages. Required and MaxLength mark the rules for
 * input.
 */
using TelleDex.ApiModels;
using System;
using System.Collections.Generic;
namespace TelleDex.ApiModels
{
    public class ContestTypeBase
    {
        public int ContestTypeID { get; set; }
        public string Name { get; set; }
        public string Descritpion { get; set; }
    }

    public class ContestStateBase
    {
        public int ContestStateID { get; set; }
        /// <summary>
        /// MaxLengthAttribute drops its argument, so the 20 stays as source text only.
        /// </summary>
        [MaxLength(20)]
        public string Name { get; set; }
    }

    public class ScheduledContestBase
    {
        /// <summary>
        /// These attributes only attach metadata and change no behaviour in the class.
        /// </summary>
        [ShowInIndex]
        [Display(Name = "Contest ID")]
        public int ScheduledContestID { get; set; }
        [Display(Name = "Contest Type")]
        public int ContestTypeID { get; set; }
        [Display(Name = "Asset Type")]
        public int? AssetTypeID { get; set; }
        [Required, ShowInIndex]
        public string Name { get; set; }
        [ShowInIndex]
        public string Description { get; set; }
        [Required]
        [ShowInIndex]
        [Display(Name = "Start Time")]
        [DateWithTime]
        public DateTime? StartTime { get; set; }
        [Required]
        [ShowInIndex]
        [Display(Name = "End Time")]
        [DateWithTime]
        public DateTime? EndTime { get; set; }
        [Display(Name = "Teams")]
        public int NumberTeams { get; set; }
        [Display(Name = "Max Players (Team)")]
        public int PlayersPerTeam { get; set; }
        [Display(Name = "Min Players (Team)")]
        public int MinPlayersPerTeam { get; set; }
        /// <summary>
        /// Money fields use decimal, which keeps amounts like 0.10 exact in base ten.
        /// </summary>
        [Display(Name = "Entry Fee")]
        public decimal EntryFee { get; set; }
        [Display(Name = "Starting Cash")]
        public decimal StartingCash { get; set; }
        [Display(Name = "Top Prize")]
        public decimal TopPrize { get; set; }
        /// <summary>
        /// Prizes are one string, not a typed list.
        /// </summary>
        public string Prizes { get; set; }
        [Display(Name = "Max Entries")]
        public int MaxNumberEntries { get; set; }
        public int Multiplier { get; set; }
        [Display(Name = "Winners")]
        public int NumberWinners { get; set; }
        [Display(Name = "Contest State")]
        public int ContestStateID { get; set; }
        [Display(Name = "Portfolio Type")]
        public int? PortfolioTypeID { get; set; }
        /// <summary>
        /// long here and in ChatMessageBase, while SendChatMessageRequest and
        /// req_LatestChatMessages use an int ChatID.
        /// </summary>
        public long? ChatID { get; set; }
        [Display(Name = "Entry Count")]
        public int EntryCount { get; set; }
    }
    public class ContestantBase
    {
        public int ContestantID { get; set; }
        public int UserID { get; set; }
        public int ScheduledContestID { get; set; }
        public int TeamID { get; set; }
        public DateTime TimeJoined { get; set; }
        public decimal LastPNL { get; set; }
        public int LastRank { get; set; }
        /// <summary>
        /// Nullable here but a plain int in MyContestInfo, where a missing portfolio reads as 0.
        /// </summary>
        public int? PortfolioID { get; set; }
        public decimal Winnings { get; set; }
        public int NumberOfEntries { get; set; }
        public decimal LatestPotentialWinnings { get; set; }
        public decimal AvailableCash { get; set; }
        public decimal StartupCash { get; set; }
    }


    //This are the models for the actual API calls that are made. The ones aboce are classes that are subclassed for each call
    //as the API models need to be custom to each call and not share parameters with other methods.
    public class MyContestInfo : ScheduledContestBase
    {
        /// <summary>
        /// Adds the caller's own contestant record and totals to the contest fields.
        /// </summary>
        public int ContestantID { get; set; }
        public int PortfolioID { get; set; }
        public decimal MyLastTopPNL { get; set; }
        public int MyLastTopRank { get; set; }
        public decimal MyTotalWinnings { get; set; }
        public int MyTotalEntries { get; set; }
        public decimal MyTotalPotentialWinnings { get; set; }
    }

    public class req_GetContestList : TelleDexRequestBase
    {
        /// <summary>
        /// Each filter is nullable, so any of them can be left unset.
        /// </summary>
        public int? ContestTypeID { get; set; }
        public int? AssetTypeID { get; set; }
        public int? PortfolioTypeID { get; set; }
    }

    public class resp_GetContestList : TelleDexResponseBase
    {
        /// <summary>
        /// Elements are typed as the base class, so they hold no per-user fields.
        /// </summary>
        public List<ScheduledContestBase> contests { get; set; }
    }


    public class MyContestsResponse : TelleDexResponseBase
    {
        public List<MyContestInfo> contests { get; set; }
    }

    public class ContestantsRequest : TelleDexRequestBase
    {
        public int ContestID { get; set; }
    }
    public class ContestantsResponse : TelleDexResponseBase
    {
        public List<ContestantBase> contestants { get; set; }
    }
    public class JoinContestResponse : TelleDexResponseBase
    {
        public MyContestInfo Contest { get; set; }
    }

    public class JoinContestRequest : TelleDexRequestBase
    {
        public int ContestID { get; set; }
        public int TeamID { get; set; }
        /// <summary>
        /// A portfolio can be given by ID, which is nullable, or sent whole in portfolio.
        /// </summary>
        public int? PortfolioID { get; set; }
        public int NumberOfEntries { get; set; }
        public FullPortfolio portfolio { get; set; }
        /// <summary>
        /// A bool with default false unless the caller sets it.
        /// </summary>
        public bool UpdatePortfolioBook { get; set; }
    }
    public class ContestTypesResponse : TelleDexResponseBase
    {
        public List<ContestTypeBase> contestTypes { get; set; }
    }
    public class ContestTransactionBase
    {
        public long ContestTransactionID { get; set; }
        public int ContestantID { get; set; }
        public int ContestID { get; set; }
        /// <summary>
        /// The transaction type is a bare int code.
        /// </summary>
        public int TransactionType { get; set; }

        [MaxLength(10), Required]
        public string Symbol { get; set; }
        /// <summary>
        /// Amount and Price are double, unlike the decimal money fields in the other classes.
        /// </summary>
        public double Amount { get; set; }
        public double Price { get; set; }
        public DateTime? TimePosted {get; set;}
    }
    public class TransactionRequest : TelleDexRequestBase
    {
        /// <summary>
        /// Required is set on the nested object, not on its fields.
        /// </summary>
        [Required]
        public ContestTransactionBase Transaction { get; set; }
    }
    public class TransactionResponse : TelleDexResponseBase
    {
        public ContestTransactionBase Transaction { get; set; }
    }
    public class TransactionsResponse : TelleDexResponseBase
    {
        public List<ContestTransactionBase> Transactions { get; set; }
    }
    public class ContestantPortfolioRequest : TelleDexRequestBase
    {
        /// <summary>
        /// Pairs a contestant with a whole portfolio; the portfolio is marked required.
        /// </summary>
        public int ContestantID { get; set; }
        [Required]
        public FullPortfolio Portfolio { get; set; }
    }
    public class ContestantRequest : TelleDexRequestBase
    {
        public int ContestantID { get; set; }
    }
}
