/*
 * Player holds one profile: the name, a texture decoded from base64, and the time it was last
 * refreshed. It is built from a server profile or copied from another IPlayer. Players caches them
 * by id and updates an existing entry in place instead of replacing it. Because of that,
 * references handed out earlier see the new values. Lookups return copies of the value list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelleDex.ApiModels;
using UnityEngine;

namespace TelleDex.DataModel.PlayerData
{
	/// <summary>
	/// Another player's public profile.
	/// </summary>
	public class Player : IPlayer
	{
		public Player(PlayerProfileBase profile)
		{
			// PlayerId is set only here and neither Update changes it, so it stays equal to the
			// cache key.
			PlayerId = profile.UserID;
			Update(profile);
		}

		public int PlayerId { get; private set; }
		public string PlayerUserName { get; private set; }
		public Texture2D PlayerImage { get; private set; }
		public DateTime TimeLastUpdated { get; set; }

		public void Update(PlayerProfileBase updatedServerPlayer)
		{
			PlayerUserName = updatedServerPlayer.Username;
			// Each update decodes the image again and replaces the texture. A missing or
			// unreadable image clears it to null.
			PlayerImage = convertBase64ToTexture2D(updatedServerPlayer.AvatarBase64);
			TimeLastUpdated = DateTime.Now;
		}

		public void Update(IPlayer updatedPlayer)
		{
			PlayerUserName = updatedPlayer.PlayerUserName;
			PlayerImage = updatedPlayer.PlayerImage;
			// The timestamp is copied from the other player rather than set to now.
			TimeLastUpdated = updatedPlayer.TimeLastUpdated;
		}

		/// <summary>
		/// Decodes a base64 image; null when there is none or it cannot be read.
		/// </summary>
		public static Texture2D convertBase64ToTexture2D(string base64)
		{
			if (string.IsNullOrEmpty(base64))
			{
				return null;
			}
			byte[] bytes;
			try
			{
				bytes = Convert.FromBase64String(base64);
			}
			catch (FormatException)
			{
				return null;
			}
			// LoadImage resizes the 2x2 texture to the decoded image. It returns false for bytes
			// that are not a PNG or JPG image.
			Texture2D texture = new Texture2D(2, 2);
			return texture.LoadImage(bytes) ? texture : null;
		}
	}

	/// <summary>
	/// Players by id, in the order they were first seen. Updates change the cached object in place.
	/// </summary>
	public class Players : IPlayers
	{
		private readonly Dictionary<int, IPlayer> _players = new Dictionary<int, IPlayer>();

		public int Count { get { return _players.Count; } }

		public bool ContainsPlayer(int id)
		{
			return _players.ContainsKey(id);
		}

		public void AddOrUpdatePlayer(PlayerProfileBase serverPlayer)
		{
			IPlayer player;
			if (_players.TryGetValue(serverPlayer.UserID, out player))
			{
				// The cached object keeps its identity and only its fields change.
				player.Update(serverPlayer);
			}
			else
			{
				_players.Add(serverPlayer.UserID, new Player(serverPlayer));
			}
		}

		public void AddOrUpdatePlayer(IPlayer player)
		{
			IPlayer existing;
			if (_players.TryGetValue(player.PlayerId, out existing))
			{
				existing.Update(player);
			}
			else
			{
				// A new IPlayer is stored itself. A known id only has its values copied into the
				// cached object.
				_players.Add(player.PlayerId, player);
			}
		}

		/// <summary>
		/// The cached players among ids, in the order of ids.
		/// </summary>
		public List<IPlayer> GetPlayers(List<int> ids)
		{
			List<IPlayer> result = new List<IPlayer>();
			// Ids not in the cache are skipped, so the result can be shorter than ids. Repeated
			// ids give repeated entries.
			foreach (int id in ids)
			{
				IPlayer player;
				if (_players.TryGetValue(id, out player))
				{
					result.Add(player);
				}
			}
			return result;
		}

		public IPlayer GetPlayerById(int id)
		{
			IPlayer player;
			_players.TryGetValue(id, out player);
			return player;
		}

		public IPlayer GetPlayerByName(string name)
		{
			// Linear search; the first player with an equal name wins, and there is null when none
			// matches.
			return getPlayerList().Find(x => x.PlayerUserName == name);
		}

		public List<IPlayer> getPlayerList()
		{
			return new List<IPlayer>(_players.Values);
		}

		public IEnumerator GetEnumerator()
		{
			return getPlayerList().GetEnumerator();
		}
	}
}
