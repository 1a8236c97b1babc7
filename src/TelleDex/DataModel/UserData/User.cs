/*
 * Keeps the local user's profile and drives sign-in, sign-out and profile updates. User holds
 * profile fields plus a PersistedStateData object and converts to and from the server's UserInfo,
 * with the persisted state as JSON and the avatar as Base64 PNG. UserDataManager keeps the current
 * IUser, turns register, login, logout and friend-list requests into server operations through the
 * repository, and on replies updates the user, clock offset, data stamps and session token on the
 * DataRepositoryManager singleton. Successful register and login replies start instrument
 * initialization, and every handled outcome is passed on through sendResponsePackage.
 */
using System.Collections.Generic;
using TelleDex.Common;
using TelleDex.ApiModels;
using TelleDex.DataModel.PortfolioData;
using UnityEngine;
using Newtonsoft.Json;
using TelleDex.Networking;
using TelleDex.DataModel.PF1v1;
using TelleDex.DataModel.MatchRally;
using TelleDex.DataModel.PlayerData;

namespace TelleDex.DataModel.UserData
{
	#region USER CLASS
	public class User : IUser
	{
		// USER STUFF
		bool _isAuthenticated;
		int _userId;

		/// <summary>
		/// Chains to the parameterless constructor so a new user always has a PersistedState.
		/// </summary>
		public User (int id) : this ()
		{
			_userId = id;
		}

		public User()
		{
			PersistedState = new PersistedStateData ();
		}

		#region GETTERS
		public int UserId {
			get {
				return _userId;
			}
		}
		public string Username { get; set; }
		public string Email { get; set; }
		public string Password { get; set; }
		public string Country { get; set; }
		public string State_Province { get; set; }
		public long? FacebookID { get; set; }
		public List<int> UserFriends { get; set; }
		public Texture2D UserImage { get; set; }
		public PersistedStateData PersistedState { get; set; }

		#endregion

		/// <summary>
		/// Copies the profile fields but not Password or UserFriends. The avatar is decoded from
		/// Base64 on each call, and the persisted state is replaced only when the server sends one;
		/// otherwise the old one is kept.
		/// </summary>
		public void Update (UserInfo data)
		{
			_userId = data.UserID;
			Username = data.Username;
			Email = data.Email;
			State_Province = data.State_Province;
			Country = data.Country;
			FacebookID = data.FacebookID;
			UserImage = Player.convertBase64ToTexture2D(data.AvatarBase64);
			if(data.PersistedState != null)
			{
				PersistedState = JsonConvert.DeserializeObject<PersistedStateData> (data.PersistedState);
			}
		}

		public UserRequest CreateUserRequest(bool updateImage)
		{
			UserInfo newUser = new UserInfo ();
			newUser.Username = Username;
			newUser.Email = Email;
			newUser.Country = Country;
			newUser.State_Province = State_Province;
			newUser.FacebookID = FacebookID;
			newUser.AvatarBase64 = null;
			// The avatar goes out only when asked for and present; otherwise AvatarBase64 stays
			// null. No password is set here, since UpdateUser attaches the new one afterwards.
			if(updateImage == true && UserImage != null)
			{
				newUser.AvatarBase64 = System.Convert.ToBase64String(UserImage.EncodeToPNG());
			}
			// The persisted state is serialized on every request, whether or not it changed.
			newUser.PersistedState = JsonConvert.SerializeObject (PersistedState);
			Debug.Log ("UPDATING USER to server.  persisted state = " + newUser.PersistedState);
			UserRequest request = new UserRequest () { user = newUser };
			return request;
		}
	}
	#endregion




	///////////////////////////////////////////////////////////////////////
	//
	//	USER DATA MANAGER
	//
	///////////////////////////////////////////////////////////////////////

	#region USER DATA MANAGER
	public class UserDataManager : DataManagerBase, IDataManager, IUserDataManager
	{
		/// <summary>
		/// Sends requests to the server and routes the replies back into
		/// HandleServerOperationResponse.
		/// </summary>
		IDataRepositoryManager _repository;
		IUser _user;
		bool _isAuthenticated;

