/*
 * SOAP client for a remote mail and SMS service. Each method passes its operation name and
 * arguments to SoapHttpClientProtocol.Invoke and casts element 0 of the returned array to its
 * result type. Every call carries UserCredentialsValue as a SOAP header, so credentials must be
 * assigned to that field before the first call.
 */
using System;
using System.Web.Services;
using System.Web.Services.Protocols;
namespace Bramero.MobileSMS.BrameroData
{
    /// <summary>
    /// Client of the web service BrameroData.asmx (SOAP 1.1, document/literal). Every call sends the
    /// UserCredentials header.
    /// </summary>
    [WebServiceBinding]
    public class BrameroData : SoapHttpClientProtocol
    {
        /// <summary>
        /// Every SoapHeader attribute below names this field, and the framework reads it when each
        /// call is serialised, so this is the one place to set the user name and password.
        /// </summary>
        public UserCredentials UserCredentialsValue;
        [SoapHeader("UserCredentialsValue")]
        [SoapDocumentMethod]
        public string CheckConnection()
        {
            return (string)Invoke("CheckConnection", new object[0])[0];
        }
        [SoapHeader("UserCredentialsValue")]
        [SoapDocumentMethod]
        public dtNL_Mails New()
        {
            return (dtNL_Mails)Invoke("New", new object[0])[0];
        }
        [SoapHeader("UserCredentialsValue")]
        [SoapDocumentMethod]
        public dtNL_Mails[] GetSmsToSend(string profile)
        {
            // The profile is the only argument; index 0 of Invoke's result is the returned record
            // array.
            return (dtNL_Mails[])Invoke("GetSmsToSend", new object[] { profile })[0];
        }
        [SoapHeader("UserCredentialsValue")]
        [SoapDocumentMethod]
        public void UpdateSMS(dtNL_Mails r)
        {
            // The operation returns nothing, so Invoke's result array is ignored.
            Invoke("UpdateSMS", new object[] { r });
        }
    }
    public class UserCredentials : SoapHeader
    {
        public string userName;
        public string password;
    }
    /// <summary>
    /// A record of the service's NL_Mails table: an e-mail or, with F_isSMS, an SMS.
    /// </summary>
    public class dtNL_Mails
    {
        public string F_MailID;
        public string F_Recipient;
        public string F_HtmlBody;
        public string F_Status;
        public string F_ErrorMessage;
        public string F_CREUSER;
        public DateTime F_SendDate;
        public DateTime F_CREDATE;
        public int F_ErrorCount;
        public bool F_isSMS;
    }
}
