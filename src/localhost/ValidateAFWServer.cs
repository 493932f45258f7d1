namespace MibeNo.localhost {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ValidateAFWServerSoap", Namespace="http://tempuri.org/")]
    public partial class ValidateAFWServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public ValidateAFWServer() {
            this.Url = "http://localhost/AFWValidationSrvc/ValidateAFWServer.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ValidateUser", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string ValidateUser() {
            object[] results = this.Invoke("ValidateUser", new object[0]);
            return ((string)(results[0]));
        }
    }
}
