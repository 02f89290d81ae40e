using Ozeki;

namespace Ozeki
{
    /// <summary>
    /// Host page for defining scheduling related specific settings
    /// </summary>
    public class Page_Scheduler_Details : OzGPC_Container
    {
        public Page_Scheduler_Details()
            : base()
        {
            CSS.Box.Width = "100%";

            CSSUpdate();
        }

        /// <summary>
        /// Gets called every time the user opens this page.
        /// This sets the detail page GPC of FenreRaScheduler here.
        /// </summary>
        public override void IndexB(OzHttpRequestParams r)
        {
            if (Content != null)
            {
                // The details content is built once and reused on later opens.
                base.IndexB(r);

                return;
            }

            OzGPC gpc = FenreRaScheduler.Instance.GPC_Details_Main(r);

            Content = gpc;

            base.IndexB(r);
        }
    }
}
