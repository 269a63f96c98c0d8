using NLog;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>The client's settings shared by its windows: the main logger they write to.</summary>
    public class TMClientSettings
    {
        public static readonly Logger Logger = LogManager.GetLogger("Pelvotra.M1.Win.Client");
    }
}
