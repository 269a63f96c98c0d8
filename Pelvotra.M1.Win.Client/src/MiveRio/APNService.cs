using System.CodeDom.Compiler;
using System.ServiceModel;

namespace Pelvotra.M1.Win.Client.MiveRio
{
    #region Service Contracts

    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName="MiveRio.IAPNService")]
    public interface IAPNService
    {

        [OperationContract(Action="http://tempuri.org/IAPNService/GetAPNs", ReplyAction="http://tempuri.org/IAPNService/GetAPNsResponse")]
        Pelvotra.M1.Core.AccessPointName[] GetAPNs();

        [OperationContract(Action="http://tempuri.org/IAPNService/AddNewAPN", ReplyAction="http://tempuri.org/IAPNService/AddNewAPNResponse")]
        Pelvotra.M1.Core.AccessPointName AddNewAPN(string APNName, string Username, string Password, string IMSI, string ProfileName);

        [OperationContract(Action="http://tempuri.org/IAPNService/UpdateAPN", ReplyAction="http://tempuri.org/IAPNService/UpdateAPNResponse")]
        void UpdateAPN(Pelvotra.M1.Core.AccessPointName apn);

        [OperationContract(Action="http://tempuri.org/IAPNService/DeleteAPN", ReplyAction="http://tempuri.org/IAPNService/DeleteAPNResponse")]
        void DeleteAPN(Pelvotra.M1.Core.AccessPointName apn);

        [OperationContract(Action="http://tempuri.org/IAPNService/AssignAPNToDevice", ReplyAction="http://tempuri.org/IAPNService/AssignAPNToDeviceResponse")]
        void AssignAPNToDevice(Pelvotra.M1.Core.AccessPointName apn, Pelvotra.M1.Core.Device dev);
    }

    #endregion

    #region Enumerations

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.6.1590.0")]
    [global::System.SerializableAttribute()]
    [global::System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Pelvotra.M1.Core")]
    public enum EEntityStatus
    {

        /// <remarks/>
        None = 0,

        /// <remarks/>
        New = 1,

        /// <remarks/>
        Updated = 2,

        /// <remarks/>
        Deleted = 3,
    }

    #endregion
}
