/*
 * Fills the notifications dialog from two sources: messages stored in the current user's persisted
 * state and contest events built on the fly from every contest. Each valid item takes a pooled
 * list entry under the table, with grey shading alternating across both groups, and entries are
 * returned to the pool before each rebuild. Stored messages that cannot be turned into a
 * notification are deleted from persisted state after the list is built.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using BFWUIManager_Namespace;
using Mivevik.SpawnSystem;
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;

public class popup_Notifications : UIDialog {
	
	public UIScrollView	scrollView;
	public UITable	table;
	public static popup_Notifications singleton;
	
	private SpawnPool _mySpawnPool;
	/// <summary>
	/// Fetches the pool lazily on first use and logs an error if the overlord has none, in which
	/// case callers receive null.
	/// </summary>
	private SpawnPool mySpawnPool
	{
		get { 
			if (_mySpawnPool == null)
			{
				_mySpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("NotificationsListEntries");
			}
			
			if (_mySpawnPool == null)
			{
				Debug.LogError("--- ERROR: Unable to get spawn pool for popup_Notifications.");
			}
			
			return _mySpawnPool;
		}
	}
	
	/// <summary>
	/// Set by CreateEntryFromPool and read right after each call to initialise the entry just
	/// taken.
	/// </summary>
	private	GameObject	newPoolEntry;
	private List<GameObject>	activeListEntries = new List<GameObject>();
	
	public override void initDialog ()
	{
		myDialogType = BFWUIManager.uiDialogs.HUDNotifications;
		singleton = this;
		base.initDialog ();
	}
	
	public override void transitionInPrepare ()
	{
		clearEntries();
		
		base.transitionInPrepare ();
	}
	
	public override void transitionInCompleted ()
	{
		populateEntries();
		base.transitionInCompleted ();
	}
	
	public void button_Back ()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false);
	}
	
	//ENTRIES
	private void clearEntries() {
		while(activeListEntries.Count > 0) {
			GameObject thisEntry = activeListEntries[0];
			activeListEntries.RemoveAt(0);
			mySpawnPool.returnObjToPool( thisEntry );
		}
	}
	
	private void populateEntries() {
		
		clearEntries();
		
		// Starts true and is flipped before each entry, so the first entry is not grey, the second
		// is, and so on.
		bool isGreyEntry = true;
		
		List<long> itemsToDelete = new List<long>();
		
		foreach (ChatMessageBase message in DataRepositoryManager.instance.CurrentUser.PersistedState.Notifications)
		{
			Debug.Log ("Message in persisted state: " + message.Message);
			INotification notification;
			string failureMessage;
			
			if (GameDataSource._notificationsProcessor.TryCreateNotification(message.ID, message.Message, out notification, out failureMessage))
			{
				isGreyEntry = !isGreyEntry;
				
				CreateEntryFromPool(isGreyEntry);
				newPoolEntry.GetComponent<NotificationsListEntry>().initEntry(isGreyEntry, notification);
			}
			else
			{
				Debug.LogWarning("Notification message has invalid data.  Deleting from persisted state notification storage.  Message=" + message.Message);
				itemsToDelete.Add(message.ID);
			}
		}
		
		// Invalid messages are collected first and deleted only once the loop over the
		// notifications has finished.
		foreach (long messageId in itemsToDelete)
		{
			GameDataSource._repository.CurrentUser.PersistedState.DeleteNotification(messageId);
		}
		
		// now handle contest events.  These events will be handled differently than normal notifications - they are not persisted
		
		long id = -1;
		foreach (IContestInternal contest in GameDataSource._contestDataManager.Contests.GetAllContests())
		{
			INotification notification;
			
			// try build contest event notification
			if (GameDataSource._notificationsProcessor.TryGetContestEventNotification(id, contest, out notification))
			{
				isGreyEntry = !isGreyEntry;
				
				CreateEntryFromPool(isGreyEntry);
				newPoolEntry.GetComponent<NotificationsListEntry>().initEntry(isGreyEntry, notification);
				
				id--;   // just assign an arbitrary unique id for each message in this case since we are not storing these in persisted state
			}
		}
		
		// The table and scroll view are laid out once, after all entries are added.
		table.Reposition();
		scrollView.ResetPosition();
	}
	
	private void CreateEntryFromPool (bool isGreyEntry)
	{
		newPoolEntry = mySpawnPool.getObjFromPool();
		
		newPoolEntry.transform.parent = table.transform;
		newPoolEntry.transform.localScale = Vector3.one;
		activeListEntries.Add(newPoolEntry);
	}
}
