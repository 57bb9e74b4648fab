/*
 * Android implementation of IFileHelper, resolved through DependencyService: it returns asset
 * bytes, reports the app's external files folder as storage path and opens PDF files in another
 * app through a FileProvider content URI. Only a missing asset and a missing PDF viewer are
 * handled; other errors propagate to the caller.
 */
using System;
using System.IO;
using System.Linq;

using Android.Content;
using SolvoRo.Communication;
using SolvoRo.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(FileHelper))]
namespace SolvoRo.Droid
{
    public class FileHelper : IFileHelper
    {
        /* reads a file of the Assets folder; the repository ships no font files, so a font missing there is read
         * from the system fonts instead (Android keeps Roboto in /system/fonts; here: /usr/share/fonts) */
        public byte[] GetAssetFileBytes(string filename)
        {
            try
            {
                using (var stream = Android.App.Application.Context.Assets.Open(filename))
                using (var memory = new MemoryStream())
                {
                    // The whole asset is copied into memory and returned as one array.
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
            catch (FileNotFoundException)
            {
                // Fallback order: a .ttf with the requested file name, then DejaVuSans.ttf, then
                // the first .ttf found; null when none of the folders exist or hold fonts.
                var fonts = new[] { "/system/fonts", "/usr/share/fonts", "/usr/local/share/fonts" }.Where(Directory.Exists)
                    .SelectMany(d => Directory.EnumerateFiles(d, "*.ttf", SearchOption.AllDirectories)).ToList();
                var font = fonts.FirstOrDefault(f => Path.GetFileName(f) == filename)
                    ?? fonts.FirstOrDefault(f => Path.GetFileName(f) == "DejaVuSans.ttf") ?? fonts.FirstOrDefault();
                return font != null ? File.ReadAllBytes(font) : null;
            }
        }

        public byte[] GetAssetFileBytes(string filename, string fileExtension)
        {
            // ChangeExtension replaces any existing extension, so ("report.txt", "pdf") reads
            // report.pdf and ("logo", "png") reads logo.png.
            return GetAssetFileBytes(Path.ChangeExtension(filename, fileExtension));
        }

        public string GetStoragePath()
        {
            // The app-specific external folder, which belongs to the app's own storage.
            return Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath;
        }

        /* the app's own external files folder needs no storage permission */
        public void RequestStorageAccess()
        {
        }

        public bool OpenPdfFile(string filePath)
        {
            try
            {
                var intent = new Intent(Intent.ActionView);
                var context = Android.App.Application.Context;
                // The authority is the package name plus ".fileprovider" and must match a
                // FileProvider declared for the app, since viewers cannot read a plain file path.
                intent.SetDataAndType(AndroidX.Core.Content.FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", new Java.IO.File(filePath)), "application/pdf");
                // NewTask is needed because the activity is started from the application context;
                // GrantReadUriPermission lets the viewer read the content URI.
                intent.AddFlags(ActivityFlags.NewTask | ActivityFlags.GrantReadUriPermission);
                context.StartActivity(intent);
                return true;
            }
            catch (ActivityNotFoundException)
            {
                // False when no installed app handles application/pdf.
                return false;
            }
        }
    }
}
