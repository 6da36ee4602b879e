/*
 * Client-side types for the licence web service. LicenseMessage mirrors the service's data
 * contract under the same XML namespace, so replies deserialize into it. GetFirmCodes and
 * IsLicenseServiceActivated block on the channel until the reply arrives. Each of the five
 * ...Async methods passes its channel's Begin/End pair through InvokeLicenseAsync to
 * ClientBase.InvokeAsync, then raises its own Completed event. That event carries an argument
 * subclass that reads the single LicenseMessage from the results array.
 */
namespace TalveTor.NASWSLicense {
    using System;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    
    
    [System.Runtime.Serialization.DataContractAttribute(Name="LicenseMessage", Namespace="http://schemas.datacontract.org/2004/07/NASService")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(long[]))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(LicenseMessageCodes))]
    public partial class LicenseMessage {
        
        /// <summary>
        /// Content is typed object, so the serializer can only carry types it is told about: the
        /// KnownType attributes on the class admit long[] and LicenseMessageCodes, and any other
        /// runtime type in Content fails serialization.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public object Content { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public LicenseMessageCodes MessageCode { get; set; }
    }
    
    /// <summary>Result of an event-based call that answers a LicenseMessage; Result throws the call's error.</summary>
    public class LicenseMessageCompletedEventArgs : AsyncCompletedEventArgs {
        
        /// <summary>
        /// Holds what the end delegate returned; InvokeLicenseAsync always builds it with exactly
        /// one element, the LicenseMessage, which is why Result reads index 0.
        /// </summary>
        private object[] results;
        
        public LicenseMessageCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public LicenseMessage Result {
            get {
                // Throws InvalidOperationException when the call was cancelled, and
                // TargetInvocationException wrapping Error when it failed, so results is only read
                // for a completed call; on failure results can be null.
                base.RaiseExceptionIfNecessary();
                return ((LicenseMessage)(this.results[0]));
            }
        }
    }
    
    /// <summary>
    /// This and the four classes below add nothing to their base; each gives one operation's
    /// Completed event its own argument type.
    /// </summary>
    public class ActivateKeyCompletedEventArgs : LicenseMessageCompletedEventArgs {
        public ActivateKeyCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public class UploadContextCompletedEventArgs : LicenseMessageCompletedEventArgs {
        public UploadContextCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public class DownloadActivateContextCompletedEventArgs : LicenseMessageCompletedEventArgs {
        public DownloadActivateContextCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public class CanActivateLicenseCompletedEventArgs : LicenseMessageCompletedEventArgs {
        public CanActivateLicenseCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    public class GetProductTicketInfoFromTicketCompletedEventArgs : LicenseMessageCompletedEventArgs {
        public GetProductTicketInfoFromTicketCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState) : base(results, exception, cancelled, userState) { }
    }
    
    /// <summary>
    /// Client of the licence web service, configured by the App.config endpoint of NASWSLicense.SiASWSILicense.
    /// The ...Async calls complete on the caller's synchronization context.
    /// </summary>
    public partial class SiASWSILicenseClient : ClientBase<SiASWSILicense> {
        
        /// <summary>
        /// ClientBase takes the endpoint for this contract from the application configuration file,
        /// so construction fails when no matching endpoint is configured.
        /// </summary>
        public SiASWSILicenseClient() {
        }
        
        public event EventHandler<ActivateKeyCompletedEventArgs> ActivateKeyCompleted;
        
        public event EventHandler<UploadContextCompletedEventArgs> UploadContextCompleted;
        
        public event EventHandler<DownloadActivateContextCompletedEventArgs> DownloadActivateContextCompleted;
        
        public event EventHandler<CanActivateLicenseCompletedEventArgs> CanActivateLicenseCompleted;
        
        public event EventHandler<GetProductTicketInfoFromTicketCompletedEventArgs> GetProductTicketInfoFromTicketCompleted;
        
        /// <summary>
        /// Blocks until the reply arrives, and a channel error throws to the caller. The client is
        /// not closed here, so the owner must Close or Abort it, as CheckConnection does.
        /// </summary>
        public LicenseMessage GetFirmCodes(string ActivationKey) {
            return base.Channel.GetFirmCodes(ActivationKey);
        }
        
        public bool IsLicenseServiceActivated() {
            return base.Channel.IsLicenseServiceActivated();
        }
        
        /// <summary>
        /// Returns at once. The arguments travel as an object array, and the begin lambda casts
        /// them back by position, so the array order must match indices 0, 1 and 2. The unboxing
        /// cast (long)i[2] needs exactly a boxed long, which the long parameter guarantees. With no
        /// subscriber to ActivateKeyCompleted, the reply is dropped.
        /// </summary>
        public void ActivateKeyAsync(string ActivationKey, string FileBuffer, long FirmCode) {
            this.InvokeLicenseAsync((i, c, s) => base.Channel.BeginActivateKey((string)i[0], (string)i[1], (long)i[2], c, s), new object[] { ActivationKey, FileBuffer, FirmCode },
                base.Channel.EndActivateKey, e => this.ActivateKeyCompleted?.Invoke(this, new ActivateKeyCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)));
        }
        
        /// <summary>
        /// Same shape as ActivateKeyAsync; only the Begin/End pair and the raised event differ.
        /// </summary>
        public void UploadContextAsync(string ActivationKey, string FileBuffer, long FirmCode) {
            this.InvokeLicenseAsync((i, c, s) => base.Channel.BeginUploadContext((string)i[0], (string)i[1], (long)i[2], c, s), new object[] { ActivationKey, FileBuffer, FirmCode },
                base.Channel.EndUploadContext, e => this.UploadContextCompleted?.Invoke(this, new UploadContextCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)));
        }
        
        /// <summary>
        /// One argument, so only index 0 is used.
        /// </summary>
        public void DownloadActivateContextAsync(string ActivationKey) {
            this.InvokeLicenseAsync((i, c, s) => base.Channel.BeginDownloadActivateContext((string)i[0], c, s), new object[] { ActivationKey },
                base.Channel.EndDownloadActivateContext, e => this.DownloadActivateContextCompleted?.Invoke(this, new DownloadActivateContextCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)));
        }
        
        public void CanActivateLicenseAsync(string ActivationKey) {
            this.InvokeLicenseAsync((i, c, s) => base.Channel.BeginCanActivateLicense((string)i[0], c, s), new object[] { ActivationKey },
                base.Channel.EndCanActivateLicense, e => this.CanActivateLicenseCompleted?.Invoke(this, new CanActivateLicenseCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)));
        }
        
        public void GetProductTicketInfoFromTicketAsync(string ActivationKey) {
            this.InvokeLicenseAsync((i, c, s) => base.Channel.BeginGetProductTicketInfoFromTicket((string)i[0], c, s), new object[] { ActivationKey },
                base.Channel.EndGetProductTicketInfoFromTicket, e => this.GetProductTicketInfoFromTicketCompleted?.Invoke(this, new GetProductTicketInfoFromTicketCompletedEventArgs(e.Results, e.Error, e.Cancelled, e.UserState)));
        }
        
        /// <summary>
        /// InvokeAsync calls onBegin with inValues and, when the call finishes, calls the end
        /// wrapper, which packs the LicenseMessage into a one-element array. An exception thrown by
        /// End lands in Error instead. The completion callback receives the
        /// InvokeAsyncCompletedEventArgs as object state, hence the cast. It is posted to the
        /// synchronization context current at the call. userState is always null here, so
        /// overlapping calls of one operation cannot be told apart by UserState.
        /// </summary>
        private void InvokeLicenseAsync(BeginOperationDelegate onBegin, object[] inValues, Func<IAsyncResult, LicenseMessage> onEnd, Action<InvokeAsyncCompletedEventArgs> onCompleted) {
            base.InvokeAsync(onBegin, inValues, r => new object[] { onEnd(r) }, state => onCompleted((InvokeAsyncCompletedEventArgs)state), null);
        }
    }
}
