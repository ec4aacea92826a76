using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Cabinet.Portable.Models
{
    public class FolderModel
    {
        public int CabinetID { get; set; }
        public int FolderID { get; set; }
        /// <summary>Index values in the order of the keys of IndexList.</summary>
        public virtual string[] Indexes { get; set; }
        public virtual int StatusID { get; set; }
        /// <summary>The user's favorite ID for this folder, 0 when none.</summary>
        public virtual int BookMarkID { get; set; }
        /// <summary>IndexID → value, one entry for every index of the cabinet.</summary>
        public Dictionary<int, string> IndexList { get; set; }
        public int ClassID { get; set; }
        public int DocumentCount { get; set; }
        public int FolderCount { get; set; }
        public int TotalFolderCount { get; set; }
        public string DefaultFolderName { get; set; }
        public int DisplayIndexA { get; set; }
        public int DisplayIndexB { get; set; }
        public CabinetModel CabinetInfo { get; set; }

        /// <summary>Value of the cabinet's default index; the server's DefaultFolderName ("" when none) while CabinetInfo is null.</summary>
        [JsonIgnore]
        public string DefaultIndex => CabinetInfo == null ? DefaultFolderName ?? "" : GetFolderIndexValueByID(CabinetInfo.DefaultIndex, true);

        /// <summary>Value of the cabinet's reference index; "" until CabinetInfo is set.</summary>
        [JsonIgnore]
        public string ReferenceIndex => CabinetInfo == null ? "" : GetFolderIndexValueByID(CabinetInfo.ReferenceIndex, true);

        /// <summary>
        /// The value of index <paramref name="IndexID"/>, read from Indexes (which the app replaces after an edit)
        /// at the position of that ID among the keys of IndexList; IndexList's own value when Indexes is shorter.
        /// </summary>
        public string GetFolderIndexValueByID(int? IndexID, bool EmptyWhenMissing)
        {
            string missing = EmptyWhenMissing ? "" : null;
            if (IndexID == null)
                return missing;
            int id = IndexID.Value;
            int position = IndexList == null ? id - 1 : IndexList.Keys.ToList().IndexOf(id);
            if (Indexes != null && position >= 0 && position < Indexes.Length)
                return Indexes[position] ?? missing;
            if (IndexList != null && IndexList.TryGetValue(id, out string value))
                return value ?? missing;
            return missing;
        }

        /// <summary>Sets CabinetInfo to <paramref name="cabinet"/>, or fetches this folder's cabinet when it is null.</summary>
        public async Task PopulateCabinetInfo(string url, string token, CancellationToken ct, CabinetModel cabinet)
        {
            CabinetInfo = cabinet ?? await new clsCabinet().GetCabinetAsync(url, token, ct, CabinetID);
        }
    }
}
