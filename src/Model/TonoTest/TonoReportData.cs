namespace DallaVel.Model.TonoTest
{
    /// <summary>
    /// Values from a posture or outflow report. Each field stays null until its tagged line has
    /// been parsed.
    /// </summary>
    public class TonoReportData
    {
        //**********************************************************************
        //  Properties
        //**********************************************************************

        public ParsedDataDouble SeatedIOP { get; set; }   //Intraocular Pressure (mmHg)
        public ParsedDataDouble SupineIOP { get; set; }   //Intraocular Pressure (mmHg)
        public ParsedDataDouble PostureResponse { get; set; }   //Posture Response (mm/Hg/min)
        public ParsedDataDouble OutflowCoeff { get; set; }   //Outflow Coefficient (μL/mmHg/min)

        public ParsedDataDouble P0C { get; set; }   //P - 0 C (Corrected IOP At 0 torr) (mmHg)
        public ParsedDataDouble InitialIOP { get; set; }   //P i (Initial IOP) (mmHg)
        public ParsedDataDouble FinalIOP { get; set; }   //P f (Final IOP) (mmHg)

        public ParsedDataDouble InitialVt { get; set; }   //Vti (Initial Total Outflow Volume) (μL)
        public ParsedDataDouble FinalVt { get; set; }   //Vtf (Final Total Outflow Volume) (μL)

        public ParsedDataDouble InitialVc { get; set; }   //Vc i (Initial Net Outflow Volume At 0 Torr) (μL)
        public ParsedDataDouble FinalVc { get; set; }   //Vc f (Final Net Outflow Volume At 0 Torr) (μL)

        public ParsedDataDouble DeltaVt { get; set; }   //ΔVt: Final-Initial Total Outflow Volume (μL)
        public ParsedDataDouble DeltaVc { get; set; }   //ΔVc: Final-Initial Net Outflow Volume At 0 Torr (μL)
        public ParsedDataDouble DeltaP { get; set; }   //Pf-Pi: Final-Initial IOP (mmHg)

        //**********************************************************************
        //  Constructor
        //**********************************************************************

        public TonoReportData()
        {
        }

        //**********************************************************************
        //  Methods
        //**********************************************************************

        public void CopyValidData(TonoReportData trd)
        {
            // Each non-null field replaces the current one with a copy, and fields absent from trd
            // are kept. Called once per report line, this builds up the report. A repeated tag
            // overwrites the earlier value.
            if (trd != null)
            {
                if (trd.InitialVc != null)
                    this.InitialVc = new ParsedDataDouble(trd.InitialVc);
                if (trd.FinalVc != null)
                    this.FinalVc = new ParsedDataDouble(trd.FinalVc);

                if (trd.InitialIOP != null)
                    this.InitialIOP = new ParsedDataDouble(trd.InitialIOP);
                if (trd.FinalIOP != null)
                    this.FinalIOP = new ParsedDataDouble(trd.FinalIOP);

                if (trd.SeatedIOP != null)
                    this.SeatedIOP = new ParsedDataDouble(trd.SeatedIOP);
                if (trd.SupineIOP != null)
                    this.SupineIOP = new ParsedDataDouble(trd.SupineIOP);

                if (trd.PostureResponse != null)
                    this.PostureResponse = new ParsedDataDouble(trd.PostureResponse);
                if (trd.OutflowCoeff != null)
                    this.OutflowCoeff = new ParsedDataDouble(trd.OutflowCoeff);

                if (trd.P0C != null)
                    this.P0C = new ParsedDataDouble(trd.P0C);

                if (trd.InitialVt != null)
                    this.InitialVt = new ParsedDataDouble(trd.InitialVt);
                if (trd.FinalVt != null)
                    this.FinalVt = new ParsedDataDouble(trd.FinalVt);

                if (trd.DeltaVt != null)
                    this.DeltaVt = new ParsedDataDouble(trd.DeltaVt);

                if (trd.DeltaVc != null)
                    this.DeltaVc = new ParsedDataDouble(trd.DeltaVc);

                if (trd.DeltaP != null)
                    this.DeltaP = new ParsedDataDouble(trd.DeltaP);
            }
        }
    }
}
