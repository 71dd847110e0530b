/*
 * Loads an image file, re-saves it in its own format to memory and keeps the bytes as base64. It
 * then emits an HTML img tag with a data URI whose subtype is the file extension and whose title
 * is ToolTip.
 */
using System;
using System.Drawing;
using System.IO;

namespace TransformClipboard
{
    class EmbeddedImage
    {
        public EmbeddedImage(string fullFilePath)
        {
            FilePath = fullFilePath;
            // For "C:\img\Logo.PNG" this gives "png", which goes into the data URI as image/png.
            Ext = Path.GetExtension(FilePath).Replace(".", "").Trim().ToLower();
            using (var image = Image.FromFile(FilePath))
            using (var m = new MemoryStream())
            {
                // Saving in the image's RawFormat keeps the original encoding, and the using
                // blocks release the file once the bytes are copied.
                image.Save(m, image.RawFormat);
                EncodedValue = Convert.ToBase64String(m.ToArray());
            }
        }

        private string FilePath { get; set; }
        private string EncodedValue { get; set; }
        private string Ext { get; set; }

        public string ToolTip { get; set; }

        public string GetHtmlImageTag()
        {
            if (string.IsNullOrEmpty(EncodedValue))
                return "";

            return string.Format(
                "<img class=\"EmbeddedImage\" title=\"{0}\" src=\"data:image/{1};base64,{2}\"/>",
                ToolTip ?? "",
                Ext,
                EncodedValue);
        }
    }
}
