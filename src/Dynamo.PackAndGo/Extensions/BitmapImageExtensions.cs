/*
 * Writes a BitmapImage to disk as a single-frame PNG.
 */
using System;
using System.Windows.Media.Imaging;
using System.IO;

namespace GenerativeDesign.Dynamo.PackAndGo.Extensions
{
    public static class BitmapImageExtensions
    {
        public static void Save(this BitmapImage image, String filePath)
        {
            // The file is PNG-encoded whatever the path's extension, and FileMode.Create
            // overwrites any existing file at that path.
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(fileStream);
            }
        }
    }
}