		#region INITIALIZATION
		
		public UserDataManager (IDataRepositoryManager repository)
		{
			_repository = repository;
			_user = new User ();
		}
		#endregion

		public override void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
		{
			switch (operationName) 
			{
			case OperationName.RegisterUser:
				// The caller's user object replaces _user before the request, so the reply handler
				// updates that same object. supportingData must hold an IUser under the "user"
				// key.
				_user = (IUser)supportingData ["user"];
				_repository.RequestServerOperation(OperationName.RegisterUser,new RootDataRequest(){data = new req_Register()    {
						Username = _user.Username,
						Password = _user.Password,
						Email = _user.Email,
						State_Province = _user.State_Province,
						Country = _user.Country,
						PushToken = DataRepositoryManager.instance.pushNotificationToken
					} }
				);
				// Records whether a push token went out with this request; it is set when the
				// request is issued, not when the server answers.
				DataRepositoryManager.instance.pushTokenSubmitted = DataRepositoryManager.instance.pushNotificationToken != null;
				break;
				
			case OperationName.Login:
				_user = (IUser)supportingData ["user"];
				_repository.RequestServerOperation(OperationName.Login, new RootDataRequest(){data = new req_Login() {
						Username = _user.Username,
						Password = _user.Password,
						PushToken = DataRepositoryManager.instance.pushNotificationToken
					}}
				);
				DataRepositoryManager.instance.pushTokenSubmitted = DataRepositoryManager.instance.pushNotificationToken != null;
				break;
			case OperationName.GetUser:
				// Answers from the cached user without a server round trip.
				sendResponsePackage (operationName, _user, null);
				break;
			case OperationName.Logout:
				// Clears the session, user and draft portfolios. _user becomes a new empty user, as
				// at start, until a new login or register sets it.
				DataRepositoryManager.instance.SessionToken = 0;
				_user = new User ();
				_isAuthenticated = false;
				IPortfolioDataManager portfolioMgr = (IPortfolioDataManager)_repository.GetDataManager (DataManagerName.Portfolio);
				portfolioMgr.ClearDraftPortfolios ();
				sendResponsePackage (operationName, null, null);
				break;
			case OperationName.GetFriendList:
				// The request carries no user fields; the reply's friend IDs are stored on _user.
				_repository.RequestServerOperation(OperationName.GetFriendList, new TelleDexRequestBase());
				break;
			}
		}
		
		#region LOCAL CACHING

		// send the local user's changes to the server
		public void UpdateUser(bool updateImage, string newPassword)
		{
			// The image is encoded only when updateImage is true; the new password is attached
			// after the request is built.
			UserRequest userRequest = _user.CreateUserRequest (updateImage);
			userRequest.newPassword = newPassword;
			_repository.RequestServerOperation(OperationName.UpdateUser, userRequest);
		}

		#endregion
		
		#region SERVER RESPONSES
		
		// server handler to parse data and create object appropriately
		//	as well as pass on the completion notice
		public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
		{
			switch (operationName) 
			{
			case OperationName.RegisterUser:
				handleRegisterServerResponse(ResponseData);
				break;
			case OperationName.Login:
				handleLoginUserServerResponse(ResponseData);
				break;
			case OperationName.GetFriendList:
				FriendsResponse friendsResponse = ResponseData.getResponse<FriendsResponse>();
				// Replaces any earlier friend list completely.
				_user.UserFriends = friendsResponse.UserIDs;
				sendResponsePackage(OperationName.GetFriendList, null, new OperationResponseStatus(friendsResponse));
				break;
			case OperationName.UpdateUser:
				UserResponse userResponse = ResponseData.getResponse<UserResponse>();
				sendResponsePackage(OperationName.UpdateUser, null, new OperationResponseStatus(userResponse));
				break;
			}
		}


		#endregion

		#region PROPERTIES

