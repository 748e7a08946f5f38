/*
 * Base view model that exposes the current project, read from the shared global data on each
 * access.
 */
namespace CMSMobile
{
	public class ProjectViewModelBase : ViewModelBase
	{
		#region Constructor

		public ProjectViewModelBase()
		{
		}

		#endregion

		#region Public

		public Project Project => Globals.Instance.Data.Project;

		#endregion
	}
}
