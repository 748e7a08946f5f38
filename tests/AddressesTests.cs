using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Addresses.
    /// </summary>
    public class AddressesTests
    {
        [Fact]
        public void AddressesListCompaniesAndStaffAndCallOrWriteToAPerson()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Addresses");
            session.WaitForPage<AddressesView>();
            var lists = session.All<ListView>();
            Assert.Equal(new[] { "Becker Electrical", "Miller Construction", "Stone & Sons Earthworks" },
                session.OnMain(() => lists[0].ItemsSource.Cast<Company>().Select(x => x.Name).ToArray()));

            session.Select(session.OnMain(() => lists[0].ItemsSource.Cast<Company>().First(x => x.Name == "Miller Construction")));
            var staff = session.OnMain(() => lists[1].ItemsSource.Cast<Employee>().ToList());
            Assert.Equal(new[] { "Tom Brandt", "Anna Miller" }, staff.Select(x => x.Name));

            // The phone number and the e-mail address are tapped; Tom Brandt has no e-mail.
            var labels = session.All<Label>();
            // The first label that has a gesture recognizer is taken as the phone number and the
            // second as the e-mail address, so this depends on the order of the labels on the
            // page.
            var tapped = session.OnMain(() => labels.Where(x => x.GestureRecognizers.Any()).Select(x => ((TapGestureRecognizer)x.GestureRecognizers[0]).Command).ToList());
            ICommand phone = tapped[0], email = tapped[1];

            // Selects in the second list view, which holds the staff, as lists[1] shows. Tom
            // Brandt has a phone number but no e-mail address.
            session.Select(staff[0], 1);
            Assert.True(session.OnMain(() => phone.CanExecute(null)));
            Assert.False(session.OnMain(() => email.CanExecute(null)));
            // The lock matches the one OpenAsync takes on the same list. Clearing it first lets
            // Single() below see only this call.
            lock (Xamarin.Essentials.Launcher.Opened) Xamarin.Essentials.Launcher.Opened.Clear();
            session.OnMain(() => phone.Execute(null));
            // The command opens a "tel:" address built from the employee's number.
            Assert.Equal("tel:+49 30 1234561", Xamarin.Essentials.Launcher.Opened.Single().OriginalString);

            session.Select(staff[1], 1);
            session.OnMain(() => email.Execute(null));
            Assert.Equal("anna.miller@miller-construction.example", session.Phone.Tools.Emails.Single());

            // Choosing another company must drop the chosen employee, otherwise the e-mail command
            // would still point at Anna Miller.
            session.Select(session.OnMain(() => lists[0].ItemsSource.Cast<Company>().First(x => x.Name == "Becker Electrical")));
            Assert.False(session.OnMain(() => email.CanExecute(null)), "Anna Miller stayed chosen");
            // Becker Electrical lists exactly one employee, who has an e-mail address but no phone
            // number.
            session.Select(session.OnMain(() => lists[1].ItemsSource.Cast<Employee>().Single()), 1);
            Assert.False(session.OnMain(() => phone.CanExecute(null)));
            Assert.True(session.OnMain(() => email.CanExecute(null)));
        }
    }
}
