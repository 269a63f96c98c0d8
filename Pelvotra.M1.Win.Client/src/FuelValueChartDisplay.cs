/*
 * Holds one chart point: an X label plus a fuel value and a fuel cost, all kept as untyped objects
 * so one list of items can feed two Y series. Items sort by Name, ignoring case.
 */
namespace Pelvotra.M1.Win.Client
{
    using System;

    public class FuelValueChartDisplay : IComparable
    {
        #region Private fields
        private Object _XName;
        private Object _fuelValue;
        private Object _fuelCost;
        private String _name;
        #endregion
        /// <summary>
        /// name of the item, used for sorting
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// value of X to display in Chart
        /// </summary>
        public Object XName
        {
            get { return _XName; }
            set { _XName = value; }
        }
        /// <summary>
        /// value of Y to display in Chart
        /// </summary>
        public Object FuelValue
        {
            get { return _fuelValue; }
            set { _fuelValue = value; }
        }
        /// <summary>
        /// value of Y to display in Chart
        /// </summary>
        public Object FuelCost
        {
            get { return _fuelCost; }
            set { _fuelCost = value; }
        }
        /// <summary>
        /// Compare function
        /// </summary>
        public int CompareTo(Object obj)
        {
            // The argument is cast with as, so passing null or another type makes the member
            // access throw NullReferenceException. A null Name compares lower than any non-null
            // Name, so such items sort first. The comparison is ordinal, so "abc" and "ABC"
            // compare equal.
            return String.Compare(Name, (obj as FuelValueChartDisplay).Name, StringComparison.OrdinalIgnoreCase);
        }

    }
}
