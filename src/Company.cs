/*
 * Company record whose display text is its Name; the Employees list exists only in memory and is
 * skipped by both SQLite and JSON.
 */
using Newtonsoft.Json;
using SQLite;
using System.Collections.Generic;

namespace CMSMobile
{
  public class Company : DatabaseItem
  {
    public Company()
    {
      Employees = new List<Employee>();
    }

    [Ignore, JsonIgnore]
    public List<Employee> Employees { get; set; }
    public string Name { get; set; }

    public override string ToString()
    {
      return Name;
    }
  }
}
