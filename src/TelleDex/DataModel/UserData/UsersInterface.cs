/*
 * Contracts for the user record and for the manager that holds the local user. IUser updates
 * itself from UserInfo and builds a UserRequest, with the image included or left out.
 * IUserDataManager adds UpdateUser, which takes an optional new password.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelleDex.ApiModels;

namespace TelleDex.DataModel.UserData
{
    public interface IUser
    {
        int UserId { get; }
        string Username { get; set; }
        string Email { get; set; }
        string Password { get; set; }
        string Country { get; set; }
        string State_Province { get; set; }
        Int64? FacebookID { get; set; }
        List<int> UserFriends { get; set; }
        Texture2D UserImage { get; set; }
        PersistedStateData PersistedState { get; set; }

        void Update(UserInfo data);
        UserRequest CreateUserRequest(bool updateImage);
    }

    public interface IUserDataManager : IDataManager
    {
        IUser LocalUser { get; }
        void UpdateUser(bool updateImage, string newPassword = null);
    }
}
