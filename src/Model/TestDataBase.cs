/*
 * Stores one eye's results: a chart series with elapsed time as X and IOP as Y, plus the lines of
 * the device report. SetChartData stores a Clone() of the given series, and GetChartData returns a
 * Clone() rather than the stored instance, while the raw X and Y lists are handed out directly.
 * The query methods return null, NaN or 0 when no series is set. GetDataLimits bundles four of
 * them into a DataLimits.
 */
using System.Collections.Generic;

using SciChart.Charting.Model.DataSeries;

namespace DallaVel.Model
{
    public class TestDataBase
    {
        //**********************************************************************
        //  Properties
        //**********************************************************************

        public List<string> ReportStrings { get; set; } = new List<string>();
        public IDataSeries<double, double> Data { get; set; }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        public void AddToReport(string line)
        {
            ReportStrings.Add(line);
        }

        public void ClearData()
        {
            // Removes both the series and the report; ClearReport is the virtual variant that
            // keeps the series.
            Data = null;
            ReportStrings.Clear();
        }

        public virtual void ClearReport()
        {
            ReportStrings.Clear();
        }

        public bool DataExists()
        {
            // A series with no points counts as no data.
            if ((Data != null) && (Data.Count > 0))
                return true;

            return false;
        }

        public bool ReportExists()
        {
            if (ReportStrings.Count > 0)
                return true;

            return false;
        }


        public IDataSeries<double, double> GetChartData()
        {
            if (Data != null)
                return Data.Clone();

            return null;
        }


        public int GetDataCount()
        {
            if(Data != null)
                return Data.Count;

            return 0;
        }


        /// <summary>
        /// With no series, the final values come back NaN while the maximum values come back 0.0.
        /// </summary>
        public DataLimits GetDataLimits()
        {
            return new DataLimits()
            {
                FinalElapsedTimeValue = GetFinalElapsedTimeValue(),
                FinalIOPValue = GetFinalIopValue(),
                MaxElapsedTimeValue = GetMaxElapsedTimeValue(),
                MaxIOPValue = GetMaxIopValue()
            };
        }


        /// <summary>
        /// Returns the series' own X list, not a clone as GetChartData does.
        /// </summary>
        public IList<double> GetElapsedTimeValues()
        {
            if (Data != null)
                return Data.XValues;

            return null;
        }


        /// <summary>
        /// Reads the last point by index; for points at 0, 1 and 2 seconds it returns 2.
        /// </summary>
        public double GetFinalElapsedTimeValue()
        {
            if (Data != null)
                if (Data.Count > 0)
                    return Data.XValues[Data.Count - 1];

            return double.NaN;
        }


        public double GetFinalIopValue()
        {
            if (Data != null)
                if (Data.Count > 0)
                    return Data.YValues[Data.Count - 1];

            return double.NaN;
        }


        public IList<double> GetIopValues()
        {
            if (Data != null)
                return Data.YValues;

            return null;
        }


        /// <summary>
        /// Returns 0.0 when there is no series, unlike the NaN of the final-value methods.
        /// </summary>
        public double GetMaxElapsedTimeValue()
        {
            if (Data != null)
                return (double)Data.XMax;

            return 0.0;
        }


        public double GetMaxIopValue()
        {
            if (Data != null)
                return (double)Data.YMax;

            return 0.0;
        }


        /// <summary>
        /// chartData must not be null, because Clone is called on it.
        /// </summary>
        public void SetChartData(IDataSeries<double, double> chartData)
        {
            Data = chartData.Clone();
        }
    }
}
