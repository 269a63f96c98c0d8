namespace Pelvotra.M1.Win.Client
{
    public partial class AddGroup
    {
        /// <summary>TypeMode of a group edited from a tree (the same values as ETreeTypeMode).</summary>
        public enum EditGroupTypeMode
        {
            PelvotraList = ETreeTypeMode.Pelvotra, Vehicles = ETreeTypeMode.Vehicle,
            Personnel = ETreeTypeMode.Personnel, Other = ETreeTypeMode.Other
        }
    }
}
