namespace TelleDex.DataModel
{
    /// <summary>
    /// The user as the server sends and receives it (resp_Login, UserResponse, UserRequest).
    /// PersistedState is the client's own state as JSON text, stored by the server as sent.
    /// </summary>
    public class UserInfo
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string Country { get; set; }
        public string State_Province { get; set; }
        public long? FacebookID { get; set; }
        public string AvatarBase64 { get; set; }
        public string PersistedState { get; set; }
    }
}
