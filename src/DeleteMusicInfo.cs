/*
 * Value pair naming a music item to delete by id and path; being a struct, it is copied on
 * assignment.
 */
namespace Communication
{
    public struct DeleteMusicInfo
    {
        public long id;
        public string path;
    };
}
