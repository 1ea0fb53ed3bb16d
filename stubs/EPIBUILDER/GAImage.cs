// Stand-in for the capture host's image object (EPIBUILDER). It takes image bytes in a global
// memory block and gives them back as BMP in a new one; decoding and encoding are System.Drawing's.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using EPIWinAPI;

namespace EPIBUILDER
{
    public enum ImageFormat
    {
        kImageFormat_BMP_RGB24 = 1,
        FE_JPEG = 2
    }

    public interface IGAImage
    {
        void GetBitDepth(out int nBitDepth);
        void WriteToMem(out int hGlobal, out int nSize, int nFormat, int nBitDepth,
            int nReserved1, int nReserved2, int nReserved3);
    }

    public class GAImage : IGAImage
    {
        private Bitmap m_bitmap;

        // Decodes the block's bytes (BMP or JPEG); the block then belongs to this object, which
        // frees it.
        public void SetImageData(int hGlobal, int nSize, int nFormat, int nFlags)
        {
            IntPtr hMem = new IntPtr(hGlobal);
            byte[] bytes = new byte[nSize];
            Marshal.Copy(DLLKernel32.GlobalLock(hMem), bytes, 0, nSize);
            DLLKernel32.GlobalUnlock(hMem);
            DLLKernel32.GlobalFree(hMem);
            using (MemoryStream ms = new MemoryStream(bytes))
            using (Image image = Image.FromStream(ms))
            {
                m_bitmap = new Bitmap(image);
            }
        }

        public void GetBitDepth(out int nBitDepth)
        {
            nBitDepth = Image.GetPixelFormatSize(m_bitmap.PixelFormat);
        }

        // Writes the image as BMP into a new global block, which the caller frees.
        public void WriteToMem(out int hGlobal, out int nSize, int nFormat, int nBitDepth,
            int nReserved1, int nReserved2, int nReserved3)
        {
            byte[] bytes;
            using (MemoryStream ms = new MemoryStream())
            {
                m_bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                bytes = ms.ToArray();
            }
            IntPtr hMem = DLLKernel32.GlobalAlloc(0, new UIntPtr((uint)bytes.Length));
            Marshal.Copy(bytes, 0, DLLKernel32.GlobalLock(hMem), bytes.Length);
            DLLKernel32.GlobalUnlock(hMem);
            hGlobal = hMem.ToInt32();
            nSize = bytes.Length;
        }
    }
}
