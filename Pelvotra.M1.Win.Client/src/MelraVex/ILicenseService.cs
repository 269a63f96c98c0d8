using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.ILicenseService")]
    public interface ILicenseService
    {

        [OperationContract(Action="http://tempuri.org/ILicenseService/GetLicenseCodeOfDB", ReplyAction="http://tempuri.org/ILicenseService/GetLicenseCodeOfDBResponse")]
        string GetLicenseCodeOfDB();

        [OperationContract(Action="http://tempuri.org/ILicenseService/UpdateRegistrationDetails", ReplyAction="http://tempuri.org/ILicenseService/UpdateRegistrationDetailsResponse")]
      void UpdateRegistrationDetails(string LicenseCode, string DBVersion, string RegistrationKey, string OSName, string OSCaption, string OSArchitecture, string CompanyName, string Name, string Email, string MobileNo);

        [OperationContract(Action="http://tempuri.org/ILicenseService/GetRegistrationKeyOfDb", ReplyAction="http://tempuri.org/ILicenseService/GetRegistrationKeyOfDbResponse")]
        string GetRegistrationKeyOfDb();

        [OperationContract(Action="http://tempuri.org/ILicenseService/GetOsDetailsOfDB", ReplyAction="http://tempuri.org/ILicenseService/GetOsDetailsOfDBResponse")]
        string[] GetOsDetailsOfDB();

        [OperationContract(Action="http://tempuri.org/ILicenseService/GetLicenseDetailsOfDB", ReplyAction="http://tempuri.org/ILicenseService/GetLicenseDetailsOfDBResponse")]
        string[] GetLicenseDetailsOfDB();
    }

  
}
