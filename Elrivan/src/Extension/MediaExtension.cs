using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Elrivan.Extension
{
    public class MediaExtension
    {
        public MediaExtension()
        {

        }

        /// <summary>
        /// Returns null when the user cancels; callers treat null as nothing to do.
        /// </summary>
        public async Task<FileResult> PickPhotoAsync()
        {
            FileResult retVal = await MediaPicker.PickPhotoAsync(new MediaPickerOptions()
            {
                Title = "Kép kiválasztás"
            });
            return retVal;
        }

        public async Task<FileResult> TakePhotoAsync()
        {
            FileResult retVal = await MediaPicker.CapturePhotoAsync(new MediaPickerOptions
            {
                Title = "Kép készítés"
            });

            return retVal;
        }

        /// <summary>
        /// Produces a JPEG data URI, for example "data:image/jpeg;base64,/9j/..."; a null file
        /// gives an empty string.
        /// </summary>
        public async Task<string> ConvertFileResult(FileResult file)
        {
            string retVal = "";
            if (file == null) return retVal;

            using var stream = await file.OpenReadAsync();

            // The whole image is held in memory, and the buffer assumes the file is smaller than
            // 2 GB.
            var bytes = new byte[stream.Length];
            // A single ReadAsync may return fewer bytes than requested, so it reads until the
            // buffer is full or the stream ends.
            int read = 0, count;
            while (read < bytes.Length && (count = await stream.ReadAsync(bytes, read, bytes.Length - read)) > 0)
                read += count;
            retVal += "data:image/jpeg;base64," + Convert.ToBase64String(bytes);

            return retVal;
        }
    }
}
