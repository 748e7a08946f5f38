namespace CMSMobile.Helpers.Tools
{
    /// <summary>
    /// Asks the user for the device permissions the app needs (camera, files); the platform
    /// project registers its implementation in the DependencyService.
    /// </summary>
    public interface IPermissionHelper
    {
        void CheckRequiredPermissions();
    }
}
