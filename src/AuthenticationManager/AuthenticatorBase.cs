// A plain stand-in for the program's sign-in service: it holds cookies and a login state that the caller sets; it signs in nowhere.
using System.Net;

namespace AuthenticationManager
{
    public class AuthenticatorBase
    {
        private CookieContainer m_CookieContainer = new CookieContainer();

        public LoginStatus LoggedInState { get; set; } = LoginStatus.NotLoggedIn;

        public CookieContainer GetCookieContainer()
        {
            return m_CookieContainer;
        }

        public bool AddCookieContainer()
        {
            return LoggedInState == LoginStatus.LoggedIn;
        }

        public bool IsLimitedInTrial()
        {
            return true;
        }

        public static string GetDefaultUserAgent()
        {
            return "Mozilla/5.0 (Windows NT 10.0; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36";
        }
    }
}
