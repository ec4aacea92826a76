/*
 * Adds, updates and deletes notes through clsCabinetCommon.PostAsync under "Note". Only
 * AddNoteAsync exposes a result.
 */
using System.Threading;
using System.Threading.Tasks;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models;

namespace Cabinet.Portable
{
    public class clsNote
    {
        /// <summary>Returns the new NoteID.</summary>
        public Task<int> AddNoteAsync(string url, string token, CancellationToken ct, NoteModel Note)
            => clsCabinetCommon.PostAsync<int>(url, token, ct, "Note", "AddNote", new { Note });

        public Task UpdateNoteAsync(string url, string token, CancellationToken ct, NoteModel Note)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Note", "UpdateNote", new { Note });

        /// <summary>
        /// The delete body carries NoteType as well as NoteID, so the caller must know the note's
        /// type, not just its ID.
        /// </summary>
        public Task DeleteNoteAsync(string url, string token, CancellationToken ct, int NoteID, NoteType NoteType)
            => clsCabinetCommon.PostAsync<object>(url, token, ct, "Note", "DeleteNote", new { NoteID, NoteType });
    }
}
