/*
 * Turns a document template's segment definitions into an editable list of DocumentSegment rows
 * and builds a document title from their names and values. SetTemplate and GetDocTitleForNonUI
 * both first ask clsTemplate for pre-populated values, using App's server URL and token. They then
 * build one DocumentSegment per template segment and attach pick-list entries for list types 1 and
 * 2. SetTemplate binds the result to lstDocumentSegments, which HaveRequiredFieldsBeenSatisfied,
 * BuildDocumentTitle and the picker handler later read, so it must run before they act on the
 * view. GetDocTitleForNonUI passes its list straight to BuildDocumentTitle without touching the
 * view, and every failure is swallowed.
 */
using IxbeLio.Common;
using IxbeLio.UI.Templates;
using IxbeLio.ViewModels;
using Cabinet.Portable;
using Cabinet.Portable.Models.TemplateModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Cabinet.Portable.Models;

namespace IxbeLio.UI.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentSegments : ContentView
    {
        public DocumentSegments ()
        {
            this.InitializeComponent();
            // The resource lookup throws if the key is absent, and the constructor does not catch
            // it.
            this.Style = (Style)Xamarin.Forms.Application.Current.Resources["DefaultPageStyle"];

            // Runs after the style is applied, so a background colour set by that style carries
            // over to the list.
            lstDocumentSegments.BackgroundColor = BackgroundColor;
        }

        /// <summary>
        /// Produces the same title SetTemplate would, without binding anything to the list view;
        /// any exception yields an empty string.
        /// </summary>
        public async Task<string> GetDocTitleForNonUI(DocumentTemplateViewModel TemplateVM, global::Cabinet.Portable.Models.TemplateModel.DocumentSegments SegmentList, int CabinetID, int FolderID, int TabID, int ManagerID, string DocType, string Extension, string TabName, string SensitivityName, string RetentionName, string RepositoryName, string CabinetName, string FolderName, string FileName)
        {
            try
            {
                // Replaces the Segments collection with the returned one; the default token means
                // the call cannot be cancelled.
                SegmentList.Segments = await new clsTemplate().SetPrePopulatedSegmentValuesAsync(App.ServerURL, App.Token, default(System.Threading.CancellationToken), CabinetID, FolderID, TabID, ManagerID, SegmentList.Segments);

                List<DocumentSegment> myList = new List<DocumentSegment>();
                foreach(global::Cabinet.Portable.Models.TemplateModel.DocumentSegments.Segment Seg in SegmentList.Segments)
                {
                    // The match ignores case, so a name like "<FN>" also takes FileName,
                    // overriding any value the server supplied; BuildDocumentTitle skips names
                    // beginning with "<", so only the file name reaches the title.
                    if(Seg.Name.ToLower().Contains("<fn>") == true)
                    {
                        Seg.PrePopulated = FileName;
                    }

                    DocumentSegment objSeg = new DocumentSegment() { SegmentName = Seg.Name, SegmentSample = Seg.Sample, SegmentValue = Seg.PrePopulated, IsRequired = Seg.IsRequired, SegmentType = Seg.ListType, TemplateRegEx = Seg.RegularExpression };
                    // Type 1 pick lists get an extra blank entry with ID 0, which lets the user
                    // pick an empty value.
                    if (Seg.ListType == 1)
                    {
                        var List = SegmentList.SegmentLists.Where(i => i.SegmentID == Seg.SegmentID).ToList();
                        List.Add(new global::Cabinet.Portable.Models.TemplateModel.DocumentSegments.SegmentList() { ID = 0, SegmentID = 0, SegmentText = "" });
                        objSeg.SegmentList = List;
                    }
                    else if (Seg.ListType == 2)
                    {
                        // Type 2 offers only the template's own entries, with no blank choice.
                        var List = SegmentList.SegmentLists.Where(i => i.SegmentID == Seg.SegmentID).ToList();
                        objSeg.SegmentList = List;
                    }
                    else
                    {
                        // Other types carry no list; btnPicker_Clicked then fails on Count and
                        // silently does nothing.
                        objSeg.SegmentList = null;
                    }
                    myList.Add(objSeg);
                }

                return BuildDocumentTitle(myList);

            }
            catch (Exception)
            {
                return "";
            }
        }

        public async Task SetTemplate(DocumentTemplateViewModel TemplateVM, global::Cabinet.Portable.Models.TemplateModel.DocumentSegments SegmentList, int CabinetID, int FolderID, int TabID, int ManagerID, string DocType, string Extension, string TabName, string SensitivityName, string RetentionName, string RepositoryName, string CabinetName, string FolderName, string FileName, DocumentViewModel AttachToDocumentMdl, bool IsNew)
        {
            try
            {
                SegmentList.Segments = await new clsTemplate().SetPrePopulatedSegmentValuesAsync(App.ServerURL, App.Token, default(System.Threading.CancellationToken), CabinetID, FolderID, TabID, ManagerID, SegmentList.Segments);

                List<DocumentSegment> myList = new List<DocumentSegment>();
                foreach (global::Cabinet.Portable.Models.TemplateModel.DocumentSegments.Segment Seg in SegmentList.Segments)
                {
                    if(Seg.Name.ToLower().Contains("<fn>") == true)
                    {
                        Seg.PrePopulated = FileName;
                    }

                    DocumentSegment objSeg = new DocumentSegment() { SegmentName = Seg.Name, SegmentSample = Seg.Sample, SegmentValue = Seg.PrePopulated, IsRequired = Seg.IsRequired, SegmentType = Seg.ListType, TemplateRegEx = Seg.RegularExpression };
                    if (Seg.ListType == 1)
                    {
                        var List = SegmentList.SegmentLists.Where(i => i.SegmentID == Seg.SegmentID).ToList();
                        List.Add(new global::Cabinet.Portable.Models.TemplateModel.DocumentSegments.SegmentList() { ID = 0, SegmentID = 0, SegmentText = "" });
                        objSeg.SegmentList = List;
                    }
                    else if (Seg.ListType == 2)
                    {
                        var List = SegmentList.SegmentLists.Where(i => i.SegmentID == Seg.SegmentID).ToList();
                        objSeg.SegmentList = List;
                    }
                    else
                    {
                        objSeg.SegmentList = null;
                    }
                    myList.Add(objSeg);
                }

                // Later validation and title building depend on ItemsSource being exactly this
                // List<DocumentSegment>.
                lstDocumentSegments.ItemsSource = myList;

                BuildDocumentTitle();
            }
            catch (Exception) { }
        }

        private void lstDocumetSegments_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection keeps rows from staying highlighted and lets the same row be
            // tapped again.
            lstDocumentSegments.SelectedItem = null;
        }

        private void DocumentSegment_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Rebuilds from the bound list on each keystroke in a segment entry.
                BuildDocumentTitle();
            }
            catch (Exception) { }
        }

        private async void btnPicker_Clicked(object sender, EventArgs e)
        {
            try
            {
                ExtendedButton btn = sender as ExtendedButton;
                // The button's binding context is the row's DocumentSegment, so the pick writes
                // back into that row.
                IxbeLio.ViewModels.DocumentSegment DocumentSegment = btn.BindingContext as IxbeLio.ViewModels.DocumentSegment;
                // An empty list shows an alert instead of opening the picker.
                if(DocumentSegment.SegmentList.Count == 0)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(App.NameOfApp, "Pick list is empty.", "Ok");
                    return;
                }

                SharedUI.MyPickerPage myPicker = new SharedUI.MyPickerPage();
                myPicker.ListItemSource = DocumentSegment.SegmentList;
                // The chosen item's ToString text becomes the segment value; the lambda captures
                // this row's segment.
                myPicker.ItemSelected += (s) => { DocumentSegment.SegmentValue = s.ToString(); };
                await Navigation.PushModalAsync(myPicker, false);

            }
            catch (Exception)
            {
            }
        }

        public bool HaveRequiredFieldsBeenSatisfied()
        {
            try
            {
                bool Result = true;
                // If SetTemplate has not bound a list, this enumerates null, throws, and the
                // method returns false.
                foreach (DocumentSegment Segment in (lstDocumentSegments.ItemsSource as List<DocumentSegment>))
                {
                    // A whitespace-only value counts as missing; the first such required segment
                    // ends the scan.
                    if (Segment.IsRequired == true && String.IsNullOrWhiteSpace(Segment.SegmentValue) == true)
                    {
                        Result = false;
                        break;
                    }
                }
                return Result;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// With no argument, the list bound by SetTemplate is used; if none is bound, the exception
        /// is caught and an empty string is returned.
        /// </summary>
        public string BuildDocumentTitle(List<DocumentSegment> UseThisList = null)
        {
            try
            {
                StringBuilder Title = new StringBuilder();
                List<DocumentSegment> temp = null;
                if(UseThisList == null)
                {
                    temp = lstDocumentSegments.ItemsSource as List<DocumentSegment>;
                }
                else
                {
                    temp = UseThisList;
                }
                
                foreach (DocumentSegment Segment in temp)
                {
                    // Names starting with "{" or "<" are treated as placeholders, so only their
                    // values enter the title. For example, ("Invoice", "123") followed by
                    // ("{code}", "A7") gives "Invoice 123 A7".
                    if( string.IsNullOrWhiteSpace(Segment.SegmentName) == false 
                        && Segment.SegmentName.StartsWith("{") == false
                        && Segment.SegmentName.StartsWith("<") == false)
                    {
                        Title.Append(string.Format(" {0}", Segment.SegmentName.Trim()));
                    }
                    // Empty or whitespace values add nothing, so a row with a placeholder name and
                    // no value leaves no trace.
                    if (string.IsNullOrWhiteSpace(Segment.SegmentValue) == false)
                    {
                        Title.Append(string.Format(" {0}", Segment.SegmentValue.Trim()));
                    }
                }
                // Each piece is prefixed with a space, so trimming removes the leading one.
                return Title.ToString().Trim();

            }
            catch (Exception)
            {
                return "";
            }
        }

    }
}
