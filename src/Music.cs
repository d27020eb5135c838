/*
 * Plain record of one music track's metadata, held as public fields: id, title, duration, artist,
 * album, size and file path.
 */
namespace Communication
{
    public class Music
    {
        public  long id;
        public string title;
        public long duration;
        public string artist;
        public string album;
        public long size;
        public string path;        
        public Music()
        {
            
        }
    };
}
