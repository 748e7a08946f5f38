/*
 * Opens the employee picker directly on top of the main page and checks its two lists. Choosing a
 * company fills the second list with that company's staff. OK stays off until an employee is
 * chosen, and pressing it reports the choice through EmployeeSelected and closes the page.
 */
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The employee picker. No page of the app opens it, so the test opens it as a caller
    /// would: pushed on the navigation, with a handler for EmployeeSelected.
    /// </summary>
    public class EmployeePickerTests
    {
        [Fact]
        public void PickerListsTheChosenCompanysStaffAndReportsThePick()
        {
            using var session = new Session();
            session.Download();
            var main = session.WaitForPage<MainView>();
            var picker = new SelectEmployeeViewModel();
            Employee picked = null;
            // The sender is cast back to the view model, so the test records the selected employee
            // at the moment the event is raised.
            picker.EmployeeSelected += (s, e) => picked = ((SelectEmployeeViewModel)s).SelectedEmployee;
            session.OnMain(() => main.Navigation.PushAsync(ViewFactory.CreatePage(picker)));
            session.WaitForPage<SelectEmployeeView>();
            Assert.False(session.IsEnabled("OK"));

            var lists = session.All<ListView>();
            Assert.Equal(new[] { "Becker Electrical", "Miller Construction", "Stone & Sons Earthworks" },
                session.OnMain(() => lists[0].ItemsSource.Cast<Company>().Select(x => x.Name).ToArray()));
            session.Select(session.Data.Companies.First(x => x.Name == "Miller Construction"));
            var staff = session.OnMain(() => lists[1].ItemsSource.Cast<Employee>().ToList());
            // The names are sorted before the comparison, so the order of the list is not part of
            // the check.
            Assert.Equal(new[] { "Anna Miller", "Tom Brandt" }, staff.Select(x => x.Name).OrderBy(x => x));

            var anna = staff.First(x => x.FirstName == "Anna");
            // Index 1 selects in the second list view, which holds the staff.
            session.Select(anna, 1);
            session.Tap("OK");
            session.WaitForPage<MainView>();
            // Same rather than Equal: the handler must receive the very object taken from the
            // list.
            Assert.Same(anna, picked);
        }
    }
}
