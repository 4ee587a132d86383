namespace AuthenticationManager
{
    public enum AuthenticationNeededReason
    {
        None,
        NoNeed = None,
        NONE = None,
        PrivateLink,
        INSTAGRAM_BLOCKED,
        INSTAGRAM_LOGIN
    }
}
