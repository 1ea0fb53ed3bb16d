/*
 * Defines bit flags that select which data fields and images a reader sends, grouped in the
 * comments by RJ45 or USB3 connection. Each named field is a single bit, so fields combine with
 * bitwise OR, and AllImages collects the image bits.
 */
using System;

namespace FENVOZO.EPICap3MPageReaderFENVOZO.SDKExtra
{
    /// <summary>
    /// AllImages joins seven image bits: 2 + 4 + 8 + 32 for visible, IR, UV and photo, plus 32768,
    /// 65536 and 262144 for the two OVD images and the barcode image, giving 360494.
    /// </summary>
    [Flags]
    internal enum DataFieldToSend
    {
        /* RJ45 */
        SSCODELINE                  = 1<<0,

        /* USB3 */
        SSVISIBLEIMAGE              = 1<<1,
        SSIRIMAGE                   = 1<<2,
        SSUVIMAGE                   = 1<<3,
        SSRESERVED1                 = 1<<4,
        SSPHOTOIMAGE                = 1<<5,

        /* (USB3) Do not send check box */
        SSSAVEDONTSEN               = 1<<6,

        /* RJ45 / USB3 */
        SSCHECKSUM                  = 1<<7,

        /* RJ45 */
        SSBARDATA                   = 1<<8,
        SSRESERVED2                 = 1<<9,
        SSQA                        = 1<<10,
        SSSECURITYCHECK             = 1<<11,

        /* USB3 */
        SSHRZ                       = 1<<12,
        SSSMARTCARD                 = 1<<13,

        /* RJ45 / USB3 */
        SSDOCMARKERS                = 1<<14,
        SSOVDIMAGE1                 = 1<<15,
        /// <summary>
        /// No member uses bit 17; the sequence goes from bit 16 here to bit 18 for SSBARCODEIMAGE.
        /// </summary>
        SSOVDIMAGE2                 = 1<<16,

        /* RJ45 */
        SSBARCODEIMAGE              = 1<<18,

        /* USB3 */
        SSSWIPE                     = 1<<19,
        SSAAMVA                     = 1<<20,
        SSCHECKSUMEXTENDED          = 1<<21,
        SSUHF                       = 1<<22,

        /* Unions of the above flags */
        AllImages                   = (
                                      SSPHOTOIMAGE |
                                      SSIRIMAGE |
                                      SSUVIMAGE |
                                      SSVISIBLEIMAGE |
                                      SSBARCODEIMAGE |
                                      SSOVDIMAGE1 |
                                      SSOVDIMAGE2 ),
    }
}
