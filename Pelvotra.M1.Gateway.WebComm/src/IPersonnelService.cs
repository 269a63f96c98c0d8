/*
 * Declares the WCF contract for personnel, covering filtered listing, add, update, and lookup by
 * first, middle and last name.
 */
using System.Collections.Generic;
using System.ServiceModel;
using Pelvotra.M1.Business;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface IPersonnelService
    {
        [OperationContract]
        IList<Personnel> GetAllPersonnel(string sFilter);

        [OperationContract]
        void UpdatePersonnel(Personnel p);

        [OperationContract]
        Personnel AddPersonnel(Personnel p);

        [OperationContract]
        Personnel GetPersonnelWithName(string sFirstName, string sMiddleName, string sLastName);
    }
}
