namespace Jalveren
{
    /// <summary>
    /// Network Drive Data Type.
    /// </summary>
    public enum NetworkDriveDataType
    {
        /// <summary>
        /// Network Drive.
        /// </summary>
        NetworkDrive = 1,

        /// <summary>
        /// Google Drive.
        /// </summary>
        GoogleDrive = 2,

        /// <summary>
        /// One Drive.
        /// </summary>
        OneDrive = 3,

        /// <summary>
        /// Gmail.
        /// </summary>
        Gmail = 4,

        /// <summary>
        /// Google Photos.
        /// </summary>
        GooglePhotos = 5,

        /// <summary>
        /// Dropbox.
        /// </summary>
        Dropbox = 6,
        
        /// <summary>
        /// Amazon.
        /// </summary>
        Amazon = 7
    }
}
