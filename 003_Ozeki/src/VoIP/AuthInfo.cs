namespace Ozeki.VoIP
{
    /// <summary>
    /// Username and password as given; neither is checked, and both are fixed after construction.
    /// </summary>
    public class AuthInfo
    {
        public string Username { get; private set; }
        public string Password { get; private set; }

        public AuthInfo(string username, string password)
        {
            Username = username;
            Password = password;
        } // AuthInfo(string username, string password) (ends)
    } // AuthInfo (ends)
} // namespace Ozeki.VoIP (ends)
