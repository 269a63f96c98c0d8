// WCF client classes for IDeviceService and IDeviceGroupService (Reference.DeviceReportContracts.cs), in the form of the generated proxies beside them.
namespace Pelvotra.M1.Win.Client.MiveRio {
    using System;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DeviceServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IDeviceService>, Pelvotra.M1.Win.Client.MiveRio.IDeviceService {
        
        public DeviceServiceClient() {
        }
        
        public DeviceServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DeviceServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeviceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeviceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.Device[] GetAllDevices(int nUserId, System.DateTime dt) {
            return base.Channel.GetAllDevices(nUserId, dt);
        }
        
        public bool UpdateDevice(Pelvotra.M1.Core.Device dev) {
            return base.Channel.UpdateDevice(dev);
        }
        
        public Pelvotra.M1.Core.Device[] UpdateDevices(Pelvotra.M1.Core.Device[] dev, string smsRegistrationFormat) {
            return base.Channel.UpdateDevices(dev, smsRegistrationFormat);
        }
        
        public Pelvotra.M1.Core.Device GetDeviceByID(int ID) {
            return base.Channel.GetDeviceByID(ID);
        }
        
        public Pelvotra.M1.Core.Device GetDeviceByName(string sName) {
            return base.Channel.GetDeviceByName(sName);
        }
        
        public Pelvotra.M1.Core.Device GetDeviceByPhone(string sPhone) {
            return base.Channel.GetDeviceByPhone(sPhone);
        }
        
        public Pelvotra.M1.Core.Device AddDevice(Pelvotra.M1.Core.Device dev, int nUserId) {
            return base.Channel.AddDevice(dev, nUserId);
        }
        
        public Pelvotra.M1.Core.Device[] GetAllEnabledDevices(int nUserId, System.DateTime dt) {
            return base.Channel.GetAllEnabledDevices(nUserId, dt);
        }
        
        public Pelvotra.M1.Core.Device[] GetAllUnassignedDevice(int nUserId, System.DateTime dt) {
            return base.Channel.GetAllUnassignedDevice(nUserId, dt);
        }
        
        public Pelvotra.M1.Core.Device[] GetAllAssignedDevices(int nUserId, System.DateTime dt) {
            return base.Channel.GetAllAssignedDevices(nUserId, dt);
        }
        
        public Pelvotra.M1.Core.Device[] GetUngroupDevices(int nUserId, System.DateTime dt) {
            return base.Channel.GetUngroupDevices(nUserId, dt);
        }
        
        public int[] DeviceIDsWithAlerts(int nUserId) {
            return base.Channel.DeviceIDsWithAlerts(nUserId);
        }
        
        public int[] AssetIDsWithAlerts(int nUserID) {
            return base.Channel.AssetIDsWithAlerts(nUserID);
        }
        
        public bool ClearDeviceAlerts(int DeviceID) {
            return base.Channel.ClearDeviceAlerts(DeviceID);
        }
        
        public bool ClearDeviceAlertsByUser(int DeviceID, int UserID) {
            return base.Channel.ClearDeviceAlertsByUser(DeviceID, UserID);
        }
        
        public bool ClearAssetAlerts(int AssetID) {
            return base.Channel.ClearAssetAlerts(AssetID);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DeviceGroupServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MiveRio.IDeviceGroupService>, Pelvotra.M1.Win.Client.MiveRio.IDeviceGroupService {
        
        public DeviceGroupServiceClient() {
        }
        
        public DeviceGroupServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public DeviceGroupServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeviceGroupServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public DeviceGroupServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Pelvotra.M1.Core.Device_Group[] GetAllDeviceGroups(int nUserID) {
            return base.Channel.GetAllDeviceGroups(nUserID);
        }
        
        public void UpdateDeviceGroup(Pelvotra.M1.Core.Device_Group devGroup) {
            base.Channel.UpdateDeviceGroup(devGroup);
        }
        
        public Pelvotra.M1.Core.Device_Group GetDeviceGroupByID(int ID) {
            return base.Channel.GetDeviceGroupByID(ID);
        }
        
        public Pelvotra.M1.Core.Device_Group AddDeviceGroup(Pelvotra.M1.Core.Device_Group dev) {
            return base.Channel.AddDeviceGroup(dev);
        }
        
        public void DeleteDeviceGroup(Pelvotra.M1.Core.Device_Group dev) {
            base.Channel.DeleteDeviceGroup(dev);
        }
    }
}
