/*
 * Extends IDataManager with draft portfolio lookup by id, a list of all drafts, and clearing.
 */
using System.Collections.Generic;
using TelleDex.ApiModels;

namespace TelleDex.DataModel.PortfolioData
{
    public interface IPortfolioDataManager : IDataManager
    {
        IDraftPortfolio GetDraftPortfolio(int draftPortfolioId);

        List<IDraftPortfolio> AllDraftPortfolios { get; }
        void ClearDraftPortfolios();
    }
}
