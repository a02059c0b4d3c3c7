// Stand-in for the SciChart chart package: the data series that the program's chart and test data
// use. It keeps the points in two lists and does no drawing.
using System;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    /// <summary>
    /// A series of X values, each with its Y value.
    /// </summary>
    public interface IDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        int Count { get; }
        IList<TX> XValues { get; }
        IList<TY> YValues { get; }
        IComparable XMax { get; }
        IComparable YMax { get; }

        void Append(TX x, params TY[] yValues);
        void Clear();
        IDataSeries<TX, TY> Clone();
        IDisposable SuspendUpdates();
    }

    /// <summary>
    /// One Y value for each X value, in the order appended.
    /// </summary>
    public class XyDataSeries<TX, TY> : IDataSeries<TX, TY>
        where TX : IComparable
        where TY : IComparable
    {
        public string SeriesName { get; set; }
        public IList<TX> XValues { get; } = new List<TX>();
        public IList<TY> YValues { get; } = new List<TY>();

        public int Count
        {
            get { return XValues.Count; }
        }

        /// <summary>
        /// The largest X value, or default(TX) while the series is empty.
        /// </summary>
        public IComparable XMax
        {
            get { return Max(XValues); }
        }

        public IComparable YMax
        {
            get { return Max(YValues); }
        }

        /// <summary>
        /// Appends x with the first of the Y values.
        /// </summary>
        public void Append(TX x, params TY[] yValues)
        {
            XValues.Add(x);
            YValues.Add(yValues[0]);
        }

        public void Clear()
        {
            XValues.Clear();
            YValues.Clear();
        }

        /// <summary>
        /// Returns an independent copy: changing either series leaves the other as it is.
        /// </summary>
        public IDataSeries<TX, TY> Clone()
        {
            var copy = new XyDataSeries<TX, TY> { SeriesName = SeriesName };

            for (int i = 0; i < Count; ++i)
                copy.Append(XValues[i], YValues[i]);

            return copy;
        }

        /// <summary>
        /// Nothing is drawn here, so there is no redraw to hold back until the scope is disposed.
        /// </summary>
        public IDisposable SuspendUpdates()
        {
            return new UpdateSuspender();
        }

        private static IComparable Max<T>(IList<T> values) where T : IComparable
        {
            T result = default(T);

            for (int i = 0; i < values.Count; ++i)
                if (i == 0 || values[i].CompareTo(result) > 0)
                    result = values[i];

            return result;
        }

        private class UpdateSuspender : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
