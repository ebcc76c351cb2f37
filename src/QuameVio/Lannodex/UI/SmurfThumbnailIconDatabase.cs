namespace QuameVio.Lannodex
{
    /// <summary>
    /// The smurfs' thumbnails, by smurf id.
    /// </summary>
    public class SmurfThumbnailIconDatabase : ScriptableObjectIconDatabase
    {
    }
}
