/*
 * Holds one track's path, album path, name and singer. Name and singer are fixed once constructed,
 * while both path fields remain publicly writable.
 */
namespace EarPhone
{
    public class Music
    {
        public string musicPath;
        public string albumPath;
        public Music(string musicPath, string musicName, string singer, string albumPath)
        {
            this.musicPath = musicPath;
            MusicName = musicName;
            Singer = singer;
            this.albumPath = albumPath;
        }

        public string MusicName
        {
            get;
            private set;
        }

        public string Singer
        {
            get;
            private set;
        }
    }

}
