/*
 * Bundles an incoming file's full path, cabinet and document IDs, and content stream.
 */
using System.IO;

namespace IxbeLio.ViewModels
{
    public class HandleIncomingFileModel
    {
        public string FilePathFull { get; set; }
        public int CabinetID { get; set; }
        public int DocumentID { get; set; }
        public Stream FileStream { get; set; }
    }
}
