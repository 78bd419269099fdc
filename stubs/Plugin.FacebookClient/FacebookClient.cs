// Stand-in for the Plugin.FacebookClient package, a sign-in service: no Facebook account is signed in
// on the phone stand-in, so there is no active token.
namespace Plugin.FacebookClient
{
    public class FacebookClientManager
    {
        public string ActiveToken => string.Empty;
    }

    public static class CrossFacebookClient
    {
        public static FacebookClientManager Current { get; } = new FacebookClientManager();
    }
}
