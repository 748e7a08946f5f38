/*
 * Drives the daily reports list and the tabbed report editor through a Session that runs the app
 * on downloaded sample data. OpenList downloads the data and opens the list. PickDate handles the
 * modal date page that both Add and Copy show before the editor opens. The first test covers
 * filtering, Add, Copy, Edit and Remove, and the second covers header fields, the four kinds of
 * child rows and a camera photo. The third shows that a copy and its rows survive an exit and
 * reload and are sent on upload.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Forms;
using Xunit;

namespace CMSMobile.Tests
{
    /// <summary>
    /// The daily reports list and the tabbed report editor.
    /// </summary>
    public class DailyReportTests
    {
        /// <summary>
        /// Returns the list's view model so tests can read its filtered DailyReports collection
        /// directly.
        /// </summary>
        static DailyReportsViewModel OpenList(Session session)
        {
            session.Download();
            session.Tap("Daily reports");
            session.WaitForPage<DailyReportsView>();
            return session.ViewModel<DailyReportsViewModel>();
        }

        /// <summary>
        /// Picks the day in the modal date picker and presses OK.
        /// </summary>
        static void PickDate(Session session, DateTime day)
        {
            // The page has to be showing before All looks for its only DatePicker.
            session.WaitForPage<DatePickerView>();
            var picker = session.All<DatePicker>().Single();
            // Controls are changed through OnMain because Xamarin.Forms elements must be touched
            // on the main thread.
            session.OnMain(() => picker.Date = day);
            session.Tap("OK");
        }

        [Fact]
        public void ListFiltersAddsCopiesEditsAndRemovesReports()
        {
            using var session = new Session();
            var list = OpenList(session);
            List<int> Listed() => session.OnMain(() => list.DailyReports.Select(x => x.ID).ToList());
            Assert.Equal(new[] { 1, 2, 3 }, Listed());
            // Field 0 is the text filter and is matched without regard to case, so "FORMWORK"
            // keeps only report 1. Clearing it with "" brings all three reports back.
            session.Type(0, "FORMWORK");
            Assert.Equal(new[] { 1 }, Listed());
            session.Type(0, "");
            // Picker 0 filters by company and picker 1 by location; "(None)" clears a filter.
            session.Pick(0, "Stone & Sons Earthworks");
            Assert.Equal(new[] { 2 }, Listed());
            session.Pick(0, "(None)");
            session.Pick(1, "Building A / Basement");
            Assert.Equal(new[] { 1 }, Listed());
            session.Pick(1, "(None)");

            // Add refuses a day that has a report and opens the editor on a free one, also when the
            // filter hides the new report.
            var first = session.Data.DailyReports.Single(x => x.ID == 1);
            // The selected report serves as a template for Add; here its own day is picked on
            // purpose.
            session.Select(first);
            session.Tap("Add");
            PickDate(session, first.Day);
            // A day that already has a report brings up this alert; after it the date page stays
            // open, so Cancel closes it and nothing is added.
            session.Answer("A daily report for this date already exists.", false);
            session.Tap("Cancel");
            session.WaitForPage<DailyReportsView>();
            Assert.Equal(3, session.Data.DailyReports.Count);
            // With the Stone filter on, only report 2 is listed and can be selected as the
            // template.
            session.Pick(0, "Stone & Sons Earthworks");
            var second = session.Data.DailyReports.Single(x => x.ID == 2);
            session.Select(second);
            session.Tap("Add");
            // The day after report 1 is free, so the editor opens on a new report.
            PickDate(session, first.Day.AddDays(1));
            session.WaitForPage<DailyReportView>();
            var added = session.ViewModel<DailyReportViewModel>().DailyReport;
            Assert.Equal(first.Day.AddDays(1), added.Day);
            Assert.Equal(ObjectState.Added, added.ObjectState);
            // The new report takes its work start time from the selected report 2.
            Assert.Equal(second.WorkTimeStart, added.WorkTimeStart);
            // The new report is kept in the project data even though the company filter hides it
            // from the list.
            Assert.Contains(added, session.Data.DailyReports);
            session.Tap("OK");
            session.WaitForPage<DailyReportsView>();
            session.Pick(0, "(None)");

            // Copy opens the editor on a copy with the rows of the selected report.
            session.Select(first);
            // Copy also asks for a date; day + 2 is free because day + 1 was just taken by Add.
            session.Tap("Copy");
            PickDate(session, first.Day.AddDays(2));
            session.WaitForPage<DailyReportView>();
            var copy = session.ViewModel<DailyReportViewModel>().DailyReport;
            Assert.Equal(first.Day.AddDays(2), copy.Day);
            Assert.Equal(first.Comments, copy.Comments);
            Assert.Equal(first.Workers.Select(x => x.Company), copy.Workers.Select(x => x.Company));
            // Report 1 has two work items, which the copy carries over, matching the counts sent
            // at the end of the third test.
            Assert.Equal(2, session.ViewModel<DailyReportViewModel>().WorkItems.Count);
            session.Tap("OK");
            session.WaitForPage<DailyReportsView>();

            // Edit opens the selected report; Remove takes it off after the question.
            session.Select(first);
            session.Tap("Edit");
            session.WaitForPage<DailyReportView>();
            // Edit works on the stored object itself, not on a copy, so changes in the editor
            // apply to the report at once.
            Assert.Same(first, session.ViewModel<DailyReportViewModel>().DailyReport);
            session.Tap("OK");
            session.WaitForPage<DailyReportsView>();
            session.Select(first);
            session.Tap("Remove");
            session.Answer("Do you really want to remove this daily report?", true);
            // The removal runs after the question is answered, so the test polls. The report stays
            // in the data marked Deleted, and with no report left selected Edit is disabled.
            session.WaitUntil(() => !list.DailyReports.Contains(first), "The report is still listed");
            Assert.Equal(ObjectState.Deleted, first.ObjectState);
            Assert.False(session.IsEnabled("Edit"));
        }

        [Fact]
        public void EditorChangesFieldsChildRowsAndPhotos()
        {
            using var session = new Session();
            OpenList(session);
            var report = session.Data.DailyReports.Single(x => x.ID == 1);
            session.Select(report);
            session.Tap("Edit");
            // The tabbed page: child 0 holds the report fields and children 1 to 4 hold the row
            // lists.
            var editor = session.WaitForPage<DailyReportView>();
            var vm = session.ViewModel<DailyReportViewModel>();

            // Field 0 on the header tab is the weather, and changing it marks the report Modified.
            session.Type(0, "Hail");
            Assert.Equal("Hail", report.Weather);
            Assert.Equal(ObjectState.Modified, report.ObjectState);

            // Each list: add after the first row (carrying over what Data carries), edit that row
            // on its page, remove the added row after the question.
            void Rows<T, TView>(int tab, IList<T> rows, List<T> stored, string question, Action<T, T> carried, Action edit = null)
                where T : DailyReportItem where TView : Page
            {
                // Buttons are searched only inside this tab's page, because each tab has its own
                // Add, Edit and Remove buttons.
                var root = session.OnMain(() => editor.Children[tab]);
                var row = rows[0];
                // The list index is tab - 1 because the header tab has no list, so the first row
                // list belongs to tab 1.
                session.Select(row, tab - 1);
                session.Tap("Add", root);
                session.WaitForPage<TView>();
                // A new row is appended at the end of the editor's list and also stored on the
                // report.
                var added = rows.Last();
                Assert.Contains(added, stored);
                Assert.Equal(ObjectState.Added, added.ObjectState);
                Assert.Equal(report.ID, added.DailyReportID);
                Assert.Same(row.Company, added.Company);
                // Checks the fields each row type copies from the selected row besides the
                // company.
                carried(row, added);
                session.Tap("OK");
                session.WaitForPage<DailyReportView>();

                session.Select(row, tab - 1);
                session.Tap("Edit", root);
                session.WaitForPage<TView>();
                // Field 0 on each row page is the field the caller checks afterwards:
                // SiteManagers, Location, Hours or Material.
                session.Type(0, "7");
                edit?.Invoke();
                session.Tap("OK");
                session.WaitForPage<DailyReportView>();
                Assert.Equal(ObjectState.Modified, row.ObjectState);

                session.Select(added, tab - 1);
                session.Tap("Remove", root);
                session.Answer(question, true);
                // The row leaves the list only after the question is answered, so the test waits
                // for it.
                session.WaitUntil(() => !rows.Contains(added), typeof(T).Name + " was not removed");
                Assert.DoesNotContain(added, stored);
            }

            Rows<Worker, WorkerView>(1, vm.Workers, report.Workers, "this worker entry", (a, b) => { });
            Assert.Equal(7, report.Workers[0].SiteManagers);
            Rows<WorkItem, WorkItemView>(2, vm.WorkItems, report.WorkItems, "this work item", (a, b) =>
            {
                Assert.Equal(a.Location, b.Location);
                Assert.Same(a.WBSItem, b.WBSItem);
            }, () => session.Pick(1, "Outdoor works"));
            Assert.Equal(("7", 5), (report.WorkItems[0].Location, report.WorkItems[0].WBSItemID));
            Rows<MachineOperation, MachineOperationView>(3, vm.MachineOperations, report.MachineOperations, "this machine operation",
                (a, b) => Assert.Same(a.Machine, b.Machine));
            Assert.Equal(7, report.MachineOperations[0].Hours);
            Rows<MaterialDelivery, MaterialDeliveryView>(4, vm.MaterialDeliveries, report.MaterialDeliveries, "this material delivery", (a, b) => { });
            Assert.Equal("7", report.MaterialDeliveries[0].Material);

            // Photos takes a picture with the camera and links it to the report.
            var picture = Path.Combine(session.DataFolder, "camera.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            session.Phone.Tools.NextPicture = picture;
            session.Tap("Photos");
            // Waits for a negative photo ID; this test treats such an ID as the one the new camera
            // photo gets.
            session.WaitUntil(() => report.Photos.Any(id => id < 0), "No photo was linked");
            var photo = session.Data.Photos.Single(x => x.ID == report.Photos.Last());
            Assert.Equal(ObjectState.Added, photo.ObjectState);
            // A photo's file is stored under the files folder, named by its GUID.
            Assert.True(File.Exists(Settings.FilePath + photo.GUID));
        }
    
        [Fact]
        public void CopyWithRowsIsSavedLocallyAndUploaded()
        {
            using var session = new Session();
            OpenList(session);
            var first = session.Data.DailyReports.Single(x => x.ID == 1);
            session.Select(first);
            session.Tap("Copy");
            PickDate(session, first.Day.AddDays(1));
            session.WaitForPage<DailyReportView>();
            // OK on the editor keeps the copy, OK on the list returns to the main page, and
            // ExitAndReload then restarts the app from what was saved.
            session.Tap("OK");
            session.WaitForPage<DailyReportsView>();
            session.Tap("OK");
            session.WaitForPage<MainView>();
            session.ExitAndReload();

            // The copy is found by its day because the ID it got is not known in advance.
            var copy = session.Data.DailyReports.Single(x => x.Day == first.Day.AddDays(1));
            List<DailyReportItem> Rows(DailyReport report) => report.Workers.Cast<DailyReportItem>().Concat(report.WorkItems)
                .Concat(report.MachineOperations).Concat(report.MaterialDeliveries).ToList();
            // The six rows are 2 workers, 2 work items, 1 machine operation and 1 material
            // delivery, copied from report 1. Each is Added and points at the copy's ID, and
            // report 1 keeps its own six.
            Assert.Equal(6, Rows(copy).Count);
            Assert.All(Rows(copy), x => Assert.Equal((copy.ID, ObjectState.Added), (x.DailyReportID, x.ObjectState)));
            Assert.Equal(6, Rows(session.Data.DailyReports.Single(x => x.ID == 1)).Count);

            session.Tap("Upload");
            session.WaitForPage<UploadView>();
            var upload = session.ViewModel<UploadViewModel>();
            // 7 is the copied report plus its six rows, all counted as added.
            Assert.Equal(7, upload.DailyReportsAdded);
            session.Tap("Upload");
            // Upload is done when nothing is left to add and OK can be used again.
            session.WaitUntil(() => upload.DailyReportsAdded == 0 && session.IsEnabled("OK"), "The copy was not sent");
            Assert.False(session.Data.SynchronizationRequired);
            // Reads what the test server holds for daily reports; the copy carries its rows as
            // nested arrays, counted 2, 2, 1, 1 in the order of the names.
            var sent = session.Server("dailyreports/dailyreports").Single(x => (int)x["ID"] == copy.ID);
            Assert.Equal(new[] { 2, 2, 1, 1 }, new[] { "Workers", "WorkItems", "MachineOperations", "MaterialDeliveries" }.Select(x => sent[x].AsArray().Count));
        }
    }
}
