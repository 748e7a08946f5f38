/*
 * Holds one day's site report: weather, work times and comments as change-notifying properties,
 * plus lists of workers, work items, machine operations and material deliveries, and the inherited
 * photos. The four lists are marked Ignore, so SQLite maps only the scalar fields, and each child
 * record carries a DailyReportID that links it to a report. The copy constructor starts a report
 * for another day from an existing one. It builds fresh child objects flagged ObjectState.Added
 * and reuses the photo entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SQLite;
using Newtonsoft.Json;

namespace CMSMobile
{
  public class DailyReport : EditablePhotosItem
  {
    /// <summary>
    /// The four child lists start empty rather than null, so the copy constructor and callers can
    /// add to them without checks.
    /// </summary>
    public DailyReport()
    {
      Workers = new List<Worker>();
      WorkItems = new List<WorkItem>();
      MachineOperations = new List<MachineOperation>();
      MaterialDeliveries = new List<MaterialDelivery>();
    }

    /// <summary>
    /// Backing fields let each setter compare the old and new values before raising a change
    /// notification.
    /// </summary>
    private DateTime day;
    private string comments;
    private string internalComments;
    private int? precipitation;
    private int? temperatureMin;
    private int? temperatureMax;
    private string weather;
    private bool weatherCausedDelay;
    private int? windSpeed;
    private TimeSpan? workTimeStart;
    private TimeSpan? workTimeEnd;

    /// <summary>
    /// Chains to this() first so the child lists exist before the loops below add to them. Day
    /// comes from the argument, and every other scalar comes from the source report.
    /// </summary>
    public DailyReport(DailyReport dailyReport, DateTime day) : this()
    {
      Comments = dailyReport.Comments;
      Day = day;
      InternalComments = dailyReport.InternalComments;
      Precipitation = dailyReport.Precipitation;
      TemperatureMax = dailyReport.TemperatureMax;
      TemperatureMin = dailyReport.TemperatureMin;
      Weather = dailyReport.Weather;
      WeatherCausedDelay = dailyReport.WeatherCausedDelay;
      WindSpeed = dailyReport.WindSpeed;
      WorkTimeStart = dailyReport.WorkTimeStart;
      WorkTimeEnd = dailyReport.WorkTimeEnd;
      // Each child is rebuilt field by field rather than shared, so editing the copy leaves the
      // source's records alone. The child's own ID is not carried over. DailyReportID is set from
      // this report's ID at construction time, and the state is marked Added.
      foreach (var machineOperation in dailyReport.MachineOperations)
      {
        MachineOperations.Add(new MachineOperation
        {
          Company = machineOperation.Company,
          CompanyID = machineOperation.CompanyID,
          Hours = machineOperation.Hours,
          Machine = machineOperation.Machine,
          MachineID = machineOperation.MachineID,
          Number = machineOperation.Number,
          DailyReportID = this.ID,
          ObjectState = ObjectState.Added
        });
      }
      foreach (var materialDelivery in dailyReport.MaterialDeliveries)
      {
        MaterialDeliveries.Add(new MaterialDelivery
        {
          Comment = materialDelivery.Comment,
          Company = materialDelivery.Company,
          CompanyID = materialDelivery.CompanyID,
          Material = materialDelivery.Material,
          Quantity = materialDelivery.Quantity,
          Unit = materialDelivery.Unit,
          DailyReportID = this.ID,
          ObjectState = ObjectState.Added
        });
      }
      // Photos are added as the same entries the source holds; no new photo objects are created.
      foreach (var photo in dailyReport.Photos)
        Photos.Add(photo);
      // The source's worker counts per role are copied one for one into a new Worker per entry.
      foreach (var worker in dailyReport.Workers)
      {
        Workers.Add(new Worker
        {
          Company = worker.Company,
          CompanyID = worker.CompanyID,
          Craftsmen = worker.Craftsmen,
          Foremen = worker.Foremen,
          Helpers = worker.Helpers,
          Machinists = worker.Machinists,
          Others = worker.Others,
          SiteManagers = worker.SiteManagers,
          Supervisors = worker.Supervisors,
          Workers = worker.Workers,
          DailyReportID = this.ID,
          ObjectState = ObjectState.Added
        });
      }
      foreach (var workItem in dailyReport.WorkItems)
      {
        WorkItems.Add(new WorkItem
        {
          Company = workItem.Company,
          CompanyID = workItem.CompanyID,
          Description = workItem.Description,
          Location = workItem.Location,
          WBSItem = workItem.WBSItem,
          WBSItemID = workItem.WBSItemID,
          DailyReportID = this.ID,
          ObjectState = ObjectState.Added
        });
      }
    }

    public DateTime Day
    {
      get => day;
      set
      {
        // Notifies only on a real change: setting Day to the date it already holds raises nothing.
        if (day != value)
        {
          day = value;
          OnPropertyChanged(nameof(Day));
        }
      }
    }

    public string Comments
    {
      get => comments;
      set
      {
        if (comments != value)
        {
          comments = value;
          OnPropertyChanged(nameof(Comments));
        }
      }
    }

    public string InternalComments
    {
      get => internalComments;
      set
      {
        if (InternalComments != value)
        {
          internalComments = value;
          OnPropertyChanged(nameof(InternalComments));
        }
      }
    }

    public int? Precipitation
    {
      get => precipitation;
      set
      {
        // Nullable comparison treats null as its own value. For example, null to null raises
        // nothing, null to 5 raises once, and 5 to null raises once.
        if (precipitation != value)
        {
          precipitation = value;
          OnPropertyChanged(nameof(Precipitation));
        }
      }
    }

    public int? TemperatureMin
    {
      get => temperatureMin;
      set
      {
        if (temperatureMin != value)
        {
          temperatureMin = value;
          OnPropertyChanged(nameof(TemperatureMin));
        }
      }
    }

    public int? TemperatureMax
    {
      get => temperatureMax;
      set
      {
        if (temperatureMax != value)
        {
          temperatureMax = value;
          OnPropertyChanged(nameof(TemperatureMax));
        }
      }
    }

    public string Weather
    {
      get => weather;
      set
      {
        if (weather != value)
        {
          weather = value;
          OnPropertyChanged(nameof(Weather));
        }
      }
    }

    public bool WeatherCausedDelay
    {
      get => weatherCausedDelay;
      set
      {
        if (weatherCausedDelay != value)
        {
          weatherCausedDelay = value;
          OnPropertyChanged(nameof(WeatherCausedDelay));
        }
      }
    }

    public int? WindSpeed
    {
      get => windSpeed;
      set
      {
        if (windSpeed != value)
        {
          windSpeed = value;
          OnPropertyChanged(nameof(WindSpeed));
        }
      }
    }

    public TimeSpan? WorkTimeStart
    {
      get => workTimeStart;
      set
      {
        if (workTimeStart != value)
        {
          workTimeStart = value;
          OnPropertyChanged(nameof(WorkTimeStart));
        }
      }
    }

    public TimeSpan? WorkTimeEnd
    {
      get => workTimeEnd;
      set
      {
        if (workTimeEnd != value)
        {
          workTimeEnd = value;
          OnPropertyChanged(nameof(WorkTimeEnd));
        }
      }
    }

    /// <summary>
    /// Ignore keeps these lists out of the SQLite table. They carry no JsonIgnore, so JSON
    /// serialization still includes them, unlike Company.Employees.
    /// </summary>
    [Ignore]
    public List<Worker> Workers { get; set; }
    [Ignore]
    public List<WorkItem> WorkItems { get; set; }
    [Ignore]
    public List<MachineOperation> MachineOperations { get; set; }
    [Ignore]
    public List<MaterialDelivery> MaterialDeliveries { get; set; }

    /// <summary>
    /// Display text is the report's date, with its format left to the shared tools.
    /// </summary>
    public override string ToString()
    {
      return Globals.Instance.Tools.ToShortDateString(Day);
    }
  }
}
