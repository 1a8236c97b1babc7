/*
 * Portfolio shapes. PortfolioBase holds the summary, PortfolioInstrumentBase holds one holding,
 * and FullPortfolio joins the summary and its holdings list. The request and response wrappers
 * carry these to and from the API with the usual user ID, token and status. The list response
 * returns summaries only, while the drafts response and single-portfolio calls return full
 * portfolios.
 */
using System.Collections.Generic;

namespace TelleDex.ApiModels
{
    public class PortfolioTypeBase
    {
        public int PortfolioTypeID { get; set; }
        public string Name { get; set; }
    }
    public class PortfolioBase
    {
        public int ID { get; set; }
        [Required]
        public string Name { get; set; }
        public string Description { get; set; }
        public int PortfolioTypeID { get; set; }
        public int? ContestTypeID { get; set; }
        public decimal StartingCash { get; set; }
        public int UsageCount { get; set; }
    }
    public class PortfolioInstrumentBase
    {
        public long ID { get; set; }
        /// <summary>
        /// Each holding carries a portfolio type ID but no ID of the portfolio it belongs to.
        /// </summary>
        public int PortfolioTypeID { get; set; }

        [MaxLength(10), Required]
        public string Symbol { get; set; }
        /// <summary>
        /// A holding can be given as a share count or as a percent, and both fields are sent.
        /// </summary>
        public int SharesAbsolute { get; set; }
        public decimal SharesPercent { get; set; }
    }
	
	public class FullPortfolio : PortfolioBase
    {
        /// <summary>
        /// The holdings list is required, while the summary fields come from the base class.
        /// </summary>
        [Required]
        public List<PortfolioInstrumentBase> PortfolioInstruments { get; set; }
    }
    public class PortfolioListResponse : TelleDexResponseBase
    {
        /// <summary>
        /// Summaries without holdings; PortfolioResponse returns a full portfolio.
        /// </summary>
        public List<PortfolioBase> portfolios { get; set; }
    }
    public class req_GetDraftPortfolios : TelleDexRequestBase
    {
    }
    public class resp_GetDraftPortfolios : TelleDexResponseBase
    {
        public List<FullPortfolio> portfolios { get; set; }
    }
    public class PortfolioResponse : TelleDexResponseBase
    {
        public FullPortfolio portfolio { get; set; }
    }
    public class PortfolioRequest : TelleDexRequestBase
    {
        [Required]
        public FullPortfolio portfolio { get; set; }
    }
    public class PortfolioTypesResponse : TelleDexResponseBase
    {
        public List<PortfolioTypeBase> portfolioTypes { get; set; }
    }
	
}
