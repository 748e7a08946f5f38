/*
 * Supplies a picker entry for the empty choice, labelled with the given name or the localized
 * "None" and wrapped in parentheses, such as "(All)" for "All".
 */
using System.Text;

namespace CMSMobile.Helpers.Controls
{
	/// <summary>
	/// The empty/none picker item
	/// </summary>
	public class EmptyPickerItem : PickerItemBase
	{
		private readonly string _name;

		public EmptyPickerItem(string name = null) 
		{
			_name = name ?? Localize.GetString("None");
		}

		public override string Name => $"({_name})";
	}
}
