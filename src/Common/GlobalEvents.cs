using System.Collections.Generic;
using Cabinet.Portable.Models.Document;

namespace IxbeLio.Common
{
    /// <summary>
    /// App-wide notices that let open pages update their rows after a change made elsewhere.
    /// Each Fire* method raises its event at once on the caller's thread; a page that touches its
    /// controls from a handler moves that work to the main thread itself.
    /// </summary>
    public static class GlobalEvents
    {
        public enum CheckoutActionEnum
        {
            Checkin,
            Checkout,
            UndoCheckout
        }

        public delegate void FolderEventHandler(int CabinetID, int FolderID);
        public delegate void DocumentEventHandler(int CabinetID, int FolderID, int DocumentID);
        public delegate void DocumentsAddedEventHandler(List<DocumentModel> ListOfDocumentMdl);
        public delegate void DocTrayItemAddedEventHandler();
        public delegate void DocumentCheckOutActionEventHandler(CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID, int ActionStatusUserID, string ActionStatusUserName);

        public static event FolderEventHandler FolderAddEvent;
        public static event FolderEventHandler FolderEditEvent;
        public static event DocumentEventHandler DocumentAddedEvent;
        public static event DocumentsAddedEventHandler DocumentsAddedEvent;
        public static event DocTrayItemAddedEventHandler DocTrayItemAddedEvent;
        /// <summary>
        /// A DocumentID of 0 means a folder was routed.
        /// </summary>
        public static event DocumentEventHandler WorkflowNewItemRoutedEvent;
        public static event DocumentCheckOutActionEventHandler DocumentCheckOutActionEvent;

        public static void FireFolderAddEvent(int CabinetID, int FolderID)
        {
            FolderAddEvent?.Invoke(CabinetID, FolderID);
        }

        public static void FireFolderEditEvent(int CabinetID, int FolderID)
        {
            FolderEditEvent?.Invoke(CabinetID, FolderID);
        }

        public static void FireDocumentAddedEvent(int CabinetID, int FolderID, int DocumentID)
        {
            DocumentAddedEvent?.Invoke(CabinetID, FolderID, DocumentID);
        }

        public static void FireDocumentsAddedEvent(List<DocumentModel> ListOfDocumentMdl)
        {
            DocumentsAddedEvent?.Invoke(ListOfDocumentMdl);
        }

        public static void FireDocTrayItemAddedEvent()
        {
            DocTrayItemAddedEvent?.Invoke();
        }

        public static void FireWorkflowNewItemRoutedEvent(int CabinetID, int FolderID, int DocumentID)
        {
            WorkflowNewItemRoutedEvent?.Invoke(CabinetID, FolderID, DocumentID);
        }

        /// <summary>
        /// The status arguments describe the document's state after the action (the new status,
        /// and who holds it); they are 0 and "" when the caller does not know them.
        /// </summary>
        public static void FireDocumentCheckOutActionEvent(CheckoutActionEnum CheckoutAction, int CabinetID, int FolderID, int DocumentID, int ActionStatusID = 0, int ActionStatusUserID = 0, string ActionStatusUserName = "")
        {
            DocumentCheckOutActionEvent?.Invoke(CheckoutAction, CabinetID, FolderID, DocumentID, ActionStatusID, ActionStatusUserID, ActionStatusUserName);
        }
    }
}
