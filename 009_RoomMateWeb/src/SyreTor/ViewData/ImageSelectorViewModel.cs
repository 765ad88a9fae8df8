/*
 * Holds settings for an image picker in a view. ImageSelectorViewModel carries the chosen image,
 * the button id and a display size that defaults to 200 by 150. PictureSettings carries element
 * ids with defaults, plus the selectable file names.
 */
using System.Web.Mvc;

namespace SyreTor.ViewData
{
    public class ImageSelectorViewModel
    {
        private int? imageWidth = 200;
        private int? imageHeight = 150;
        public string ImageId { get; set; }
        public string ImageFileName { get; set; }
        public string ImageSelectorButtonId { get; set; }
        public int? ImageWidth { get { return imageWidth; } set { imageWidth = value; } }
        public int? ImageHeight { get { return imageHeight; } set { imageHeight = value; } }
        /// <summary>
        /// True only while both dimensions are set; setting either one to null makes the size free.
        /// </summary>
        public bool HasFixedSize { get { return imageWidth.HasValue && imageHeight.HasValue; } }
    }

    public class PictureSettings
    {
        private string pictureChooserElementId = "pictureChooser";

        public string PictureChooserElementId { get { return pictureChooserElementId; } set { pictureChooserElementId = value; } }

        private string owningElementId = "resource_form";

        public string OwningElementId { get { return owningElementId; } set { owningElementId = value; } }
        public SelectList ImageFileNames { get; set; }
    }
}
