/*
 * Test panel for OzBrowserController: a form with a URL text box and an 'Open' submit button,
 * whose click passes the entered URL to NavigateTo.
 */
namespace Ozeki
{
    public class OzGPC_OzBrowserController : OzGPC_Device
    {
        private OzBrowserController _browserController;
        private OzGPC_Submit _submit;

        public OzGPC_OzBrowserController(OzBrowserController browserControllerInstance) : base(browserControllerInstance)
        {
            this._browserController = browserControllerInstance;
        }

        public override OzGPC GetTestGPC()
        {
            OzGPC_List list = new OzGPC_List();
            list.Add_FormOpen();

            // The name 'URL' is the request-parameter key read in Submit_OnSubmit, so renaming one
            // means renaming the other.
            OzGPC_TextBox edit_url = new OzGPC_TextBox("URL", "http://");
            list.Add_LabeledGPC("URL", edit_url, "auto", "auto");

            _submit = new OzGPC_Submit("Open");
            _submit.JS.OnClick += Submit_OnSubmit;
            list.Add_LabeledGPC("", _submit, "auto", "auto");

            list.Add_FormClose();
            return list;
        }

        private void Submit_OnSubmit(object sender, OzAjaxUpdateArgs e)
        {
            // If the request has no 'URL' parameter, nothing is sent.
            if (e.RequestParameters.ContainsKey("URL")) _browserController.NavigateTo(e.RequestParameters["URL"]);
        }

        /// <summary>
        /// IsDisposed is checked before and inside the SYNC lock. The submit handler is detached
        /// and the button disposed before base.Dispose runs.
        /// </summary>
        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                if (_submit != null)
                {
                    _submit.JS.OnClick -= Submit_OnSubmit;
                    _submit.Dispose();
                    _submit = null;
                }

                base.Dispose();
            }
        }
    }
}
