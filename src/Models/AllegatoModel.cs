/*
 * View model for an uploaded attachment, shown as a two-line list card with the file name above a
 * readable size. Children holds the attachments nested under this one and has no initializer, so
 * it stays null until something assigns it.
 */
using ModelData.Dto;

namespace JoinWebUI.Models
{
    /// <summary>Attachment of an opera; children are attachments with this one as ParentId.</summary>
    public class AllegatoModel : IListBoxCardBaseModel
    {
        /// <summary>
        /// Units go up in steps of 1024. A size past the TB range stays in TB, because the loop
        /// never goes beyond the last index.
        /// </summary>
        private static readonly string[] _unita = { "B", "KB", "MB", "GB", "TB" };

        public Guid Id { get; set; }
        public string IdString => Id.ToString();
        public Guid? ParentId { get; set; }
        public string FileName { get; set; }
        public List<Guid> Progetti { get; set; } = new();
        public bool Compressed { get; set; }
        public AllegatoConversionState ConversionState { get; set; }
        public DateTime UploadDateTime { get; set; }

        /// <summary>Size in bytes.</summary>
        public long Dimensione { get; set; }
        public List<AllegatoModel> Children { get; set; }

        public string TextLine1 => FileName;

        /// <summary>Readable size, e.g. "1,5 MB" (1024 steps, current culture).</summary>
        public string TextLine2
        {
            get
            {
                // Divides while the value is at least 1024 and a larger unit is left. Example:
                // 1536 bytes gives 1.5 with i at 1, shown as "1,5 KB" in an Italian culture. 1023
                // stays "1023 B", and 0 gives "0 B".
                double size = Dimensione;
                int i = 0;
                for (; size >= 1024 && i < _unita.Length - 1; i++)
                    size /= 1024;
                return $"{size:0.#} {_unita[i]}";
            }
        }

        public bool MultiLine => true;
    }
}
