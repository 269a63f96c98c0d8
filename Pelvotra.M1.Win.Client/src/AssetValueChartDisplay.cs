using System;
using System.Collections.Generic;
using Pelvotra.M1.Core;

namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// Object for display of chart
    /// </summary>
    public class AssetValueChartDisplay : IComparable
    {

        #region Constructor
        /// <summary>
        /// Sets default property values
        /// </summary>
        public AssetValueChartDisplay()
        {
            
        }
        #endregion 

        #region Member Variables
        /// <summary>
        /// Asset Name
        /// </summary>
        private string sName = string.Empty;

        /// <summary>
        /// No Trip Value
        /// </summary>
        private object objNoTripValue = null;

        /// <summary>
        /// Sum of the distance value
        /// </summary>
        private object objSumDistance = null;

        /// <summary>
        /// Sum of Trip Time Value
        /// </summary>
        private object objTripTime = null;

        /// <summary>
        /// Sum of Idle Time Value
        /// </summary>
        private object objIdleTime = null;

        /// <summary>
        /// Total Consumed Fuel Value
        /// </summary>
        private object objFuelConsumed = null;

        /// <summary>
        /// Asset Id
        /// </summary>
        private int nAssetId;

        /// <summary>
        /// Trip details
        /// </summary>
        private LocationReport[] lrTrips;

        /// <summary>
        /// Assets Fuel Consumption Rate 
        /// </summary>
        private double nVehicleFuelConsumptionRate;

        /// <summary>
        /// Total purchased fuel
        /// </summary>
        private object nFuelPurchased = 0.0;

        /// <summary>
        /// Total fuel cost
        /// </summary>
        private object nFuelCost = 0.0;
        #endregion

        #region Properties

        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            set
            {
                sName = value;
            }

            get
            {
                return sName;
            }
        }

        /// <summary>
        /// Asset Id
        /// </summary>
        public int AssetID
        {
            get
            {
                return nAssetId;
            }
            set
            {
                nAssetId = value;
            }
        }

        
        /// <summary>
        /// Trip detail List
        /// </summary>
        public LocationReport[] Trips
        {
            get
            {
                return lrTrips;
            }
            set
            {
                lrTrips = value;
            }
        }

        /// <summary>
        /// No-Trip Value
        /// </summary>
        public object NoTrip
        {

            set
            {
                objNoTripValue = value;
            }

            get
            {
                return objNoTripValue;
            }
        }

        /// <summary>
        /// Sum of Distance
        /// </summary>
        public object SumDistance
        {
            set
            {
                objSumDistance = value;
            }

            get
            {
                return objSumDistance;
            }
        }

        /// <summary>
        /// Sum of Trip Time
        /// </summary>
        public object SumTripTime
        {
            set
            {
                objTripTime = value;
            }

            get
            {
                return objTripTime;
            }
        }

        /// <summary>
        /// Sum of Idle Time
        /// </summary>
        public object SumIdleTime
        {
            set
            {
                objIdleTime = value;
            }

            get
            {
                return objIdleTime;
            }
        }

        /// <summary>
        /// Assets's Fuel Consumption Rate
        /// </summary>
        public double FuelConsumptionRate
        {
            get
            {
                return nVehicleFuelConsumptionRate;
            }
            set
            {
                nVehicleFuelConsumptionRate = value;
            }
        }

        /// <summary>
        /// Total Consumed Fuel
        /// </summary>
        public object FuelConsumed
        {
            get
            {
                if (objFuelConsumed == null)
                {
                    return 0;
                }
                else
                {
                    return objFuelConsumed;
                }
            }
            set
            {
                objFuelConsumed = value;
            }
        }

        /// <summary>
        /// Total Fuel Purchased
        /// </summary>
        public object FuelPurchased
        {
            get
            {
                return nFuelPurchased;
            }
            set
            {
                nFuelPurchased = value;
            }
        }

        /// <summary>
        /// Fuel Cost
        /// </summary>
        public object FuelCost
        {
            get
            {
                return nFuelCost;
            }
            set
            {
                nFuelCost = value;
            }
        }
        #endregion

        /// <summary>
        /// Compares the name value of the object collection to 
        /// implement IComparable sorting
        /// </summary>
        /// <returns>Int</returns>
        public int CompareTo(object obj)
        {
            return string.Compare(this.Name, 
                (obj as AssetValueChartDisplay).Name, 
                StringComparison.OrdinalIgnoreCase);

        }
    }
}
