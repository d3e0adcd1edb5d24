namespace TelteZa
{
    /// <summary>
    /// An Oracle login: user, password and the data source (host:port/name) it connects to.
    /// </summary>
    public class UserObject
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ConnectTo { get; set; }
    }
}
