/*
 * One daily report line of delivered material. Quantity is a bare number whose meaning comes from
 * the free-text Unit, for example 12 with "m³". All four values may be null.
 */
namespace CMSMobile
{
    /// <summary>
    /// Material delivered by one company on a daily report.
    /// </summary>
    public class MaterialDelivery : DailyReportItem
    {
        private string comment;
        private string material;
        private double? quantity;
        private string unit;

        public string Comment { get => comment; set => SetProperty(ref comment, value, nameof(Comment)); }

        public string Material { get => material; set => SetProperty(ref material, value, nameof(Material)); }

        public double? Quantity { get => quantity; set => SetProperty(ref quantity, value, nameof(Quantity)); }

        public string Unit { get => unit; set => SetProperty(ref unit, value, nameof(Unit)); }
    }
}
