namespace AuthenticationManager
{
    public enum LoginStatus
    {
        LoggedIn,
        NotLoggedIn
    }
}
