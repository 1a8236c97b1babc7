using System;
using System.Collections;
using System.Collections.Generic;
using TelleDex.ApiModels;
using UnityEngine;

namespace TelleDex.DataModel.PlayerData
{
    // Public interface for players collection. Implementation class is internal.
    public interface IPlayers : IEnumerable
    {
        int Count { get; }

        // Contest retrieval functions.
        bool ContainsPlayer(int id);
       
        /// <summary>
        /// Two overloads: merge from a server profile or from another IPlayer.
        /// </summary>
        void AddOrUpdatePlayer(PlayerProfileBase serverPlayer);
        void AddOrUpdatePlayer(IPlayer player);
        List<IPlayer> GetPlayers(List<int> ids);

        IPlayer GetPlayerById(int id);
        IPlayer GetPlayerByName(string name);
        List<IPlayer> getPlayerList();
    }

    // Public interface for player. Implementation class is internal.
    public interface IPlayer
    {
        int PlayerId { get; }
        string PlayerUserName { get; }
        Texture2D PlayerImage { get; }
        DateTime TimeLastUpdated { get; set; }

        /// <summary>
        /// Updates from either a server profile or another player, matching the collection's
        /// overloads.
        /// </summary>
        void Update(PlayerProfileBase updatedServerPlayer);
        void Update(IPlayer updatedPlayer);
    }
}
