namespace IFMS_WEB_SERVICE
{
    public partial class IfmsWebService
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    }
}
