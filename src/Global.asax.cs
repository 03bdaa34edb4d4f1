using System;

namespace VideoConverterSite
{
    /// <summary>
    /// Does the role host's part: starts the web role in the site's own process before pages run.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            new WebRole().OnStart();
        }
    }
}
