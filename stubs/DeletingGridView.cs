// Stand-in for .NET's GridView handling of a "Delete" command, which Mono's GridView lacks (it parses
// the command argument as a row index): raises RowCommand, then RowDeleting for the row that raised it.
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Stubs
{
    public class DeletingGridView : GridView
    {
        protected override bool OnBubbleEvent(object source, EventArgs e)
        {
            var args = e as GridViewCommandEventArgs;
            if (args == null || args.CommandName != "Delete")
                return base.OnBubbleEvent(source, e);
            int rowIndex = ((GridViewRow)((Control)args.CommandSource).NamingContainer).RowIndex;
            OnRowCommand(args);
            OnRowDeleting(new GridViewDeleteEventArgs(rowIndex));
            return true;
        }
    }
}
