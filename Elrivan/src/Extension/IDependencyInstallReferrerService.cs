/*
 * Declares queries for an install referrer URL and for the referrer client's completion and error
 * state.
 */
namespace Elrivan.Extension
{
    public interface IDependencyInstallReferrerService
    {
        string GetReferrerUrl();
        bool RequestFinished();
        bool ReferrerClientError();
        string ReferrerClientErrorMessage();
    }
}
