using System;
using Android.Graphics;
using Android.Media;

namespace JallaTia.Droid
{
    public static class BitmapHelpers
    {
        /// <summary>
        /// Decodes in two passes: the first reads only the image size, the second decodes pixels at
        /// 1/inSampleSize. The divisor comes from the shorter side: 4000x3000 asked to fit
        /// 1000x1000 gives 3000/1000 = 3.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string fileName, int width, int height)
        {
            // First we get the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            // With InJustDecodeBounds set, DecodeFile returns null and only fills OutWidth and
            // OutHeight, so no pixel memory is allocated here.
            BitmapFactory.DecodeFile(fileName, options);
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int inSampleSize = 1;

            // An image already within both bounds keeps a sample size of 1; it is never upscaled.
            if (outHeight > height || outWidth > width)
            {
                inSampleSize = outWidth > outHeight
                                   ? outHeight / height
                                   : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            // Must be reset, or the second decode would again return only the bounds.
            options.InJustDecodeBounds = false;
            return BitmapFactory.DecodeFile(fileName, options);
        }

        /// <summary>
        /// Scales both sides by Faktor, then turns the bitmap upright from its EXIF orientation.
        /// Example: 4000x3000 with 0.25 targets 1000x750, and the landscape branch gives 3000/750 =
        /// 4.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(this string fileName, double Faktor)
        {
            // First we get the dimensions of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            // Convert.ToInt32 rounds to the nearest integer rather than truncating.
            int height = Convert.ToInt32(outHeight * Faktor);
            int width = Convert.ToInt32(outWidth * Faktor);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int inSampleSize = 1;

            // A Faktor of 1 or more makes the targets at least the original size, so the sample
            // size stays 1.
            if (outHeight > height || outWidth > width)
            {
                inSampleSize = outWidth > outHeight
                                   ? outHeight / height
                                   : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);
            using (Matrix mtx = new Matrix())
            {
                using (ExifInterface exif = new ExifInterface(fileName))
                {
                    // EXIF orientation 6, 3 and 8 mean rotate 90, 180 and 270 degrees. Any other
                    // value, including a missing tag, leaves the bitmap as decoded.
                    string rotation = exif.GetAttribute(ExifInterface.TagOrientation);

                    switch (rotation)
                    {
                        case "6":
                            mtx.PreRotate(90);
                            // Builds a new rotated bitmap; for 90 and 270 degrees, width and
                            // height swap.
                            resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, mtx, false);
                            exif.SaveAttributes();
                            break;
                        case "3":
                            mtx.PreRotate(180);
                            resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, mtx, false);
                            exif.SaveAttributes();
                            break;
                        case "8":
                            mtx.PreRotate(270);
                            resizedBitmap = Bitmap.CreateBitmap(resizedBitmap, 0, 0, resizedBitmap.Width, resizedBitmap.Height, mtx, false);
                            exif.SaveAttributes();
                            break;
                        default:
                            break;
                    }
                }
            }

            return resizedBitmap;
        }
    }
}
