// Part of the phone stand-in: a stand-in for the Play install-referrer service that the Android head
// registers for the app. It gives the referrer the phone was started with, or a client error.
using Elrivan.Extension;

namespace Elrivan.Phone
{
    class InstallReferrerService : IDependencyInstallReferrerService
    {
        readonly string mReferrer;

        public InstallReferrerService(string referrer) => mReferrer = referrer;

        public string GetReferrerUrl() => mReferrer;

        public bool RequestFinished() => true;

        public bool ReferrerClientError() => mReferrer == null;

        public string ReferrerClientErrorMessage() => mReferrer == null ? "The install referrer service is not available on this phone." : null;
    }
}
