/*
 * Holds one month's total fuel figure and keeps an English month name in step with the month
 * number. Setting Month, including through the constructor, fills MonthStr.
 */
using Pelvotra.M1.Configuration;
using Core = Pelvotra.M1.Core;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Pelvotra.M1.Win.Client
{
    public class MonthlyAnalogFuelReadings
    {
        private int _month;

        public int Month
        {
            get
            {
                return _month;
            }
            set
            {
                _month = value;
                // Numbers 1 to 12 map to January through December. Any other value, such as 0 or
                // 13, leaves MonthStr empty, but the number is still stored.
                switch (_month)
                { 
                    case 1:
                        MonthStr = "January";
                        break;
                    case 2:
                        MonthStr = "February";
                        break;
                    case 3:
                        MonthStr = "March";
                        break;
                    case 4:
                        MonthStr = "April";
                        break;
                    case 5:
                        MonthStr = "May";
                        break;
                    case 6:
                        MonthStr = "June";
                        break;
                    case 7:
                        MonthStr = "July";
                        break;
                    case 8:
                        MonthStr = "August";
                        break;
                    case 9:
                        MonthStr = "September";
                        break;
                    case 10:
                        MonthStr = "October";
                        break;
                    case 11:
                        MonthStr = "November";
                        break;
                    case 12:
                        MonthStr = "December";
                        break;
                    default:
                        MonthStr = "";
                        break;
                }
            }
        }

        /// <summary>
        /// MonthStr can also be set directly, and the value then holds until Month is set again.
        /// </summary>
        public string MonthStr
        {
            get;
            set;
        }

        public double TotalFuel
        {
            get;
            set;
        }

        /// <summary>
        /// The month goes through the Month setter, so MonthStr is filled at once; for example, (3,
        /// 120.5) gives "March" with a total of 120.5.
        /// </summary>
        public MonthlyAnalogFuelReadings(int month, double fuel)
        {
            Month = month;
            TotalFuel = fuel;
        }
    }
}
