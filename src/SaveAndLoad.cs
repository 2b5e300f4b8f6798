/*
 * Persists settings and bitmaps as one file per key in the app's personal folder. Every method
 * catches all exceptions, so callers never see an I/O error. Failed loads give an empty string or
 * null instead, and bitmaps are stored as JPEG at quality 100.
 */
using Android.Graphics;
using System;
using System.Linq;
using System.IO;
using Android.Content.Res;

public class SaveAndLoad
{
    public static void SaveText(string filename, string text)
    {
        try
        {
            var documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(documentsPath, filename);
            // Replaces any existing file with the same name.
            System.IO.File.WriteAllText(filePath, text);
        }
        catch
        {
            // Failure, do nothing extra
        }
    }

    public static string LoadText(string filename)
    {
        try
        {
            var documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(documentsPath, filename);
            // An empty string stands for a missing or unreadable file, and a caller's parse turns
            // it into an exception.
            return System.IO.File.ReadAllText(filePath);
        }
        catch{
            // Failure, return an empty string
            return "";
        }
    }

    public static void SaveBitmap(string filename, Bitmap bitmap)
    {
        try
        {
            var documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(documentsPath, filename);

            // A null bitmap deletes the file, so a later LoadBitmap returns null for that key.
            if (bitmap == null)
                System.IO.File.Delete(filePath);
            else
            {
                byte[] bitmapData;
                using (var stream = new System.IO.MemoryStream())
                {
                    // JPEG is lossy even at quality 100, so reloaded pixels can differ slightly
                    // from the saved bitmap.
                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
                    bitmapData = stream.ToArray();
                }
                System.IO.File.WriteAllBytes(filePath, bitmapData);
            }
        }
        catch
        {
            // Failure, do nothing extra
        }
    }

    public static Bitmap LoadBitmap(string filename)
    {
        try
        {
            var documentsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            var filePath = System.IO.Path.Combine(documentsPath, filename);
            byte[] bitmapData = System.IO.File.ReadAllBytes(filePath);
            // DecodeByteArray returns null for undecodable bytes. A missing file throws, and the
            // catch also turns that into null.
            return BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
        }
        catch
        {
            // Failure, return a null image
            return null;
        }
    }
}
