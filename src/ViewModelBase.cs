/*
 * Base for view models, adding a settable navigation helper.
 */
using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
	public class ViewModelBase : ViewModel
	{
		public ViewModelNavigation Navigation { get; set; }

		public ViewModelBase() {  }
	}
}
