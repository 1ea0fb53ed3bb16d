/*
 * Converts images between System.Drawing images, raw 24-bit RGB buffers and the EPIBUILDER GAImage
 * type, and fits sizes to an aspect ratio. Both GAImage conversions pass through an in-memory BMP.
 * One direction copies the BMP bytes into a Win32 global memory block and hands its handle to a
 * new GAImage. The other has the GAImage write a BMP into a global block, which is copied out and
 * then freed. The aspect-ratio helpers round through MulDiv.
 */
using System;
using System.Drawing.Imaging;
using EPIBUILDER;
using EPIWinAPI;
using System.Runtime.InteropServices;
using System.IO;

namespace EPIUtils
{
    internal static class ImageUtils
    {
        /* http://www.techrepublic.com/blog/howdoi/how-do-i-convert-images-to-different-formats-using-vbnet/271
		 */
        public static GAImage ConvertImageToGAImage(System.Drawing.Image image)
        {
            MemoryStream ms = null;
            GAImage gaimage = null;

            try
            {
                ms = new MemoryStream();
                // Encoding as BMP gives a complete bitmap file in memory, and those bytes are
                // handed on labelled as the BMP_RGB24 format.
                image.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);

                byte[] imageBytes = ms.ToArray();

                // The GAImage takes over a global memory block built from these bytes, so the
                // managed array and stream are not needed afterwards; the finally block closes the
                // stream even if loading throws.
                gaimage = ImageUtils.LoadGAImageFromMemory(
                    imageBytes, EPIBUILDER.ImageFormat.kImageFormat_BMP_RGB24);
            }
            finally
            {
                if (ms != null)
                    ms.Close();
            }

            return gaimage;
        }

        /* Google:
         *   "convert GAImage to System.Drawing.Image"
         * http://hintdesk.com/c-bitmap-and-gdi-conversion/
         * http://www.vbforums.com/showthread.php?t=465255
         */
        public static System.Drawing.Image ConvertGAImageToImage(IGAImage gaimage)
        {
            MemoryStream ms = null;
            byte[] bytes = null;
            IntPtr hMemory = IntPtr.Zero;
            IntPtr buff = IntPtr.Zero;
            System.Drawing.Image image = null;

            try
            {

                int iSizeAllocated;
                int iMemSize;
                int iBitDepth;
                // The GAImage serializes itself as a BMP at its own bit depth. The code treats
                // iSizeAllocated as a global memory handle and iMemSize as the number of bytes
                // written.
                gaimage.GetBitDepth(out iBitDepth);
                gaimage.WriteToMem(out iSizeAllocated, out iMemSize, (int)EPIBUILDER.ImageFormat
                    .kImageFormat_BMP_RGB24, iBitDepth, 0, 0, 1);

                // A zero handle means nothing was written, and the method returns null.
                if (iSizeAllocated != 0)
                {
                    hMemory = new IntPtr(iSizeAllocated);
                    bytes = new byte[iMemSize];
                    // Lock, copy iMemSize bytes into a managed array, then unlock; clearing buff
                    // right after tells the finally block the lock is already released, so it is
                    // not unlocked twice.
                    buff = DLLKernel32.GlobalLock(hMemory);
                    Marshal.Copy(buff, bytes, 0, iMemSize);
                    DLLKernel32.GlobalUnlock(hMemory);
                    buff = IntPtr.Zero;

                    // The stream is left open because Image.FromStream needs its stream for the
                    // lifetime of the returned image.
                    ms = new MemoryStream(bytes);
                    image = System.Drawing.Image.FromStream(ms);
                }
                return image;
            }
            finally
            {
                // This also runs on success: the block produced by WriteToMem is freed here
                // whenever a handle was obtained, after its bytes have been copied out.
                if (buff != IntPtr.Zero)
                    DLLKernel32.GlobalUnlock(hMemory);
                if (hMemory != IntPtr.Zero)
                    DLLKernel32.GlobalFree(hMemory);
            }
        }

        /// <summary>
        /// Copies the bytes into a newly allocated Win32 global memory block and gives that block
        /// to a new GAImage, labelled with the given format. A null array throws at Length before
        /// anything is allocated.
        /// </summary>
        public static GAImage LoadGAImageFromMemory(byte[] rgbImage, EPIBUILDER.ImageFormat format)
        {
            IntPtr pGMemImage = IntPtr.Zero;
            IntPtr pImageData = IntPtr.Zero;
            GAImage gaimage = null;

            try
            {
                int cbImage = rgbImage.Length;
                pGMemImage = DLLKernel32.GlobalAlloc(0, new UIntPtr((uint)cbImage));
                pImageData = DLLKernel32.GlobalLock(pGMemImage);
                Marshal.Copy(rgbImage, 0, pImageData, cbImage);
                // pImageData is cleared once unlocked, so the finally block unlocks only when the
                // copy itself failed while the block was locked.
                DLLKernel32.GlobalUnlock(pGMemImage);
                pImageData = IntPtr.Zero;

                gaimage = new GAImage();
                // The handle is passed as an int. If this call throws, pGMemImage is still set,
                // and the block is freed in the finally block because ownership has not passed.
                gaimage.SetImageData((int)pGMemImage, cbImage,
                    (int)format, 0);

                // Image object now owns memory handle
                pGMemImage = IntPtr.Zero;
            }
            finally
            {
                if (pImageData != IntPtr.Zero)
                {
                    DLLKernel32.GlobalUnlock(pGMemImage);
                }
                if (pGMemImage != IntPtr.Zero)
                {
                    DLLKernel32.GlobalFree(pGMemImage);
                }
            }

            return gaimage;
        }

