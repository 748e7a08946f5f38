/*
 * Shows how many added, modified and deleted records of each kind are pending in the shared
 * project data, and uploads them on command. The upload runs SaveProjectData on a background task.
 * Meanwhile the data manager's events drive the progress bar and error display. When the task
 * ends, every count property is raised again and the busy flag is cleared. While busy, both the
 * upload command and the OK (leave page) command are disabled.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Essentials;

using CMSMobile.Helpers.Tools;

namespace CMSMobile
{
	public class UploadViewModel : ViewModelBase
	{
		// DATA
		private readonly Data data;
		private readonly WebServiceDataManager dataManager;

		public UploadViewModel()
		{
			// Holds the global Data instance itself, so the counts shown here and the object
			// passed to the save are the same data.
			data = Globals.Instance.Data;
			dataManager = new WebServiceDataManager();
			// These handlers feed the progress bar: start resets it to zero and shows it, end
			// hides it, and each progress event updates both value and message.
			dataManager.ProgressStart += (s, args) =>
			{
				Progress = 0;
				ProgressVisible = true;
			};
			dataManager.ProgressEnd += (s, args) =>
			{
				ProgressVisible = false;
			};
			dataManager.Progress += (s, args) =>
			{
				Progress = args.Progress / 100;
				ProgressText = args.Message;
			};
			dataManager.Message += (s, args) => { this.DisplayError(args.Message); };

			OKCommand = new Command(OKCommandExecute, () => OKCommandCanExecute);
			UploadCommand = new Command(UploadCommandExecute, () => UploadCommandCanExecute);
		}

		// PUBLIC
		public int DeficienciesAdded
		{
			// Each count is recomputed by walking the data on every read, and the UI only picks up
			// new values when PropertyChanged is raised for it after an upload.
			get { return GetDeficienciesCount(ObjectState.Added); }
		}
		public int DeficienciesDeleted
		{
			get { return GetDeficienciesCount(ObjectState.Deleted); }
		}
		public int DeficienciesModified
		{
			get { return GetDeficienciesCount(ObjectState.Modified); }
		}

		public int DailyReportsAdded
		{
			get { return GetDailyReportsCount(ObjectState.Added); }
		}
		public int DailyReportsDeleted
		{
			get { return GetDailyReportsCount(ObjectState.Deleted); }
		}
		public int DailyReportsModified
		{
			get { return GetDailyReportsCount(ObjectState.Modified); }
		}

		public int PhotosAdded
		{
			get { return GetPhotosCount(ObjectState.Added); }
		}
		public int PhotosDeleted
		{
			get { return GetPhotosCount(ObjectState.Deleted); }
		}
		public int PhotosModified
		{
			get { return GetPhotosCount(ObjectState.Modified); }
		}

		public int QCListsAdded
		{
			get { return GetQCListsCount(ObjectState.Added); }
		}
		public int QCListsDeleted
		{
			get { return GetQCListsCount(ObjectState.Deleted); }
		}
		public int QCListsModified
		{
			get { return GetQCListsCount(ObjectState.Modified); }
		}

		
		// XAML BINDING
		private bool isBusy;
		public bool IsBusy
		{
			get { return isBusy; }
			private set
			{
				if (isBusy != value)
				{
					isBusy = value;
					this.OnPropertyChanged(nameof(IsBusy));

					// Re-evaluates both commands so their bound buttons disable as soon as an
					// upload starts and enable again when it ends.
					UploadCommand.ChangeCanExecute();
					OKCommand.ChangeCanExecute();
				}
			}
		}

		private bool progressVisible;
		public bool ProgressVisible
		{
			get { return progressVisible; }
			private set
			{
				if (progressVisible != value)
				{
					progressVisible = value;
					this.OnPropertyChanged(nameof(ProgressVisible));
				}
			}
		}

		const double EPSILON = 0.01;

		private double progress;
		public double Progress
		{
			get { return progress; }
			private set
			{
				// Changes of 0.01 or less are ignored to limit notifications; for example, going
				// from 0.50 to 0.505 is dropped, while 0.50 to 0.52 updates the bar.
				if(Math.Abs(progress - value) > EPSILON)
				{
					progress = value;
					this.OnPropertyChanged(nameof(Progress));
				}
			}
		}

		private string progressText;
		public string ProgressText
		{
			get { return progressText; }
			private set
			{
				if (progressText != value)
				{
					progressText = value;
					this.OnPropertyChanged(nameof(ProgressText));
				}
			}
		}

		public Command OKCommand { get; }
		private void OKCommandExecute()
		{
			// Leaves the page; reachable only while no upload is running.
			Navigation.Pop();
		}
		private bool OKCommandCanExecute
		{
			get { return !isBusy; }
		}

		public Command UploadCommand { get; }
		private void UploadCommandExecute()
		{
			// Set before the task is built so both commands are disabled before any work begins.
			IsBusy = true;
			try
			{
				// The task is created unstarted so the continuation can be attached before it
				// runs.
				var t = new Task(() =>
				{
						dataManager.SaveProjectData(data);
				});
				// Runs on the captured synchronization context so the count change notifications
				// reach bindings on the UI thread after the save finishes, whether it succeeded or
				// threw; the page stays busy until then.
				t.ContinueWith((task) =>
				{
					OnPropertyChanged(nameof(DeficienciesAdded));
					OnPropertyChanged(nameof(DeficienciesModified));
					OnPropertyChanged(nameof(DeficienciesDeleted));
					OnPropertyChanged(nameof(DailyReportsAdded));
					OnPropertyChanged(nameof(DailyReportsModified));
					OnPropertyChanged(nameof(DailyReportsDeleted));
					OnPropertyChanged(nameof(PhotosAdded));
					OnPropertyChanged(nameof(PhotosModified));
					OnPropertyChanged(nameof(PhotosDeleted));
					OnPropertyChanged(nameof(QCListsAdded));
					OnPropertyChanged(nameof(QCListsModified));
					OnPropertyChanged(nameof(QCListsDeleted));
					IsBusy = false;
				}, TaskScheduler.FromCurrentSynchronizationContext());
				t.Start();
			}
			catch(Exception ex)
			{
				// Only failures while building or starting the task land here; an exception thrown
				// by the save ends the task and the continuation still runs.
				this.DisplayError(ex.Message);
				IsBusy = false;
			}
		}
		private bool UploadCommandCanExecute
		{
			get { return !isBusy; }
		}

		// PRIVATE
		private int GetDeficienciesCount(ObjectState state)
		{
			// Adds deficiencies in the given state to their causers in that state; for example,
			// two added deficiencies with one added causer each give 4. An empty list gives 0.
			var count = 0;
			if (data.Deficiencies.Any())
			{
				count += data.Deficiencies.Count((x) => x.ObjectState == state);
				foreach (var deficiency in data.Deficiencies)
				{
					if (deficiency.DeficiencyCausers.Any())
					{
						count += deficiency.DeficiencyCausers.Count((x) => x.ObjectState == state);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Same pattern as deficiencies, but each daily report contributes its workers, work items,
		/// machine operations and material deliveries.
		/// </summary>
		private int GetDailyReportsCount(ObjectState state)
		{
			var count = 0;
			if (data.DailyReports.Any())
			{
				count += data.DailyReports.Count((x) => x.ObjectState == state);
				foreach (var dailyReport in data.DailyReports)
				{
					if (dailyReport.Workers.Any())
					{
						count += dailyReport.Workers.Count((x) => x.ObjectState == state);
					}
					if (dailyReport.WorkItems.Any())
					{
						count += dailyReport.WorkItems.Count((x) => x.ObjectState == state);
					}
					if (dailyReport.MachineOperations.Any())
					{
						count += dailyReport.MachineOperations.Count((x) => x.ObjectState == state);
					}
					if (dailyReport.MaterialDeliveries.Any())
					{
						count += dailyReport.MaterialDeliveries.Count((x) => x.ObjectState == state);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Photos have no child items, so only the top-level list is counted.
		/// </summary>
		private int GetPhotosCount(ObjectState state)
		{
			var count = 0;
			if (data.Photos.Any())
			{
				count += data.Photos.Count((x) => x.ObjectState == state);
			}
			return count;
		}

		/// <summary>
		/// Adds QC lists in the given state to the QC items in that state from every list.
		/// </summary>
		private int GetQCListsCount(ObjectState state)
		{
			var count = 0;
			if (data.QCLists.Any())
			{
				count += data.QCLists.Count((x) => x.ObjectState == state);
				foreach (var qcList in data.QCLists)
				{
					if (qcList.QCItems.Any())
					{
						count += qcList.QCItems.Count((x) => x.ObjectState == state);
					}
				}
			}
			return count;
		}
	}
}
