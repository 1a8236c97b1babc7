/*
 * Wraps the server's contestant record for client use: it is built either by copying matching
 * properties from a server ContestantBase or from contest, player and optional portfolio ids, and
 * it exposes those ids under shorter read-only names.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using UnityEngine;

namespace TelleDex.DataModel
{
	public class ClientContestantBase:ContestantBase
	{
        public ClientContestantBase(ContestantBase serverContestant)
        {
            Helpers.CopySourceProperties(serverContestant, this);          
        }

        public ClientContestantBase() {}

        public ClientContestantBase(int contestId, int playerId, int? portfolioId)
        {
            this.ScheduledContestID = contestId;
            this.UserID = playerId;
            this.PortfolioID = portfolioId;
        }

        #region -------  Public Properties --------
        /// <summary>
        /// The ContestId, PlayerId and PortfolioId getters only read the inherited server fields,
        /// so setting those fields, as the id constructor does, is what changes them.
        /// </summary>
        public int ContestId
        {
            get { return ScheduledContestID; }
        }
        public int PlayerId
        {
            get { return UserID; }
        }
        public int? PortfolioId
        {
            get { return PortfolioID; }
        }
        #endregion
	}
}
