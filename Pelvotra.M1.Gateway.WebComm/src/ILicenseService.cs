/*
 * Declares the WCF contract that reads license, registration key, OS and license detail values
 * from the database and writes registration details.
 */
using System;
using System.ServiceModel;

namespace Pelvotra.M1.Gateway.WebComm
{
    [ServiceContract]
    public interface ILicenseService
    {
        [OperationContract]
        String GetLicenseCodeOfDB();

        [OperationContract]
        void UpdateRegistrationDetails(String LicenseCode, String DBVersion, String RegistrationKey, String OSName, String OSCaption, String OSArchitecture, String CompanyName, String Name, String Email, String MobileNo);

        [OperationContract]
        String GetRegistrationKeyOfDb();

        /// <summary>
        /// These return bare string arrays, so callers rely on element position rather than named
        /// fields.
        /// </summary>
        [OperationContract]
        String[] GetOsDetailsOfDB();

        [OperationContract]
        String[] GetLicenseDetailsOfDB();
    }
}
