// Stands in for the platform's IPermissionHelper: this phone has granted the camera and file
// access the app asks for, so a check only counts that it was made.
using System.Threading;
using CMSMobile.Helpers.Tools;

namespace StandIn
{
    public sealed class PermissionHelper : IPermissionHelper
    {
        int checks;

        public int Checks => Volatile.Read(ref checks);

        public void CheckRequiredPermissions() => Interlocked.Increment(ref checks);
    }
}
