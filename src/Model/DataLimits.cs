/*
 * Carries the final and maximum elapsed-time and IOP values that TestDataBase.GetDataLimits reads
 * from one eye's data series.
 */
namespace DallaVel.Model
{
    public class DataLimits
    {
        public double FinalElapsedTimeValue { get; set; }
        public double FinalIOPValue { get; set; }
        public double MaxElapsedTimeValue { get; set; }
        public double MaxIOPValue { get; set; }
    }
}
