/*
 * Defines the reply type carrying a list of other players' contestants, and OpponentContestant,
 * which adds nothing to ClientContestantBase and only forwards its three constructors.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using System.Collections.Generic;
using UnityEngine;

namespace TelleDex.DataModel
{
    public class OpponentContestantsResponse : TelleDexResponseBase
    {
        public OpponentContestantsResponse() : base() { }

        public List<OpponentContestant> contestants { get; set; }
    }

	/// <summary>
	/// Contest.CalculateTeamPnL sums the LastPNL of these objects by TeamID.
	/// </summary>
	public class OpponentContestant:ClientContestantBase
	{
        public OpponentContestant(int contestId, int playerId, int? portfolioId) : base(contestId, playerId, portfolioId) { }
        public OpponentContestant(ContestantBase serverContestant)
            : base(serverContestant)
        {
        }

        public OpponentContestant() : base() { }        
	}
}
