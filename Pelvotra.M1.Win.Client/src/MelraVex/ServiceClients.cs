// WCF client classes for the MelraVex service contracts (this folder's I*.cs), in the form of the generated proxies in ../MiveRio.
namespace Pelvotra.M1.Win.Client.MelraVex {
    using System;
    using Pelvotra.M1.Business;
    using Pelvotra.M1.Win.Client.MiveRio;
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AssetGroupServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IAssetGroupService>, Pelvotra.M1.Win.Client.MelraVex.IAssetGroupService {
        
        public AssetGroupServiceClient() {
        }
        
        public AssetGroupServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AssetGroupServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AssetGroupServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AssetGroupServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public AssetGroup[] GetAllAssetGroup(string sFilter, int nUserID) {
            return base.Channel.GetAllAssetGroup(sFilter, nUserID);
        }
        
        public bool UpdateAssetGroup(AssetGroup v) {
            return base.Channel.UpdateAssetGroup(v);
        }
        
        public AssetGroup AddAssetGroup(AssetGroup v) {
            return base.Channel.AddAssetGroup(v);
        }
        
        public bool DeleteAssetGroup(AssetGroup v) {
            return base.Channel.DeleteAssetGroup(v);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class AssetServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IAssetService>, Pelvotra.M1.Win.Client.MelraVex.IAssetService {
        
        public AssetServiceClient() {
        }
        
        public AssetServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public AssetServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AssetServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public AssetServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Asset[] GetAllAsset(string sFilter, int nUserId) {
            return base.Channel.GetAllAsset(sFilter, nUserId);
        }
        
        public void UpdateAsset(Asset v) {
            base.Channel.UpdateAsset(v);
        }
        
        public Asset AddAsset(Asset v) {
            return base.Channel.AddAsset(v);
        }
        
        public Asset GetAssignedAssetFromDevice(int nDeviceID, int nUserID) {
            return base.Channel.GetAssignedAssetFromDevice(nDeviceID, nUserID);
        }
        
        public Asset[] GetAssignedAssetFromDeviceList(int[] nDeviceID, int nUserID) {
            return base.Channel.GetAssignedAssetFromDeviceList(nDeviceID, nUserID);
        }
        
        public Asset[] GetUnassignedAssets(int nUserID) {
            return base.Channel.GetUnassignedAssets(nUserID);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class FuelRecordServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IFuelRecordService>, Pelvotra.M1.Win.Client.MelraVex.IFuelRecordService {
        
        public FuelRecordServiceClient() {
        }
        
        public FuelRecordServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public FuelRecordServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FuelRecordServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public FuelRecordServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public FuelRecord[] GetFuelRecord(int nAssetID, DateTime dtStart, DateTime dtEnd) {
            return base.Channel.GetFuelRecord(nAssetID, dtStart, dtEnd);
        }
        
        public FuelRecord AddFuelRecord(FuelRecord fue) {
            return base.Channel.AddFuelRecord(fue);
        }
        
        public FuelRecord UpdateFuelRecord(FuelRecord fue) {
            return base.Channel.UpdateFuelRecord(fue);
        }
        
        public void DeleteFuelRecord(FuelRecord fue) {
            base.Channel.DeleteFuelRecord(fue);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class LicenseServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.ILicenseService>, Pelvotra.M1.Win.Client.MelraVex.ILicenseService {
        
        public LicenseServiceClient() {
        }
        
        public LicenseServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public LicenseServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public LicenseServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string GetLicenseCodeOfDB() {
            return base.Channel.GetLicenseCodeOfDB();
        }
        
        public void UpdateRegistrationDetails(string LicenseCode, string DBVersion, string RegistrationKey, string OSName, string OSCaption, string OSArchitecture, string CompanyName, string Name, string Email, string MobileNo) {
            base.Channel.UpdateRegistrationDetails(LicenseCode, DBVersion, RegistrationKey, OSName, OSCaption, OSArchitecture, CompanyName, Name, Email, MobileNo);
        }
        
        public string GetRegistrationKeyOfDb() {
            return base.Channel.GetRegistrationKeyOfDb();
        }
        
        public string[] GetOsDetailsOfDB() {
            return base.Channel.GetOsDetailsOfDB();
        }
        
        public string[] GetLicenseDetailsOfDB() {
            return base.Channel.GetLicenseDetailsOfDB();
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class OtherServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IOtherService>, Pelvotra.M1.Win.Client.MelraVex.IOtherService {
        
        public OtherServiceClient() {
        }
        
        public OtherServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OtherServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OtherServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OtherServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public OtherAsset[] GetAllOtherAsset(string sFilter) {
            return base.Channel.GetAllOtherAsset(sFilter);
        }
        
        public void UpdateOtherAsset(OtherAsset v) {
            base.Channel.UpdateOtherAsset(v);
        }
        
        public OtherAsset AddOtherAsset(OtherAsset v) {
            return base.Channel.AddOtherAsset(v);
        }
        
        public Pelvotra.M1.Core.Device GetOtherAssetCurrentDevice(OtherAsset v) {
            return base.Channel.GetOtherAssetCurrentDevice(v);
        }
        
        public OtherAsset GetOtherAssetWithUIDOrName(string sUID, string sName) {
            return base.Channel.GetOtherAssetWithUIDOrName(sUID, sName);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PersonnelServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IPersonnelService>, Pelvotra.M1.Win.Client.MelraVex.IPersonnelService {
        
        public PersonnelServiceClient() {
        }
        
        public PersonnelServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public PersonnelServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PersonnelServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public PersonnelServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Personnel[] GetAllPersonnel(string sFilter) {
            return base.Channel.GetAllPersonnel(sFilter);
        }
        
        public void UpdatePersonnel(Personnel p) {
            base.Channel.UpdatePersonnel(p);
        }
        
        public Personnel AddPersonnel(Personnel p) {
            return base.Channel.AddPersonnel(p);
        }
        
        public Personnel GetPersonnelWithName(string sFirstName, string sMiddleName, string sLastName) {
            return base.Channel.GetPersonnelWithName(sFirstName, sMiddleName, sLastName);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class RL_Asset_DeviceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IRL_Asset_Device>, Pelvotra.M1.Win.Client.MelraVex.IRL_Asset_Device {
        
        public RL_Asset_DeviceClient() {
        }
        
        public RL_Asset_DeviceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public RL_Asset_DeviceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RL_Asset_DeviceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public RL_Asset_DeviceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public RL_Asset_Device AddAssetDeviceAssignment(Asset asset, Pelvotra.M1.Core.Device dev) {
            return base.Channel.AddAssetDeviceAssignment(asset, dev);
        }
        
        public RL_Asset_Device DisableAssetDeviceAssignment(Asset asset, Pelvotra.M1.Core.Device dev) {
            return base.Channel.DisableAssetDeviceAssignment(asset, dev);
        }
        
        public RL_Asset_Device GetActiveAssetDeviceAssignment(Asset asset, Pelvotra.M1.Core.Device dev) {
            return base.Channel.GetActiveAssetDeviceAssignment(asset, dev);
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class VehicleServiceClient : System.ServiceModel.ClientBase<Pelvotra.M1.Win.Client.MelraVex.IVehicleService>, Pelvotra.M1.Win.Client.MelraVex.IVehicleService {
        
        public VehicleServiceClient() {
        }
        
        public VehicleServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public VehicleServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VehicleServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public VehicleServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public Vehicle[] GetAllVehicles(string sFilter) {
            return base.Channel.GetAllVehicles(sFilter);
        }
        
        public void UpdateVehicle(Vehicle v) {
            base.Channel.UpdateVehicle(v);
        }
        
        public Vehicle AddVehicle(Vehicle v) {
            return base.Channel.AddVehicle(v);
        }
        
        public Personnel GetCurrentDriver(Vehicle v) {
            return base.Channel.GetCurrentDriver(v);
        }
        
        public Pelvotra.M1.Core.Device GetCurrentDevice(Vehicle v) {
            return base.Channel.GetCurrentDevice(v);
        }
        
        public Vehicle GetVehicleWithPlateNo(string sPlateNo) {
            return base.Channel.GetVehicleWithPlateNo(sPlateNo);
        }
    }
    
}
