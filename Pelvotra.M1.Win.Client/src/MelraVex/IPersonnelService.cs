using System;
using System.CodeDom.Compiler;
using System.ServiceModel;
using Pelvotra.M1.Win.Client.MelraVex;
using Pelvotra.M1.Business;
using Pelvotra.M1.Win.Client.MiveRio;
namespace Pelvotra.M1.Win.Client.MelraVex
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(ConfigurationName = "MelraVex.IPersonnelService")]
    public interface IPersonnelService
    {

        [OperationContract(Action="http://tempuri.org/IPersonnelService/GetAllPersonnel", ReplyAction="http://tempuri.org/IPersonnelService/GetAllPersonnelResponse")]
        Personnel[] GetAllPersonnel(string sFilter);

        [OperationContract(Action="http://tempuri.org/IPersonnelService/UpdatePersonnel", ReplyAction="http://tempuri.org/IPersonnelService/UpdatePersonnelResponse")]
        void UpdatePersonnel(Personnel p);

        [OperationContract(Action="http://tempuri.org/IPersonnelService/AddPersonnel", ReplyAction="http://tempuri.org/IPersonnelService/AddPersonnelResponse")]
        Personnel AddPersonnel(Personnel p);

        [OperationContract(Action="http://tempuri.org/IPersonnelService/GetPersonnelWithName", ReplyAction="http://tempuri.org/IPersonnelService/GetPersonnelWithNameResponse")]
        Personnel GetPersonnelWithName(string sFirstName, string sMiddleName, string sLastName);
    }
}
