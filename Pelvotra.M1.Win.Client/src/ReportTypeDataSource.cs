namespace Pelvotra.M1.Win.Client
{
    /// <summary>One line of the main window's report filter combo: the ECommonReportType value, its text, and whether it takes the custom type list.</summary>
    public class ReportTypeDataSource
    {
        public ReportTypeDataSource(int nValue, string sName, bool bIsCustom)
        {
            Value = nValue;
            Name = sName;
            IsCustom = bIsCustom;
        }

        public int Value { get; private set; }

        public string Name { get; private set; }

        public bool IsCustom { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
