/*
 * Carries the outcome of an asynchronous FindNewerRelease call to its event handlers, exposing the
 * four values of the response array as typed properties. Each property first calls
 * RaiseExceptionIfNecessary, so reading one after a failed or cancelled call throws instead of
 * returning data.
 */
namespace CalnoRen {
    using System.ComponentModel;
    using System;
    using System.Xml.Serialization;

    /// <remarks/>
    public class FindNewerReleaseCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        /// <summary>
        /// Response values by position: the returned flag, then the new version, the new URL and
        /// the message.
        /// </summary>
        private object[] results;
        
        internal FindNewerReleaseCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }

        /// <remarks/>
        public string newversion {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[1]));
            }
        }

        /// <remarks/>
        public string NewUrl {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[2]));
            }
        }

        /// <remarks/>
        public string message {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[3]));
            }
        }
    }
}
