using System.Collections.Generic;
using System.Linq;
using TelleDex.ApiModels;

namespace TelleDex.DataModel.UserData
{
	/// <summary>
	/// Client state kept on the server as JSON inside UserInfo.PersistedState.
	/// </summary>
	public class PersistedStateData
	{
		/// <summary>
		/// Raw "@@" general messages, kept until the user acts on them.
		/// </summary>
		public List<ChatMessageBase> Notifications = new List<ChatMessageBase>();
		/// <summary>
		/// Friend ids invited, by contest id.
		/// </summary>
		public Dictionary<int, List<int>> UsersInvitedToContest = new Dictionary<int, List<int>>();
		/// <summary>
		/// Highest general message id handled; 0 before the first.
		/// </summary>
		public long LastGeneralMessageIdReceived;

		/// <summary>
		/// Removes the notification and saves the state, so it stays gone after the next login.
		/// </summary>
		public void DeleteNotification(long notificationId)
		{
			if (Notifications.RemoveAll(x => x.ID == notificationId) > 0 && GameDataSource._userDataManager != null)
			{
				GameDataSource._userDataManager.UpdateUser(false, null);
			}
		}

		public void DeleteObsoleteContestInvites(List<int> currentContestIds)
		{
			foreach (int contestId in UsersInvitedToContest.Keys.Where(x => !currentContestIds.Contains(x)).ToList())
			{
				UsersInvitedToContest.Remove(contestId);
			}
		}
	}
}
