namespace DSACommunicationServiceProxy
{
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SelectFolderResult", Namespace="http://schemas.datacontract.org/2004/07/DSAServiceCore.Models")]
    public enum SelectFolderResult : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Cancelled = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        FolderSelected = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorDialogOpen = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ErrorServiceHelper = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidFolderSelected = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="DSACommunicationServiceProxy.IDsa")]
    public interface IDsa {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        InstallDetail GetInstallDetail(int recordId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IInstall/GetInstallDetail", ReplyAction="http://tempuri.org/IInstall/GetInstallDetailResponse")]
        System.Threading.Tasks.Task<InstallDetail> GetInstallDetailAsync(int recordId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        AutoDetectDetails GetLastScanDetails();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/INotification/GetLastScanDetails", ReplyAction="http://tempuri.org/INotification/GetLastScanDetailsResponse")]
        System.Threading.Tasks.Task<AutoDetectDetails> GetLastScanDetailsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/OpenFolderDialogResult", ReplyAction="http://tempuri.org/ISettings/OpenFolderDialogResultResponse")]
        void OpenFolderDialogResult(SelectFolderResult selectFolderResult, string selectedFolder);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/OpenFolderDialogResult", ReplyAction="http://tempuri.org/ISettings/OpenFolderDialogResultResponse")]
        System.Threading.Tasks.Task OpenFolderDialogResultAsync(SelectFolderResult selectFolderResult, string selectedFolder);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSystemDefaultLanguage", ReplyAction="http://tempuri.org/ISettings/SetSystemDefaultLanguageResponse")]
        void SetSystemDefaultLanguage(string currentCultureName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ISettings/SetSystemDefaultLanguage", ReplyAction="http://tempuri.org/ISettings/SetSystemDefaultLanguageResponse")]
        System.Threading.Tasks.Task SetSystemDefaultLanguageAsync(string currentCultureName);
    }
}