        /* MSDN:
         *   "Copying Images to and from a Bitmap"
         * http://msdn.microsoft.com/en-us/library/5ey6h79d%28VS.80%29.aspx
         * 
         * http://msdn.microsoft.com/en-us/library/5ey6h79d%28v=VS.90%29.aspx
         */
        public static System.Drawing.Image ConvertRawRGBToImage(byte[] rgbImage,
            int width, int height)
        {
            // MSDN KB903803:
            //   RGB image rows will be aligned to a four-byte boundary
            if ((width % 4) != 0)
            {
                // The width must be a multiple of four. For 24-bit pixels each row is then width*3
                // bytes, itself a multiple of four, so the bitmap stride equals the packed row
                // size and the buffer can be copied in one block; for example, width 640 gives
                // 1920-byte rows with no padding.
                throw new ArgumentException();
            }

            System.Drawing.Bitmap bmp = null;

            bmp = new System.Drawing.Bitmap(width, height,
                PixelFormat.Format24bppRgb);

            System.Drawing.Rectangle r = new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height);
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(
                r, ImageLockMode.WriteOnly, bmp.PixelFormat);

            // The array length alone sets how many bytes are copied from the start of the locked
            // pixels, so the input is expected as width*3*height bytes in the bitmap's own row
            // order and byte layout.
            Marshal.Copy(rgbImage, 0, bmpData.Scan0, rgbImage.Length);
            bmp.UnlockBits(bmpData);

            return bmp;
        }

        /// <summary>
        /// Returns the largest size within size that has the proportions of sizeRatio by reducing
        /// one side; a ratio with a zero side returns size unchanged. Example: 300x400 with ratio
        /// 4x3 gives 4*400 = 1600, which exceeds 300*3 = 900, so Height becomes MulDiv(300, 3, 4) =
        /// 225, giving 300x225.
        /// </summary>
        public static System.Drawing.Size ShrinkAspectRatio(
            System.Drawing.Size size, System.Drawing.Size sizeRatio)
        {
            if (sizeRatio.Width == 0 || sizeRatio.Height == 0)
            {
                return size;
            }

            bool fWidthNegative = false;
            bool fHeightNegative = false;

            // Negative sides are fitted by their magnitude and get their sign back at the end.
            if (size.Width < 0)
            {
                fWidthNegative = true;
                size.Width = -size.Width;
            }
            if (size.Height < 0)
            {
                fHeightNegative = true;
                size.Height = -size.Height;
            }

            // Cross-multiplying compares the two proportions without division; true means size is
            // too tall for the ratio. In the else branch the new width uses integer division and
            // truncates, so 400x200 with ratio 4x3 gives 4*200/3 = 266.
            if (sizeRatio.Width * size.Height >
                size.Width * sizeRatio.Height)
            {
                // Reduce Height
                size.Height = ImageUtils.MulDiv(size.Width, sizeRatio.Height,
                    sizeRatio.Width);
            }
            else
            {
                // Reduce Width
                size.Width = sizeRatio.Width * size.Height / sizeRatio.Height;
            }

            // Restores the signs removed above, so -400x-400 with ratio 4x3 comes back as
            // -400x-300.
            if (fWidthNegative)
            {
                size.Width = -size.Width;
            }
            if (fHeightNegative)
            {
                size.Height = -size.Height;
            }
            
            return size;
        }

        /// <summary>
        /// Enlarges one side so that size takes the proportions of sizeRatio, giving the smallest
        /// such size that contains it; a zero ratio side returns size unchanged, and signs get no
        /// special handling. Example: 400x200 with 4x3 gives 800 &lt; 1200, so Height = MulDiv(400,
        /// 3, 4) = 300; 300x300 instead gets Width = MulDiv(4, 300, 3) = 400.
        /// </summary>
        public static System.Drawing.Size GrowAspectRatio(
            System.Drawing.Size size, System.Drawing.Size sizeRatio)
        {
            if (sizeRatio.Width == 0 || sizeRatio.Height == 0)
            {
                return size;
            }

            // The products are taken as long so the comparison cannot overflow int for large
            // sizes.
            if ((long)sizeRatio.Width * size.Height <
                (long)size.Width * sizeRatio.Height)
            {
                // Enlarge Height
                size.Height = ImageUtils.MulDiv(size.Width, sizeRatio.Height,
                    sizeRatio.Width);
            }
            else
            {
                // Enlarge Width
                size.Width = ImageUtils.MulDiv(sizeRatio.Width, size.Height,
                    sizeRatio.Height);
            }
            
            return size;
        }

        /* http://msdn.microsoft.com/en-us/library/ms533036%28VS.85%29.aspx */
        public static int MulDiv(int number, int numerator, int denominator)
        {
            // Scales in double precision and adds 0.5 before the cast, so positive results round
            // half up: MulDiv(10, 3, 4) is 7.5 + 0.5, cast to 8. The cast truncates toward zero,
            // so a quotient of -7.5 becomes -7.
            return (int)((double)number * numerator / denominator + 0.5);
        }
    }
}
