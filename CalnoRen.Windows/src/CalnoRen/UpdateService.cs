/*
 * Client proxy for a SOAP update service whose single operation, FindNewerRelease, sends a
 * license, product and version and gets back a bool plus three strings. It can be called three
 * ways: as a blocking call, as a Begin/End pair using the IAsyncResult pattern, or through
 * FindNewerReleaseAsync, whose completion goes through a cached SendOrPostCallback to the
 * FindNewerReleaseCompleted event. All three ways unpack the same four-element result array by
 * position.
 */
namespace CalnoRen {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Web.Services.WebServiceBindingAttribute(Name="UpdateServiceSoap", Namespace="http://repo.calnoren.example/updates")]
    public class UpdateService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Created on the first event-based call and reused for every later one.
        /// </summary>
        private System.Threading.SendOrPostCallback FindNewerReleaseOperationCompleted;

        public UpdateService() {
            // Every new instance starts at this fixed endpoint; setting Url afterwards points it
            // elsewhere.
            this.Url = "https://repo.calnoren.com/updater.asmx";
        }

        /// <remarks/>
        public event FindNewerReleaseCompletedEventHandler FindNewerReleaseCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://repo.calnoren.example/updates/FindNewerRelease", RequestNamespace="http://repo.calnoren.example/updates", ResponseNamespace="http://repo.calnoren.example/updates", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool FindNewerRelease(string license, string product, string version, out string newversion, out string newurl, out string message) {
            object[] results = this.Invoke("FindNewerRelease", new object[] {
                        license,
                        product,
                        version});
            // Index 0 holds the returned bool and indexes 1 to 3 hold the out strings; a cast
            // throws if the response holds a different type.
            message = ((string)(results[3]));
            newurl = ((string)(results[2]));
            newversion = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginFindNewerRelease(string license, string product, string version, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("FindNewerRelease", new object[] {
                        license,
                        product,
                        version}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndFindNewerRelease(System.IAsyncResult asyncResult, out string newversion, out string newurl, out string message) {
            // Takes the IAsyncResult returned by BeginFindNewerRelease and unpacks the array by
            // the same positions as the blocking call.
            object[] results = this.EndInvoke(asyncResult);
            message = ((string)(results[3]));
            newurl = ((string)(results[2]));
            newversion = ((string)(results[1]));
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void FindNewerReleaseAsync(string license, string product, string version) {
            // Shorthand overload that passes a null user state, which comes back unchanged in the
            // event args.
            this.FindNewerReleaseAsync(license, product, version, null);
        }
        
        /// <remarks/>
        public void FindNewerReleaseAsync(string license, string product, string version, object userState) {
            if ((this.FindNewerReleaseOperationCompleted == null)) {
                this.FindNewerReleaseOperationCompleted = new System.Threading.SendOrPostCallback(this.OnFindNewerReleaseOperationCompleted);
            }
            this.InvokeAsync("FindNewerRelease", new object[] {
                        license,
                        product,
                        version}, this.FindNewerReleaseOperationCompleted, userState);
        }
        
        private void OnFindNewerReleaseOperationCompleted(object arg) {
            // With no subscriber the result is dropped; otherwise the InvokeCompletedEventArgs is
            // repackaged so handlers get typed properties.
            if ((this.FindNewerReleaseCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.FindNewerReleaseCompleted(this, new FindNewerReleaseCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
