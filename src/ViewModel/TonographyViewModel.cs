/*
 * Holds the values of one tonography report for binding, each as a ParsedDataDouble, plus a unit
 * string. SetData accepts either freshly parsed device data or stored test data and casts it to
 * the tonography type. It then copies each of the fourteen report values into a new
 * ParsedDataDouble. Reset puts a fresh default instance into the same fourteen properties. Neither
 * path touches OutflowCoeffUnit, which changes only through its own setter.
 */
using GalaSoft.MvvmLight;
using DallaVel.Model;
using DallaVel.Model.TonoTest;

namespace DallaVel.ViewModel
{
    public class TonographyViewModel : ViewModelBase, IParsedDataViewModel
    {
        /// <summary>
        /// Every value field starts as a default-constructed instance, the same state Reset
        /// restores, so bindings read an object at startup.
        /// </summary>
        private ParsedDataDouble initialIOP = new ParsedDataDouble();
        private ParsedDataDouble finalIOP = new ParsedDataDouble();
        private ParsedDataDouble seatedIOP = new ParsedDataDouble();
        private ParsedDataDouble supineIOP = new ParsedDataDouble();
        private ParsedDataDouble postureResponse = new ParsedDataDouble();
        private ParsedDataDouble outflowCoeff = new ParsedDataDouble();
        private string outflowCoeffUnit = string.Empty;
        private ParsedDataDouble p0c = new ParsedDataDouble();
        private ParsedDataDouble initialVt = new ParsedDataDouble(); 
        private ParsedDataDouble finalVt = new ParsedDataDouble(); 
        private ParsedDataDouble initialVc = new ParsedDataDouble(); 
        private ParsedDataDouble finalVc = new ParsedDataDouble(); 
        private ParsedDataDouble deltaVt = new ParsedDataDouble(); 
        private ParsedDataDouble deltaVc = new ParsedDataDouble();
        private ParsedDataDouble deltaP = new ParsedDataDouble(); 

        /// <summary>
        /// Each property below writes through Set, which raises PropertyChanged for that property
        /// when the stored value is replaced. The setters add no checks of their own.
        /// </summary>
        public ParsedDataDouble InitialIOP
        {
            get { return initialIOP; }
            set { Set( ref initialIOP, value ); }
        }

        public ParsedDataDouble FinalIOP
        {
            get { return finalIOP; }
            set { Set( ref finalIOP, value ); }
        }

        public ParsedDataDouble SeatedIOP
        {
            get { return seatedIOP; }
            set { Set( ref seatedIOP, value ); }
        }

        public ParsedDataDouble SupineIOP
        {
            get { return supineIOP; }
            set { Set( ref supineIOP, value ); }
        }

        public ParsedDataDouble PostureResponse
        {
            get { return postureResponse; }
            set { Set( ref postureResponse, value ); }
        }

        public ParsedDataDouble OutflowCoeff
        {
            get { return outflowCoeff; }
            set { Set( ref outflowCoeff, value ); }
        }

        public string OutflowCoeffUnit
        {
            get { return outflowCoeffUnit; }
            set { Set( ref outflowCoeffUnit, value ); }
        }

        public ParsedDataDouble P0C
        {
            get { return p0c; }
            set { Set( ref p0c, value ); }
        }

        public ParsedDataDouble InitialVt
        {
            get { return initialVt; }
            set { Set( ref initialVt, value ); }
        }

        public ParsedDataDouble FinalVt
        {
            get { return finalVt; }
            set { Set( ref finalVt, value ); }
        }

        public ParsedDataDouble InitialVc
        {
            get { return initialVc; }
            set { Set( ref initialVc, value ); }
        }

        public ParsedDataDouble FinalVc
        {
            get { return finalVc; }
            set { Set( ref finalVc, value ); }
        }

        public ParsedDataDouble DeltaVt
        {
            get { return deltaVt; }
            set { Set( ref deltaVt, value ); }
        }

        public ParsedDataDouble DeltaVc
        {
            get { return deltaVc; }
            set { Set( ref deltaVc, value ); }
        }

        public ParsedDataDouble DeltaP
        {
            get { return deltaP; }
            set { Set( ref deltaP, value ); }
        }

        /// <summary>
        /// New instances are assigned instead of clearing the old ones, so each value goes through
        /// its setter and bound views are notified.
        /// </summary>
        public void Reset()
        {
            InitialVc = new ParsedDataDouble();
            FinalVc = new ParsedDataDouble();
            InitialIOP = new ParsedDataDouble();
            FinalIOP = new ParsedDataDouble();
            SeatedIOP = new ParsedDataDouble();
            SupineIOP = new ParsedDataDouble();
            PostureResponse = new ParsedDataDouble();
            OutflowCoeff = new ParsedDataDouble();
            P0C = new ParsedDataDouble();
            InitialVt = new ParsedDataDouble();
            FinalVt = new ParsedDataDouble();
            DeltaVt = new ParsedDataDouble();
            DeltaVc = new ParsedDataDouble();
            DeltaP = new ParsedDataDouble();
        }

        /// <summary>
        /// Null is ignored and leaves the current values. Any other object must be a
        /// TonoTypeParser, or the cast throws InvalidCastException.
        /// </summary>
        public void SetData( ReceivedDataParserBase rdp )
        {
            if( rdp != null )
            {
                SetData( ( (TonoTypeParser)rdp ).TonoReportData );
            }
        }

        /// <summary>
        /// Stored data follows the same rule: null is ignored, and anything that is not
        /// TonoTestData throws at the cast. Both public overloads end in the private SetData.
        /// </summary>
        public void SetData( TestDataBase tdb )
        {
            if( tdb != null )
            {
                SetData( ( (TonoTestData)tdb ).TonoReportData );
            }
        }

        /// <summary>
        /// A null report keeps all current values. Otherwise all fourteen values are replaced
        /// together, and none is kept from an earlier report.
        /// </summary>
        private void SetData( TonoReportData trd )
        {
            if( trd != null )
            {
                // Each report value is wrapped in a new ParsedDataDouble, so the object each
                // property holds is never the one inside the report.
                InitialVc = new ParsedDataDouble( trd.InitialVc );
                FinalVc = new ParsedDataDouble( trd.FinalVc );
                InitialIOP = new ParsedDataDouble( trd.InitialIOP );
                FinalIOP = new ParsedDataDouble( trd.FinalIOP );
                SeatedIOP = new ParsedDataDouble( trd.SeatedIOP );
                SupineIOP = new ParsedDataDouble( trd.SupineIOP );
                PostureResponse = new ParsedDataDouble( trd.PostureResponse );
                OutflowCoeff = new ParsedDataDouble( trd.OutflowCoeff );
                P0C = new ParsedDataDouble( trd.P0C );
                InitialVt = new ParsedDataDouble( trd.InitialVt );
                FinalVt = new ParsedDataDouble( trd.FinalVt );
                DeltaVt = new ParsedDataDouble( trd.DeltaVt );
                DeltaVc = new ParsedDataDouble( trd.DeltaVc );
                DeltaP = new ParsedDataDouble( trd.DeltaP );
            }
        }
    }
}
