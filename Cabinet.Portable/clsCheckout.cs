/*
 * Wraps the checkout calls. Each method posts to the Checkout area through PostAsync and returns
 * the server's answer, a list for the current user's items and a boolean for checking a document
 * out or undoing that. Undoing sends no content, whereas clsDocument.CheckInDocumentAsync uploads
 * new content and clears the checkout.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsCheckout
    {
        /// <summary>The documents the current user has checked out.</summary>
        public Task<List<CheckoutModel>> GetCheckoutItemsAsync(string url, string token, CancellationToken ct)
            => clsCabinetCommon.PostAsync<List<CheckoutModel>>(url, token, ct, "Checkout", "GetCheckoutItems", new { });

        /// <summary>
        /// Comment goes into the JSON body as given, so null is sent as a JSON null.
        /// </summary>
        public Task<bool> CheckoutDocumentAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID, string Comment)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Checkout", "CheckoutDocument", new { CabinetID, DocumentID, Comment });

        public Task<bool> UndoCheckoutDocumentAsync(string url, string token, CancellationToken ct, int CabinetID, int DocumentID, string Comment)
            => clsCabinetCommon.PostAsync<bool>(url, token, ct, "Checkout", "UndoCheckoutDocument", new { CabinetID, DocumentID, Comment });
    }
}
