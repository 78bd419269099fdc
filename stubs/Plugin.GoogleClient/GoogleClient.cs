// Stand-in for the Plugin.GoogleClient package, a sign-in service: it signs in the Google account that
// the phone stand-in (stubs/Phone) was given, with a token that names it, or reports the error it was given.
using System;
using System.Threading.Tasks;
using Plugin.GoogleClient.Shared;

namespace Plugin.GoogleClient.Shared
{
    public enum GoogleActionStatus { Canceled, Unauthorized, Completed, Error }

    public enum GoogleClientErrorType { SignInDefaultError }

    public class GoogleUser
    {
    }

    public class GoogleResponse<T>
    {
    }

    public class GoogleClientResultEventArgs<T> : EventArgs
    {
        public GoogleClientResultEventArgs(GoogleActionStatus status) => Status = status;

        public GoogleActionStatus Status { get; }
    }

    public class GoogleClientErrorEventArgs : EventArgs
    {
        public GoogleClientErrorType Error { get; set; }
        public string Message { get; set; }
    }
}

namespace Plugin.GoogleClient
{
    public interface IGoogleClientManager
    {
        string AccessToken { get; }
        bool IsLoggedIn { get; }
        event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        event EventHandler OnLogout;
        event EventHandler<GoogleClientErrorEventArgs> OnError;
        Task<GoogleResponse<GoogleUser>> LoginAsync();
        void Logout();
    }

    public class GoogleClientManager : IGoogleClientManager
    {
        /// <summary>The Google account signed in on this phone; none: the user cancels the sign-in.</summary>
        public string Account { get; set; }

        /// <summary>An error that the next sign-in reports through OnError instead of signing in.</summary>
        public string Error { get; set; }

        public string AccessToken { get; private set; }
        public bool IsLoggedIn => AccessToken != null;

        public event EventHandler<GoogleClientResultEventArgs<GoogleUser>> OnLogin;
        public event EventHandler OnLogout;
        public event EventHandler<GoogleClientErrorEventArgs> OnError;

        public Task<GoogleResponse<GoogleUser>> LoginAsync()
        {
            string error = Error;
            Error = null;
            if (error != null)
                OnError?.Invoke(this, new GoogleClientErrorEventArgs { Error = GoogleClientErrorType.SignInDefaultError, Message = error });
            else
            {
                AccessToken = string.IsNullOrEmpty(Account) ? null : "google." + Account;
                OnLogin?.Invoke(this, new GoogleClientResultEventArgs<GoogleUser>(IsLoggedIn ? GoogleActionStatus.Completed : GoogleActionStatus.Canceled));
            }
            return Task.FromResult(new GoogleResponse<GoogleUser>());
        }

        public void Logout()
        {
            AccessToken = null;
            OnLogout?.Invoke(this, EventArgs.Empty);
        }
    }

    public static class CrossGoogleClient
    {
        public static IGoogleClientManager Current { get; } = new GoogleClientManager();
    }
}
