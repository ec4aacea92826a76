/*
 * Shows a document's metadata as a list of label and value rows. The caller sets DocumentViewMdl
 * and then calls LoadDocumentInformation, which fetches the document info once through the
 * Cabinet.Portable client and keeps it in a static cache on DocumentInformationPage that both
 * pages share. Each row is a CommonTwoItemViewModel whose two visibility flags let the item
 * template pick a one-row or two-column layout based on value length. Dispose detaches the list
 * and the page content when the page is no longer needed.
 */
using IxbeLio.ViewModels;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Document
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentMoreInfoPage : ContentPage
    {
        /// <summary>
        /// Must be set before LoadDocumentInformation runs. When it is null, the list is hidden and
        /// nothing is fetched.
        /// </summary>
        public DocumentViewModel DocumentViewMdl;
        public DocumentMoreInfoPage()
        {
            InitializeComponent();
            // Takes the page style from the application-wide resource dictionary, looked up by
            // key.
            Style = (Xamarin.Forms.Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];
            // Only Android in split view shows the embedded nav bar. It gets ParentPage so that it
            // can act on this page.
            if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android && App.IsSplitView == true) //used for android split screen display...
            {
                MyNavBar.ParentPage = this;
                MyNavBar.IsVisible = true;
            }
        }


        /// <summary>
        /// Clears the list's source, binding context and template, then drops the list reference
        /// and the page content so the bound rows can be released. Any exception is swallowed.
        /// After this call the list field is null, so LoadDocumentInformation must not be called
        /// again.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (lstDocumentMoreInformation != null)
                {
                    if (lstDocumentMoreInformation.ItemsSource != null)
                    {
                        lstDocumentMoreInformation.ItemsSource = null;
                    }
                    lstDocumentMoreInformation.BindingContext = null;
                    lstDocumentMoreInformation.ItemTemplate = null;
                    lstDocumentMoreInformation = null;
                }
                Content = null;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Being async void, callers cannot await it. Every failure is caught inside and shown as a
        /// row instead of being thrown.
        /// </summary>
        public async void LoadDocumentInformation()
        {
            try
            {
                if (DocumentViewMdl == null)
                {
                    lstDocumentMoreInformation.IsVisible = false;
                    return;
                }


                // The cache holds one result and is reused as-is whenever it is set. Code that
                // switches to another document must clear it first, or the old document's data is
                // shown.
                if (DocumentInformationPage.CachedDocInfoAndTraceData == null)
                {
                    global::Cabinet.Portable.clsDocument clsDocument = new global::Cabinet.Portable.clsDocument();
                    DocumentInformationPage.CachedDocInfoAndTraceData = await clsDocument.GetDocumentInfoAsync(App.ServerURL, App.Token, CancellationToken.None, DocumentViewMdl.CabinetID, DocumentViewMdl.DocumentID);
                }
                // Only the first entry of Info is displayed.
                global::Cabinet.Portable.Models.Document.DocumentInfoModel.DocumentInformationModel DocInfo = DocumentInformationPage.CachedDocInfoAndTraceData.Info[0];


                List<CommonTwoItemViewModel> DataSource = new List<CommonTwoItemViewModel>();
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Title:", DataValue1 = DocInfo.DocumentTitle }); //Document Title
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Repository:", DataValue1 = DocInfo.RepositoryName }); //"Repository
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Cabinet:", DataValue1 = DocInfo.CabinetName }); //Cabinet
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Folder:", DataValue1 = DocInfo.DefaultFolderName }); //Default Folder Name
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Tab:", DataValue1 = DocInfo.TabName }); //Tab Name
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Created By:", DataValue1 = DocInfo.CreateUserName }); //Created By 
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Modified By:", DataValue1 = DocInfo.ModifyUserName }); //Modified By
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Extension:", DataValue1 = DocInfo.Extension }); //Extension
                // "g" gives the short date plus short time and "d" gives the short date, both in
                // the current culture.
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Create Date:", DataValue1 = DocInfo.CreateDateTime.ToString("g") }); //Create Date
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Modified Date:", DataValue1 = DocInfo.ModifyDateTime.ToString("g") }); //Modified Date
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Original Create Date:", DataValue1 = DocInfo.OriginalDateTime.ToString("d") }); //Original Date                
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Manager:", DataValue1 = DocInfo.ManagerName }); //Manager Name

                // A RetentionID of "0" means no retention is set, so a fixed text is shown instead
                // of the expiry date.
                if (DocInfo.RetentionID == "0")
                {
                    DataSource.Add(new CommonTwoItemViewModel { DataName = "Retention Expiration:", DataValue1 = "N/A (retention not set)" });
                }
                else
                {
                    DataSource.Add(new CommonTwoItemViewModel { DataName = "Retention Expiration:", DataValue1 = DocInfo.RetentionExpireDate.ToString("d") });
                }
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Size:", DataValue1 = DocInfo.FormattedFileSize }); //Document Size
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Security Class:", DataValue1 = DocInfo.SecurityName }); //Security Class 
                // A StatusID of "0" shows the status name alone. Any other ID appends the status
                // user in parentheses, as "StatusName (StatusUserName)".
                if (DocInfo.StatusID == "0")
                {
                    DataSource.Add(new CommonTwoItemViewModel { DataName = "Status:", DataValue1 = DocInfo.StatusName }); //Status Name
                }
                else
                {
                    DataSource.Add(new CommonTwoItemViewModel { DataName = "Status:", DataValue1 = $"{DocInfo.StatusName} ({DocInfo.StatusUserName})" }); //Status Name and User.
                }
                DataSource.Add(new CommonTwoItemViewModel { DataName = "User Rights:", DataValue1 = DocInfo.UserRights }); //User Rights
                DataSource.Add(new CommonTwoItemViewModel { DataName = "TemplateID:", DataValue1 = DocInfo.TemplateID }); //Template ID
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Template Name:", DataValue1 = DocInfo.TemplateName }); //Template Name


                lstDocumentMoreInformation.ItemsSource = DataSource;
                lstDocumentMoreInformation.IsVisible = true;

                // Only on Android, the first row is scrolled into view without animation once the
                // list is filled.
                if (Device.RuntimePlatform == Device.Android && DataSource != null && DataSource.Count > 0)
                {
                    lstDocumentMoreInformation.ScrollTo(DataSource[0], ScrollToPosition.End, false);
                }
            }
            catch (Exception ex)
            {
                // On any failure, including a failed fetch, the list is replaced by a single
                // "Error:" row carrying the exception message.
                List<CommonTwoItemViewModel> DataSource = new List<CommonTwoItemViewModel>();
                DataSource.Add(new CommonTwoItemViewModel { DataName = "Error:", DataValue1 = ex.Message }); //Let user know an error occurred.

                lstDocumentMoreInformation.ItemsSource = DataSource;
                lstDocumentMoreInformation.IsVisible = true;
            }



        }
    }


    //Values shorter than 30 characters are shown in a single horizontal row,
    //longer values are shown in a two column grid.
    public class CommonTwoItemViewModel : global::Cabinet.Portable.Models.CommonTwoItemModel
    {
        /// <summary>
        /// True when the value has fewer than 30 characters, with null counted as length 0. A
        /// 29-character value is short and a 30-character one is not.
        /// </summary>
        public bool slShortStringVisible 
        { 
            get
            {
                if((DataValue1?.Length ?? 0) >= 30)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
        /// <summary>
        /// The exact opposite of slShortStringVisible, so exactly one layout is visible for each
        /// row.
        /// </summary>
        public bool slLongStringVisible
        {
            get
            {
                if ((DataValue1?.Length ?? 0) < 30)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }
    }
}
