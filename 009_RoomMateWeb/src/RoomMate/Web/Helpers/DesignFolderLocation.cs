namespace RoomMate.Web.Helpers 
{
    /// <summary>
    /// Location of the assets folder for a design.
    /// </summary>
    public enum DesignFolderLocation 
    {
        /// <summary>
        /// The SharedAssets folder.
        /// </summary>
        SharedFolder,

        /// <summary>
        /// A folder that is specific to the current display screen type. e.g. Room, Mobile
        /// </summary>
        StyleFolder 
    }
}
