/*
 * Stand-in for IISOle, the COM interop types of IIS's ADSI provider (the type library of
 * adsiis.dll), which no registry serves: only the MIME map entry that the library reads and
 * creates. One entry maps a file extension to a MIME type.
 */
namespace IISOle
{
    public interface IISMimeType
    {
        string Extension { get; set; }
        string MimeType { get; set; }
    }

    public class MimeMapClass : IISMimeType
    {
        public string Extension { get; set; }
        public string MimeType { get; set; }
    }
}
