namespace Dorririo.SharePoint.ImageSliderUP.WebPartCode
{
    /// <summary>
    /// Defines which folders of the pictures library are shown.
    /// </summary>
    public enum SLIncludeRule
    {
        /// <summary>
        /// This is the default; it limits the slider to the folder named by RootFolder.
        /// </summary>
        IncludeOnlyCurrentFolder,
        IncludeAllFolders
    }
    /// <summary>
    /// Selects whether the link targets the display form or the custom template.
    /// </summary>
    public enum SLImageUrlSource
    {
        ImageItem,
        ImageCustomUrl
    }
}
