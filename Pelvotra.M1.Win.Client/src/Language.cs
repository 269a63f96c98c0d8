namespace Pelvotra.M1.Configuration
{
    /// <summary>One language the client can show: its resource dictionary file (lang.*.xaml) and details.</summary>
    public class Language
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public string ResourceFile { get; set; }
        public string Version { get; set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
