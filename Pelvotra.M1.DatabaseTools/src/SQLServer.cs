/*
 * Wraps a SQL Server name for data binding: setting Name stores it and raises PropertyChanged for
 * "Name" so bound views can refresh.
 */
using System.ComponentModel;

namespace Pelvotra.M1.DatabaseTools
{
   public class SQLServer : INotifyPropertyChanged
   {
      public event PropertyChangedEventHandler PropertyChanged;
       
      public SQLServer(string sName)
      {
         this.sSQLServerName = sName;
         // No handler can be subscribed yet inside the constructor, so this notification reaches
         // no one.
         NotifyPropertyChanged("Name");
      }

      public string Name
      {
         get { return this.sSQLServerName; }
         set
         {
            this.sSQLServerName = value;
            NotifyPropertyChanged("Name");
         }
      }

      protected void NotifyPropertyChanged(string propertyName)
      {
         if (this.PropertyChanged != null)
         {
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      string sSQLServerName;
   }
}
