/*
 * Confirms a new document before it is created: callers fill the destination and classification
 * labels, then read back the trimmed title, the delete-from-tray switch and keywords parsed from a
 * semicolon-separated field. The use-file-name switch moves the title between the title field's
 * Tag and OriginalDocumentTitle, so callers should set both first.
 */
using Cabinet.Portable.Models.Document;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxbeLio.UI.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentCreateConfirmView : ContentView
    {
        // The document title
        public string Title { get { return txtDocumentTitle.Text.Trim(); } set { txtDocumentTitle.Text = value.Trim(); } }

        public DocumentCreateConfirmView()
        {
            InitializeComponent();
        }

        public bool IsDeleteFromTrayToggled { get { return toggleDeleteFromTray.IsToggled; } }

        // Sets the visibility for the Delete from tray element
        public void SetTrayDeleteVisible(bool IsVisible)
        {
            lblDeleteFromTray.IsVisible = IsVisible;
            // Label and switch are shown or hidden together, so the switch never appears without
            // its caption.
            toggleDeleteFromTray.IsVisible = IsVisible;
        }

        // Sets the labels that specify where this file is going to live in the repository
        public void SetDestinationLabels(string RepositoryName, string CabinetName, string FolderName, string TabName, string SensitivityName, string RetentionName)
        {
            // Joins the four location parts with " | ", e.g. "Main | HR | Files | Letters".
            lblFileTo.Text = string.Format("{0} | {1} | {2} | {3}", RepositoryName, CabinetName, FolderName, TabName);
            lblSensitivityName.Text = SensitivityName;
            lblRetentionName.Text = RetentionName;

        }

        // Gets all the keywords the user entered as a list
        public List<DocumentKeywordModel> GetDocumentKeywords
        {
            get
            {
                // Any exception here, such as from a null field text, yields an empty list.
                try
                {
                    if (string.IsNullOrWhiteSpace(txtDocumentKeywords.Text.Trim()))
                        return new List<DocumentKeywordModel>();

                    // Example: " a; ;b " trims to "a; ;b", splits into "a", " " and "b", and
                    // yields keywords "a" and "b".
                    var lstStrKeywords = txtDocumentKeywords.Text.Trim().Split(Convert.ToChar(";")).ToList();
                    var lstKeywords = new List<DocumentKeywordModel>();
                    foreach (string strKeyword in lstStrKeywords)
                    {
                        if (!string.IsNullOrWhiteSpace(strKeyword.Trim()))
                        {
                            lstKeywords.Add(new DocumentKeywordModel() { Keyword = strKeyword.Trim() });
                        }
                    }
                    return lstKeywords;

                }
                catch (Exception) { return new List<DocumentKeywordModel>(); }
            }
        }

        private void toggleUseFileName_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // Exceptions are swallowed, leaving the title unchanged.
                if (toggleUseFileName.IsToggled)
                    txtDocumentTitle.Text = txtDocumentTitle.Tag.ToString();
                else
                    txtDocumentTitle.Text = this.OriginalDocumentTitle;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Set by the caller; the title is restored from it when use-file-name is switched off.
        /// </summary>
        public string OriginalDocumentTitle { get; set; }
    }
}
