namespace MibeNo.localhost {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.0.30319.1")]
    public delegate void ValidateAccessCompletedEventHandler(object sender, ValidateAccessCompletedEventArgs e);
}
