#pragma warning disable 1591

namespace Web2Pay.Web2PayV5 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.5420")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PaySoap", Namespace="http://web2pay.com/5.0/2009/11/5.0.0/")]
    public class Pay : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback Request3DsNoCardReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback CompletePay3DSOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestNoCardReadByTxIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestNoCardReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestCardReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback ReverseByTxIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback CompleteReferralOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestDccNoCardReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback RequestDccCardReadOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatusByTxIDOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatusByMerchantRefOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatusByTxIDExOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetStatusByMerchantRefExOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        public Pay() {
            this.Url = "https://payments.example/mxg/service/_2009_11_v5_0_0/Pay.asmx";
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        public event Request3DsNoCardReadCompletedEventHandler Request3DsNoCardReadCompleted;
        
        public event CompletePay3DSCompletedEventHandler CompletePay3DSCompleted;
        
        public event RequestNoCardReadByTxIDCompletedEventHandler RequestNoCardReadByTxIDCompleted;
        
        public event RequestNoCardReadCompletedEventHandler RequestNoCardReadCompleted;
        
        public event RequestCardReadCompletedEventHandler RequestCardReadCompleted;
        
        public event ReverseByTxIDCompletedEventHandler ReverseByTxIDCompleted;
        
        public event CompleteReferralCompletedEventHandler CompleteReferralCompleted;
        
        public event RequestDccNoCardReadCompletedEventHandler RequestDccNoCardReadCompleted;
        
        public event RequestDccCardReadCompletedEventHandler RequestDccCardReadCompleted;
        
        public event GetStatusByTxIDCompletedEventHandler GetStatusByTxIDCompleted;
        
        public event GetStatusByMerchantRefCompletedEventHandler GetStatusByMerchantRefCompleted;
        
        public event GetStatusByTxIDExCompletedEventHandler GetStatusByTxIDExCompleted;
        
        public event GetStatusByMerchantRefExCompletedEventHandler GetStatusByMerchantRefExCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/Request3DsNoCardRead", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult3D Request3DsNoCardRead(string eMerchantID, string ValidationCode, string PaymentDoneUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string MerchantCategory, string DeviceCategory, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            object[] results = this.Invoke("Request3DsNoCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentDoneUrl,
                        CardNumber,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        MerchantCategory,
                        DeviceCategory,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags});
            return ((Web2PayResult3D)(results[0]));
        }
        
        public void Request3DsNoCardReadAsync(string eMerchantID, string ValidationCode, string PaymentDoneUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string MerchantCategory, string DeviceCategory, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            this.Request3DsNoCardReadAsync(eMerchantID, ValidationCode, PaymentDoneUrl, CardNumber, CardExpiryYYMM, CardIssueYYMM, CardIssueNo, CardCvv2, CardHolderAddress1, CardHolderCity, CardHolderState, CardHolderPostalCode, CardHolderFirstName, CardHolderLastName, Amount, Currency, MerchantRef, MerchantCategory, DeviceCategory, UserData3, UserData4, UserData5, OptionFlags, null);
        }
        
        public void Request3DsNoCardReadAsync(string eMerchantID, string ValidationCode, string PaymentDoneUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string MerchantCategory, string DeviceCategory, string UserData3, string UserData4, string UserData5, string OptionFlags, object userState) {
            if ((this.Request3DsNoCardReadOperationCompleted == null)) {
                this.Request3DsNoCardReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequest3DsNoCardReadOperationCompleted);
            }
            this.InvokeAsync("Request3DsNoCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentDoneUrl,
                        CardNumber,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        MerchantCategory,
                        DeviceCategory,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags}, this.Request3DsNoCardReadOperationCompleted, userState);
        }
        
        private void OnRequest3DsNoCardReadOperationCompleted(object arg) {
            if ((this.Request3DsNoCardReadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.Request3DsNoCardReadCompleted(this, new Request3DsNoCardReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/CompletePay3DS", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult3D CompletePay3DS(string eMerchantID, string ValidationCode, string PaymentDoneUrl, string MD, string PaRes, string OptionFlags) {
            object[] results = this.Invoke("CompletePay3DS", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentDoneUrl,
                        MD,
                        PaRes,
                        OptionFlags});
            return ((Web2PayResult3D)(results[0]));
        }
        
        public void CompletePay3DSAsync(string eMerchantID, string ValidationCode, string PaymentDoneUrl, string MD, string PaRes, string OptionFlags) {
            this.CompletePay3DSAsync(eMerchantID, ValidationCode, PaymentDoneUrl, MD, PaRes, OptionFlags, null);
        }
        
        public void CompletePay3DSAsync(string eMerchantID, string ValidationCode, string PaymentDoneUrl, string MD, string PaRes, string OptionFlags, object userState) {
            if ((this.CompletePay3DSOperationCompleted == null)) {
                this.CompletePay3DSOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCompletePay3DSOperationCompleted);
            }
            this.InvokeAsync("CompletePay3DS", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentDoneUrl,
                        MD,
                        PaRes,
                        OptionFlags}, this.CompletePay3DSOperationCompleted, userState);
        }
        
        private void OnCompletePay3DSOperationCompleted(object arg) {
            if ((this.CompletePay3DSCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CompletePay3DSCompleted(this, new CompletePay3DSCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/RequestNoCardReadByTxID", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult RequestNoCardReadByTxID(string eMerchantID, string ValidationCode, string TxeMerchantID, string TxValidationCode, string TxID, string PaymentOkUrl, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            object[] results = this.Invoke("RequestNoCardReadByTxID", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxeMerchantID,
                        TxValidationCode,
                        TxID,
                        PaymentOkUrl,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void RequestNoCardReadByTxIDAsync(string eMerchantID, string ValidationCode, string TxeMerchantID, string TxValidationCode, string TxID, string PaymentOkUrl, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            this.RequestNoCardReadByTxIDAsync(eMerchantID, ValidationCode, TxeMerchantID, TxValidationCode, TxID, PaymentOkUrl, CardExpiryYYMM, CardIssueYYMM, CardIssueNo, CardCvv2, CardHolderAddress1, CardHolderCity, CardHolderState, CardHolderPostalCode, CardHolderFirstName, CardHolderLastName, Amount, Currency, MerchantRef, UserData1, UserData2, UserData3, UserData4, UserData5, OptionFlags, null);
        }
        
        public void RequestNoCardReadByTxIDAsync(string eMerchantID, string ValidationCode, string TxeMerchantID, string TxValidationCode, string TxID, string PaymentOkUrl, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags, object userState) {
            if ((this.RequestNoCardReadByTxIDOperationCompleted == null)) {
                this.RequestNoCardReadByTxIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestNoCardReadByTxIDOperationCompleted);
            }
            this.InvokeAsync("RequestNoCardReadByTxID", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxeMerchantID,
                        TxValidationCode,
                        TxID,
                        PaymentOkUrl,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags}, this.RequestNoCardReadByTxIDOperationCompleted, userState);
        }
        
        private void OnRequestNoCardReadByTxIDOperationCompleted(object arg) {
            if ((this.RequestNoCardReadByTxIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestNoCardReadByTxIDCompleted(this, new RequestNoCardReadByTxIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/RequestNoCardRead", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult RequestNoCardRead(string eMerchantID, string ValidationCode, string PaymentOkUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            object[] results = this.Invoke("RequestNoCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        CardNumber,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void RequestNoCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            this.RequestNoCardReadAsync(eMerchantID, ValidationCode, PaymentOkUrl, CardNumber, CardExpiryYYMM, CardIssueYYMM, CardIssueNo, CardCvv2, CardHolderAddress1, CardHolderCity, CardHolderState, CardHolderPostalCode, CardHolderFirstName, CardHolderLastName, Amount, Currency, MerchantRef, UserData1, UserData2, UserData3, UserData4, UserData5, OptionFlags, null);
        }
        
        public void RequestNoCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags, object userState) {
            if ((this.RequestNoCardReadOperationCompleted == null)) {
                this.RequestNoCardReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestNoCardReadOperationCompleted);
            }
            this.InvokeAsync("RequestNoCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        CardNumber,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags}, this.RequestNoCardReadOperationCompleted, userState);
        }
        
        private void OnRequestNoCardReadOperationCompleted(object arg) {
            if ((this.RequestNoCardReadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestNoCardReadCompleted(this, new RequestNoCardReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/RequestCardRead", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult RequestCardRead(string eMerchantID, string ValidationCode, string PaymentOkUrl, string Amount, string Currency, string Track2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            object[] results = this.Invoke("RequestCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        Amount,
                        Currency,
                        Track2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void RequestCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string Amount, string Currency, string Track2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags) {
            this.RequestCardReadAsync(eMerchantID, ValidationCode, PaymentOkUrl, Amount, Currency, Track2, CardHolderAddress1, CardHolderCity, CardHolderState, CardHolderPostalCode, CardHolderFirstName, CardHolderLastName, MerchantRef, UserData1, UserData2, UserData3, UserData4, UserData5, OptionFlags, null);
        }
        
        public void RequestCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string Amount, string Currency, string Track2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string OptionFlags, object userState) {
            if ((this.RequestCardReadOperationCompleted == null)) {
                this.RequestCardReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestCardReadOperationCompleted);
            }
            this.InvokeAsync("RequestCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        Amount,
                        Currency,
                        Track2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        OptionFlags}, this.RequestCardReadOperationCompleted, userState);
        }
        
        private void OnRequestCardReadOperationCompleted(object arg) {
            if ((this.RequestCardReadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestCardReadCompleted(this, new RequestCardReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/ReverseByTxID", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult ReverseByTxID(string eMerchantID, string ValidationCode, string TxID, string OptionFlags) {
            object[] results = this.Invoke("ReverseByTxID", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void ReverseByTxIDAsync(string eMerchantID, string ValidationCode, string TxID, string OptionFlags) {
            this.ReverseByTxIDAsync(eMerchantID, ValidationCode, TxID, OptionFlags, null);
        }
        
        public void ReverseByTxIDAsync(string eMerchantID, string ValidationCode, string TxID, string OptionFlags, object userState) {
            if ((this.ReverseByTxIDOperationCompleted == null)) {
                this.ReverseByTxIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnReverseByTxIDOperationCompleted);
            }
            this.InvokeAsync("ReverseByTxID", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        OptionFlags}, this.ReverseByTxIDOperationCompleted, userState);
        }
        
        private void OnReverseByTxIDOperationCompleted(object arg) {
            if ((this.ReverseByTxIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.ReverseByTxIDCompleted(this, new ReverseByTxIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/CompleteReferral", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResultEx CompleteReferral(string eMerchantID, string ValidationCode, string TxID, string AuthorisationCode, string OptionFlags) {
            object[] results = this.Invoke("CompleteReferral", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        AuthorisationCode,
                        OptionFlags});
            return ((Web2PayResultEx)(results[0]));
        }
        
        public void CompleteReferralAsync(string eMerchantID, string ValidationCode, string TxID, string AuthorisationCode, string OptionFlags) {
            this.CompleteReferralAsync(eMerchantID, ValidationCode, TxID, AuthorisationCode, OptionFlags, null);
        }
        
        public void CompleteReferralAsync(string eMerchantID, string ValidationCode, string TxID, string AuthorisationCode, string OptionFlags, object userState) {
            if ((this.CompleteReferralOperationCompleted == null)) {
                this.CompleteReferralOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCompleteReferralOperationCompleted);
            }
            this.InvokeAsync("CompleteReferral", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        AuthorisationCode,
                        OptionFlags}, this.CompleteReferralOperationCompleted, userState);
        }
        
        private void OnCompleteReferralOperationCompleted(object arg) {
            if ((this.CompleteReferralCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CompleteReferralCompleted(this, new CompleteReferralCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/RequestDccNoCardRead", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult RequestDccNoCardRead(string eMerchantID, string ValidationCode, string PaymentOkUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string TxID, string DccTxID, string OptionFlags) {
            object[] results = this.Invoke("RequestDccNoCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        CardNumber,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        TxID,
                        DccTxID,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void RequestDccNoCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string TxID, string DccTxID, string OptionFlags) {
            this.RequestDccNoCardReadAsync(eMerchantID, ValidationCode, PaymentOkUrl, CardNumber, CardExpiryYYMM, CardIssueYYMM, CardIssueNo, CardCvv2, CardHolderAddress1, CardHolderCity, CardHolderState, CardHolderPostalCode, CardHolderFirstName, CardHolderLastName, Amount, Currency, MerchantRef, UserData1, UserData2, UserData3, UserData4, UserData5, TxID, DccTxID, OptionFlags, null);
        }
        
        public void RequestDccNoCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string CardNumber, string CardExpiryYYMM, string CardIssueYYMM, string CardIssueNo, string CardCvv2, string CardHolderAddress1, string CardHolderCity, string CardHolderState, string CardHolderPostalCode, string CardHolderFirstName, string CardHolderLastName, string Amount, string Currency, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string TxID, string DccTxID, string OptionFlags, object userState) {
            if ((this.RequestDccNoCardReadOperationCompleted == null)) {
                this.RequestDccNoCardReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestDccNoCardReadOperationCompleted);
            }
            this.InvokeAsync("RequestDccNoCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        CardNumber,
                        CardExpiryYYMM,
                        CardIssueYYMM,
                        CardIssueNo,
                        CardCvv2,
                        CardHolderAddress1,
                        CardHolderCity,
                        CardHolderState,
                        CardHolderPostalCode,
                        CardHolderFirstName,
                        CardHolderLastName,
                        Amount,
                        Currency,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        TxID,
                        DccTxID,
                        OptionFlags}, this.RequestDccNoCardReadOperationCompleted, userState);
        }
        
        private void OnRequestDccNoCardReadOperationCompleted(object arg) {
            if ((this.RequestDccNoCardReadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestDccNoCardReadCompleted(this, new RequestDccNoCardReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/RequestDccCardRead", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult RequestDccCardRead(string eMerchantID, string ValidationCode, string PaymentOkUrl, string Amount, string Currency, string Track2, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string TxID, string DccTxID, string OptionFlags) {
            object[] results = this.Invoke("RequestDccCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        Amount,
                        Currency,
                        Track2,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        TxID,
                        DccTxID,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void RequestDccCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string Amount, string Currency, string Track2, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string TxID, string DccTxID, string OptionFlags) {
            this.RequestDccCardReadAsync(eMerchantID, ValidationCode, PaymentOkUrl, Amount, Currency, Track2, MerchantRef, UserData1, UserData2, UserData3, UserData4, UserData5, TxID, DccTxID, OptionFlags, null);
        }
        
        public void RequestDccCardReadAsync(string eMerchantID, string ValidationCode, string PaymentOkUrl, string Amount, string Currency, string Track2, string MerchantRef, string UserData1, string UserData2, string UserData3, string UserData4, string UserData5, string TxID, string DccTxID, string OptionFlags, object userState) {
            if ((this.RequestDccCardReadOperationCompleted == null)) {
                this.RequestDccCardReadOperationCompleted = new System.Threading.SendOrPostCallback(this.OnRequestDccCardReadOperationCompleted);
            }
            this.InvokeAsync("RequestDccCardRead", new object[] {
                        eMerchantID,
                        ValidationCode,
                        PaymentOkUrl,
                        Amount,
                        Currency,
                        Track2,
                        MerchantRef,
                        UserData1,
                        UserData2,
                        UserData3,
                        UserData4,
                        UserData5,
                        TxID,
                        DccTxID,
                        OptionFlags}, this.RequestDccCardReadOperationCompleted, userState);
        }
        
        private void OnRequestDccCardReadOperationCompleted(object arg) {
            if ((this.RequestDccCardReadCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.RequestDccCardReadCompleted(this, new RequestDccCardReadCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/GetStatusByTxID", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult GetStatusByTxID(string eMerchantID, string ValidationCode, string TxID, string OptionFlags) {
            object[] results = this.Invoke("GetStatusByTxID", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void GetStatusByTxIDAsync(string eMerchantID, string ValidationCode, string TxID, string OptionFlags) {
            this.GetStatusByTxIDAsync(eMerchantID, ValidationCode, TxID, OptionFlags, null);
        }
        
        public void GetStatusByTxIDAsync(string eMerchantID, string ValidationCode, string TxID, string OptionFlags, object userState) {
            if ((this.GetStatusByTxIDOperationCompleted == null)) {
                this.GetStatusByTxIDOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStatusByTxIDOperationCompleted);
            }
            this.InvokeAsync("GetStatusByTxID", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        OptionFlags}, this.GetStatusByTxIDOperationCompleted, userState);
        }
        
        private void OnGetStatusByTxIDOperationCompleted(object arg) {
            if ((this.GetStatusByTxIDCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetStatusByTxIDCompleted(this, new GetStatusByTxIDCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/GetStatusByMerchantRef", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResult GetStatusByMerchantRef(string eMerchantID, string ValidationCode, string MerchantRef, string OptionFlags) {
            object[] results = this.Invoke("GetStatusByMerchantRef", new object[] {
                        eMerchantID,
                        ValidationCode,
                        MerchantRef,
                        OptionFlags});
            return ((Web2PayResult)(results[0]));
        }
        
        public void GetStatusByMerchantRefAsync(string eMerchantID, string ValidationCode, string MerchantRef, string OptionFlags) {
            this.GetStatusByMerchantRefAsync(eMerchantID, ValidationCode, MerchantRef, OptionFlags, null);
        }
        
        public void GetStatusByMerchantRefAsync(string eMerchantID, string ValidationCode, string MerchantRef, string OptionFlags, object userState) {
            if ((this.GetStatusByMerchantRefOperationCompleted == null)) {
                this.GetStatusByMerchantRefOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStatusByMerchantRefOperationCompleted);
            }
            this.InvokeAsync("GetStatusByMerchantRef", new object[] {
                        eMerchantID,
                        ValidationCode,
                        MerchantRef,
                        OptionFlags}, this.GetStatusByMerchantRefOperationCompleted, userState);
        }
        
        private void OnGetStatusByMerchantRefOperationCompleted(object arg) {
            if ((this.GetStatusByMerchantRefCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetStatusByMerchantRefCompleted(this, new GetStatusByMerchantRefCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/GetStatusByTxIDEx", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResultEx GetStatusByTxIDEx(string eMerchantID, string ValidationCode, string TxID, string OptionFlags) {
            object[] results = this.Invoke("GetStatusByTxIDEx", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        OptionFlags});
            return ((Web2PayResultEx)(results[0]));
        }
        
        public void GetStatusByTxIDExAsync(string eMerchantID, string ValidationCode, string TxID, string OptionFlags) {
            this.GetStatusByTxIDExAsync(eMerchantID, ValidationCode, TxID, OptionFlags, null);
        }
        
        public void GetStatusByTxIDExAsync(string eMerchantID, string ValidationCode, string TxID, string OptionFlags, object userState) {
            if ((this.GetStatusByTxIDExOperationCompleted == null)) {
                this.GetStatusByTxIDExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStatusByTxIDExOperationCompleted);
            }
            this.InvokeAsync("GetStatusByTxIDEx", new object[] {
                        eMerchantID,
                        ValidationCode,
                        TxID,
                        OptionFlags}, this.GetStatusByTxIDExOperationCompleted, userState);
        }
        
        private void OnGetStatusByTxIDExOperationCompleted(object arg) {
            if ((this.GetStatusByTxIDExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetStatusByTxIDExCompleted(this, new GetStatusByTxIDExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://web2pay.com/5.0/2009/11/5.0.0/GetStatusByMerchantRefEx", RequestNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", ResponseNamespace="http://web2pay.com/5.0/2009/11/5.0.0/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Web2PayResultEx GetStatusByMerchantRefEx(string eMerchantID, string ValidationCode, string MerchantRef, string OptionFlags) {
            object[] results = this.Invoke("GetStatusByMerchantRefEx", new object[] {
                        eMerchantID,
                        ValidationCode,
                        MerchantRef,
                        OptionFlags});
            return ((Web2PayResultEx)(results[0]));
        }
        
        public void GetStatusByMerchantRefExAsync(string eMerchantID, string ValidationCode, string MerchantRef, string OptionFlags) {
            this.GetStatusByMerchantRefExAsync(eMerchantID, ValidationCode, MerchantRef, OptionFlags, null);
        }
        
        public void GetStatusByMerchantRefExAsync(string eMerchantID, string ValidationCode, string MerchantRef, string OptionFlags, object userState) {
            if ((this.GetStatusByMerchantRefExOperationCompleted == null)) {
                this.GetStatusByMerchantRefExOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetStatusByMerchantRefExOperationCompleted);
            }
            this.InvokeAsync("GetStatusByMerchantRefEx", new object[] {
                        eMerchantID,
                        ValidationCode,
                        MerchantRef,
                        OptionFlags}, this.GetStatusByMerchantRefExOperationCompleted, userState);
        }
        
        private void OnGetStatusByMerchantRefExOperationCompleted(object arg) {
            if ((this.GetStatusByMerchantRefExCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetStatusByMerchantRefExCompleted(this, new GetStatusByMerchantRefExCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
}

#pragma warning restore 1591
