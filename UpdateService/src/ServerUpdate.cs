using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace ServerUpdate.ServerUpdate
{
    /// <summary>
    /// Client of the update server's web service, in the form that a web reference gives; the caller
    /// sets Url.
    /// </summary>
    [WebServiceBinding(Name = "LicenseUpdatesSoap", Namespace = "http://tempuri.org/")]
    public class LicenseUpdates : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/GetLatestServerInfo", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public LatestServerInfo GetLatestServerInfo(string licenseId, string licenseKey, string currentVersion)
        {
            object[] results = this.Invoke("GetLatestServerInfo", new object[] { licenseId, licenseKey, currentVersion });
            return (LatestServerInfo)results[0];
        }
    }

    public class LatestServerInfo
    {
        public string Version { get; set; }
        public string Url { get; set; }
        public string MD5 { get; set; }
    }
}
