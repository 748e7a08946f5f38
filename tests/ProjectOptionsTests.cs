/*
 * Edits the WBS items and machines on the two tabs of the project options page. It then checks
 * that the daily report editor offers the result and that an upload sends it to the server. Edit
 * runs the add or edit page for one item after checking its description text, and PickerTexts
 * reads a picker's entries on the main thread. After the upload the server's lists are read back
 * to compare names, parent IDs and the machine ID carried by a new machine operation.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// Project options (WBS items and machines).
    /// </summary>
    public class ProjectOptionsTests
    {
        [Fact]
        public void WBSItemsAndMachinesAreAddedEditedAndRemovedAndReachTheReportsAndTheServer()
        {
            using var session = new Session();
            session.Download();
            session.Tap("Project options");
            var options = session.WaitForPage<ProjectOptionsView>();
            var viewModel = session.ViewModel<ProjectOptionsViewModel>();
            // Each tab is a child page, and both tabs have Add, Edit and Remove, so taps name the
            // tab to find the button on the right one.
            var (wbsTab, machineTab) = session.OnMain(() => (options.Children[0], options.Children[1]));

            session.Select(viewModel.WBSItems.First(x => x.FullName == "Building A"));
            // With an item selected, Add creates a child of that item; after Clear selection, Add
            // creates a top-level section.
            Edit(session, "Add", wbsTab, "below \"Building A\"", "First floor");
            session.Tap("Clear selection");
            Edit(session, "Add", wbsTab, "top-level Section", "Roof");
            session.Select(viewModel.WBSItems.First(x => x.FullName == "Outdoor works"));
            Edit(session, "Edit", wbsTab, "Section", "Landscaping");
            session.Select(viewModel.WBSItems.First(x => x.FullName == "Building A / Basement"));
            session.Tap("Remove", wbsTab);
            session.Answer("remove this item", true);
            var wbs = new[] { "Building A", "Building A / First floor", "Building A / Ground floor", "Building A / Ground floor / Lobby", "Landscaping", "Roof" };
            // The names are sorted before the comparison, so the order in the view model does not
            // matter.
            session.WaitUntil(() => wbs.SequenceEqual(viewModel.WBSItems.Select(x => x.FullName).OrderBy(x => x)), "WBS items");
            // New items have IDs below zero until the server gives them theirs.
            Assert.Equal(new[] { -2, -1 }, viewModel.WBSItems.Where(x => x.ObjectState == ObjectState.Added).Select(x => x.ID).OrderBy(x => x));

            Edit(session, "Add", machineTab, "new machine", "Concrete pump");
            // The second argument chooses the list to select in, here the machines' list.
            session.Select(viewModel.Machines.First(x => x.Name == "Tower crane"), 1);
            Edit(session, "Edit", machineTab, "name of the machine", "Tower crane 2");
            session.Select(viewModel.Machines.First(x => x.Name == "Excavator 20 t"), 1);
            session.Tap("Remove", machineTab);
            session.Answer("remove this item", true);
            var machines = new[] { "Concrete pump", "Tower crane 2" };
            // The machines are compared in their shown order, unlike the WBS names.
            session.WaitUntil(() => machines.SequenceEqual(viewModel.Machines.Select(x => x.Name)), "Machines");
            session.Tap("OK");

            // The daily report editor offers what is left, and a machine operation takes the new machine.
            session.WaitForPage<MainView>();
            session.Tap("Daily reports");
            session.WaitForPage<DailyReportsView>();
            session.Select(session.ViewModel<DailyReportsViewModel>().DailyReports.First());
            session.Tap("Edit");
            var report = session.WaitForPage<DailyReportView>();
            // Children[3] is the report tab whose Add opens the machine operation page, and
            // Children[2] is the one whose Add opens the work item page.
            session.Tap("Add", session.OnMain(() => report.Children[3]));
            session.WaitForPage<MachineOperationView>();
            // The machine picker lists exactly the machines that are left.
            Assert.Equal(machines, PickerTexts(session, 1));
            session.Pick(1, "Concrete pump");
            session.Tap("OK");
            session.WaitForPage<DailyReportView>();
            session.Tap("Add", session.OnMain(() => report.Children[2]));
            session.WaitForPage<WorkItemView>();
            // Skip(1) drops the section picker's first entry before the comparison with the WBS
            // names.
            Assert.Equal(wbs, PickerTexts(session, 1).Skip(1));
            session.Tap("OK");
            session.WaitForPage<DailyReportView>();
            session.Tap("OK");
            session.WaitForPage<DailyReportsView>();
            session.Tap("OK");
            session.WaitForPage<MainView>();

            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            session.Tap("Upload");
            var pump = session.Data.Machines.Single(x => x.Name == "Concrete pump");
            // Every machine operation being unchanged marks the upload as done.
            session.WaitUntil(() => session.Data.DailyReports.All(x => x.MachineOperations.All(y => y.ObjectState == ObjectState.Unchanged)), "Upload");
            Assert.Equal(machines, session.Server("project/machines").Select(x => (string)x["Name"]).OrderBy(x => x));
            var server = session.Server("project/wbsitems");
            Assert.Equal(new[] { "Building A", "First floor", "Ground floor", "Landscaping", "Lobby", "Roof" }, server.Select(x => (string)x["Name"]).OrderBy(x => x));
            // The new floor is stored under the item with ID 1, the one it was added below.
            Assert.Equal(1, (int?)server.Single(x => (string)x["Name"] == "First floor")["ParentID"]);
            // The top-level section has no parent.
            Assert.Null(server.Single(x => (string)x["Name"] == "Roof")["ParentID"]);
            // A pump ID above zero shows that the temporary negative ID was replaced by the
            // server's, and the operation carries that ID.
            Assert.Contains(session.Server("dailyreports/machineoperations"), x => (int?)x["MachineID"] == pump.ID && pump.ID > 0);
        }

        /// <summary>
        /// Presses the button on the tab, checks the description on ProjectOptionView, enters the
        /// name and goes back with OK.
        /// </summary>
        private static void Edit(Session session, string button, Page tab, string description, string name)
        {
            session.Tap(button, tab);
            session.WaitForPage<ProjectOptionView>();
            // The description is checked by containment, so callers pass only its distinctive
            // part.
            Assert.Contains(description, session.ViewModel<ProjectOptionViewModel>().Description);
            session.Type(0, name);
            session.Tap("OK");
            session.WaitForPage<ProjectOptionsView>();
        }

        private static string[] PickerTexts(Session session, int index)
        {
            var picker = session.All<Picker>()[index];
            // Entries are compared by their ToString text.
            return session.OnMain(() => picker.ItemsSource.Cast<object>().Select(x => x.ToString()).ToArray());
        }
    }
}