		public IUser LocalUser
		{
			get{
				return _user;
			}
		}

		#endregion

		#region PRIVATE FUNCTIONS

		/// <summary>
		/// Takes the ResponseData class that was created when an OperationRequest is
		/// sent and parses the response into a RegisterUserResponse class, then creates
		/// the appropriate local objects and flags the data layer.
		/// </summary>
		private void handleRegisterServerResponse(ResponseData ResponseData)
		{
			// Registration replies are parsed as the same resp_Login type that login uses.
			resp_Login registerResponse = ResponseData.getResponse<resp_Login>();
			if (registerResponse.isSuccess) {
				
				// Local offset from UTC in hours, with the half hour of a zone such as +5:30.
				double timeZoneOffset = System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).TotalHours;

				// The server's reported time is shifted by TimeZone minus the local offset in
				// hours, e.g. TimeZone 2 and local offset 5.5 shift it by -3.5 hours, and the
				// stored value is local Now minus that shifted time.
				_repository.ServerClockSync = System.DateTime.Now - registerResponse.ServerTime.AddHours (registerResponse.TimeZone - timeZoneOffset);

				// Only the registration path writes the raw reply to debug output.
				_repository.WriteDebug (ResponseData.raw);

				// The user is updated before it is published as CurrentUser, and the stamps and
				// session token are stored before InitializeInstruments runs.
				_user.Update (registerResponse.user);
				DataRepositoryManager.instance.InstrumentsStamp = registerResponse.InstrumentsStamp;
				DataRepositoryManager.instance.KVPortfolioStamp = registerResponse.KVPortfolioStamp;
				DataRepositoryManager.instance.ContestTypesStamp = registerResponse.ContestTypesStamp;

				DataRepositoryManager.instance.CurrentUser = _user;
				DataRepositoryManager.instance.SessionToken = registerResponse.session_token;
				_isAuthenticated = true;

				_repository.InitializeInstruments ();
			} else {
				_isAuthenticated = false;
			}
			// Listeners are notified on success and failure alike; after a failure _user is still
			// the object passed with the request.
			sendResponsePackage (OperationName.RegisterUser, _user, new OperationResponseStatus(registerResponse));
		}
		
		/// <summary>
		/// Takes the ResponseData class that was created when an OperationRequest is
		/// sent and parses the response into a LoginResponse class, then creates
		/// the appropriate local objects and flags the data layer.
		/// </summary>
		private void handleLoginUserServerResponse(ResponseData ResponseData)
		{
			// Handled the same way as registration, apart from the debug output.
			resp_Login loginResponse = ResponseData.getResponse<resp_Login>();
			if (loginResponse.isSuccess) {

				double timeZoneOffset = System.TimeZoneInfo.Local.GetUtcOffset(System.DateTime.Now).TotalHours;

				// Same clock offset calculation as in registration.
				_repository.ServerClockSync = System.DateTime.Now - loginResponse.ServerTime.AddHours (loginResponse.TimeZone - timeZoneOffset);
				_user.Update (loginResponse.user);
				Debug.Log ("After login, persisted state last message id = " + _user.PersistedState.LastGeneralMessageIdReceived);
				DataRepositoryManager.instance.InstrumentsStamp = loginResponse.InstrumentsStamp;
				DataRepositoryManager.instance.KVPortfolioStamp = loginResponse.KVPortfolioStamp;
				DataRepositoryManager.instance.ContestTypesStamp = loginResponse.ContestTypesStamp;

				DataRepositoryManager.instance.CurrentUser = _user;
				DataRepositoryManager.instance.SessionToken = loginResponse.session_token;
				_isAuthenticated = true;

				_repository.InitializeInstruments();
			} else {
				_isAuthenticated = false;
			}
			// Sent for both outcomes, with the status taken from the parsed reply.
			sendResponsePackage (OperationName.Login, _user, new OperationResponseStatus(loginResponse));
		}
		
		#endregion
	}
	#endregion



}
