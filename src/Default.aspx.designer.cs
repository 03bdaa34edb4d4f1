namespace VideoConverterSite
{
    public partial class _Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.TextBox txtNewFileName;

        protected global::System.Web.UI.WebControls.GridView gvContainers;

        protected global::System.Web.UI.WebControls.Literal litResults;
    }
}
