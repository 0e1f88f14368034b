using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Intel.DSA.CommonCore.Models;

namespace DSACommunicationServiceProxy
{
    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "InstallDetail", Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.WcfModels")]
    public class InstallDetail : object, IExtensibleDataObject
    {

        private ExtensionDataObject extensionDataField;

        private string FileHashField;

        private string FileHashSha1Field;

        private string FileNameField;

        private long FileSizeField;

        private string FileUrlField;

        private string FirstHardwareIdField;

        private string InstallOptionsField;

        private bool FromIntegrationBridgeField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string FileHash
        {
            get
            {
                return this.FileHashField;
            }
            set
            {
                this.FileHashField = value;
            }
        }

        [DataMember]
        public string FileHashSha1
        {
            get
            {
                return this.FileHashSha1Field;
            }
            set
            {
                this.FileHashSha1Field = value;
            }
        }

        [DataMember]
        public string FileName
        {
            get
            {
                return this.FileNameField;
            }
            set
            {
                this.FileNameField = value;
            }
        }

        [DataMember]
        public long FileSize
        {
            get
            {
                return this.FileSizeField;
            }
            set
            {
                this.FileSizeField = value;
            }
        }

        [DataMember]
        public string FileUrl
        {
            get
            {
                return this.FileUrlField;
            }
            set
            {
                this.FileUrlField = value;
            }
        }

        [DataMember]
        public string FirstHardwareId
        {
            get
            {
                return this.FirstHardwareIdField;
            }
            set
            {
                this.FirstHardwareIdField = value;
            }
        }

        [DataMember]
        public string InstallOptions
        {
            get
            {
                return this.InstallOptionsField;
            }
            set
            {
                this.InstallOptionsField = value;
            }
        }

        [DataMember]
        public bool FromIntegrationBridge
        {
            get
            {
                return this.FromIntegrationBridgeField;
            }
            set
            {
                this.FromIntegrationBridgeField = value;
            }
        }
    }

    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [DataContract(Name = "AutoDetectDetails", Namespace = "http://schemas.datacontract.org/2004/07/DSAServiceCore.WcfModels")]
    public class AutoDetectDetails : object, IExtensibleDataObject
    {

        private ExtensionDataObject extensionDataField;

        private string AllUpdateIdsField;

        private int AvailableUpdatesField;

        private string NotHiddenUpdateIdsField;

        private System.Collections.Generic.List<Notification> NotificationsField;

        public ExtensionDataObject ExtensionData
        {
            get
            {
                return this.extensionDataField;
            }
            set
            {
                this.extensionDataField = value;
            }
        }

        [DataMember]
        public string AllUpdateIds
        {
            get
            {
                return this.AllUpdateIdsField;
            }
            set
            {
                this.AllUpdateIdsField = value;
            }
        }

        [DataMember]
        public int AvailableUpdates
        {
            get
            {
                return this.AvailableUpdatesField;
            }
            set
            {
                this.AvailableUpdatesField = value;
            }
        }

        [DataMember]
        public string NotHiddenUpdateIds
        {
            get
            {
                return this.NotHiddenUpdateIdsField;
            }
            set
            {
                this.NotHiddenUpdateIdsField = value;
            }
        }

        [DataMember]
        public System.Collections.Generic.List<Notification> Notifications
        {
            get
            {
                return this.NotificationsField;
            }
            set
            {
                this.NotificationsField = value;
            }
        }
    }

    [DebuggerStepThrough]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DsaClient : System.ServiceModel.ClientBase<IDsa>, IDsa, IDisposable
    {

        public DsaClient() { }

        public DsaClient(string endpointConfigurationName) : base(endpointConfigurationName) { }

        public DsaClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress) { }

        public DsaClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress) { }

        public DsaClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress) { }

        public InstallDetail GetInstallDetail(int recordId)
        {
            return base.Channel.GetInstallDetail(recordId);
        }

        public Task<InstallDetail> GetInstallDetailAsync(int recordId)
        {
            return base.Channel.GetInstallDetailAsync(recordId);
        }

        public AutoDetectDetails GetLastScanDetails()
        {
            return base.Channel.GetLastScanDetails();
        }

        public Task<AutoDetectDetails> GetLastScanDetailsAsync()
        {
            return base.Channel.GetLastScanDetailsAsync();
        }

        public void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder)
        {
            base.Channel.OpenFolderDialogResult(selectFolderResult, selectedFolder);
        }

        public Task OpenFolderDialogResultAsync(SelectFolderResult selectFolderResult, string selectedFolder)
        {
            return base.Channel.OpenFolderDialogResultAsync(selectFolderResult, selectedFolder);
        }

        public void SetSystemDefaultLanguage(string currentCultureName)
        {
            base.Channel.SetSystemDefaultLanguage(currentCultureName);
        }

        public Task SetSystemDefaultLanguageAsync(string currentCultureName)
        {
            return base.Channel.SetSystemDefaultLanguageAsync(currentCultureName);
        }

        // Standard Dispose pattern from https://docs.microsoft.com/en-us/dotnet/standard/design-guidelines/dispose-pattern

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        // This code added to correctly implement the disposable pattern.
        protected virtual void Dispose(bool disposing)
        {
            // If disposing equals false, the method has been called by the 
            // runtime from inside the finalizer and you should not reference other objects -
            if (!disposing)
                return;

            try
            {
                if (State != CommunicationState.Faulted)
                {
                    Close();
                }
            }
            finally
            {
                if (State != CommunicationState.Closed)
                {
                    Abort();
                }
            }
        }

        ~DsaClient()
        {
            Dispose(false);
        }
    }
}
