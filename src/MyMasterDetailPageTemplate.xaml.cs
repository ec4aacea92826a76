/*
 * Master-detail page base that disposes some page types once they are popped from navigation.
 */
using System;
using Xamarin.Forms;
using IxbeLio.Common;


namespace IxbeLio
{
    public class MyMasterDetailPageTemplate : MasterDetailPage
    {

        public CustomNavigationPage CustomNavPageRef;


        /// <summary>
        /// Handler for a navigation Popped event. Exact runtime types are compared, so subclasses
        /// and any other page types are not disposed. Exceptions from Dispose are swallowed.
        /// </summary>
        public void RefNavPage_Popped(object sender, NavigationEventArgs e)
        {
            try
            {
                if (e.Page.GetType() == typeof(UI.Folder.FolderPage))
                {
                    ((UI.Folder.FolderPage)e.Page).Dispose();
                }
                else if (e.Page.GetType() == typeof(UI.Document.DocumentPage))
                {
                    ((UI.Document.DocumentPage)e.Page).Dispose();
                }
                else if (e.Page.GetType() == typeof(UI.CabinetUI.CabinetInformationPage))
                {
                    ((UI.CabinetUI.CabinetInformationPage)e.Page).Dispose();
                }
                else if(e.Page.GetType() == typeof(UI.Document.DocPreviewPage))
                {
                    ((UI.Document.DocPreviewPage)e.Page).Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
