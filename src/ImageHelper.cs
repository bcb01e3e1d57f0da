/*
 * Classifies camera pixel-format codes and validates settings against them, using static helpers
 * only and no shared state. A format code is a 32-bit value: the top byte carries a mono, RGB or
 * custom color flag, bits 16–23 carry the bit depth, and the low 16 bits carry an ID. The
 * flag-based predicates mask one of these fields and compare it with the constants declared here.
 * The switch-based methods instead match whole GX_PIXEL_FORMAT_ENTRY members to validate a
 * valid-bit choice, find a Bayer color filter, or pick the 8-bit format of the same family.
 * Unrecognized formats either throw CGalaxyException or fall back to a neutral result, depending
 * on the method.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// Has no instance state, so the helpers can be called in any order. Only GX_PIXEL_SUFFIX is
    /// private.
    /// </summary>
    class ImageHelper
    {
        public const uint PIXEL_COLOR = 3;

        public const uint PIXEL_MONO = 1;

        /// <summary>
        /// GX_PIXEL_MONO and GX_PIXEL_COLOR are flags in the top byte that GX_PIXEL_COLOR_MASK
        /// selects. GX_PIXEL_MONO is also tested as a single bit in GX_PIXEL_IS_PACKED.
        /// </summary>
        public const uint GX_PIXEL_MONO    = 0x01000000;
        public const uint GX_PIXEL_COLOR   = 0x02000000;
        /// <summary>
        /// Mask for bits 16–23, the field that holds the bit depth. IsPixelFormat8 compares the
        /// masked value directly with the GX_PIXEL_*BIT constants below.
        /// </summary>
        public const uint PIXEL_FORMAT_BIT = 0x00FF0000;
        
        /// <summary>
        /// Each depth constant is its bit count placed in bits 16–23. For example 0x0A is 10, so
        /// GX_PIXEL_10BIT is 10 &lt;&lt; 16 = 0x000A0000, and 0x30 is 48, so GX_PIXEL_48BIT is
        /// 0x00300000.
        /// </summary>
        public const uint GX_PIXEL_8BIT    =  0x00080000;
        public const uint GX_PIXEL_10BIT   =  0x000A0000;
        public const uint GX_PIXEL_12BIT   =  0x000C0000;
        public const uint GX_PIXEL_14BIT   =  0x000E0000;
        public const uint GX_PIXEL_16BIT   =  0x00100000;
        public const uint GX_PIXEL_24BIT   =  0x00180000;
        public const uint GX_PIXEL_30BIT   =  0x001E0000;
        public const uint GX_PIXEL_32BIT   =  0x00200000;
        public const uint GX_PIXEL_36BIT   =  0x00240000;
        public const uint GX_PIXEL_48BIT   =  0x00300000;
        public const uint GX_PIXEL_64BIT   =  0x00400000;
        public const uint GX_PIXEL_96BIT   =  0x00600000;


        /// <summary>
        /// Masks keep either the top byte (the color class) or the low 16 bits (the ID). They hold
        /// the same values as GVSP_PIX_COLOR_MASK and GVSP_PIX_ID_MASK below.
        /// </summary>
        public const uint GX_PIXEL_COLOR_MASK = 0xFF000000;

        /// <summary>
        /// GX_PIXEL_SUFFIX uses this mask, so enum members that differ only in their upper bits
        /// compare as equal IDs.
        /// </summary>
        public const uint GX_PIXEL_ID_MASK    = 0x0000FFFF;

        /// The acquired data is monochromatic.
        public const uint GVSP_PIX_MONO = 0x01000000;

        /// The acquired data is RGB.
        public const uint GVSP_PIX_RGB = 0x02000000;

        /// The acquired data is custom color.
        public const uint GVSP_PIX_CUSTOM = 0x80000000;

        /// Bit mask used to determine whether acquired data is monochromatic, RGB, or custom color.
        public const uint GVSP_PIX_COLOR_MASK = 0xFF000000;

        /// Bit mask used to extract the current pixel format.
        public const uint GVSP_PIX_ID_MASK = 0x0000FFFF;


        /// <summary>
        /// Takes a signed Int32. The &amp; with the uint mask widens both operands to long, and the
        /// mask then removes any sign-extended upper bits before the comparison.
        /// </summary>
        public static bool IsPixelFormat8(Int32 nPixelFormat)
        {
            bool bIs8BitFormat = false;
            // Example: 0x01080001 & 0x00FF0000 gives 0x00080000, which equals GX_PIXEL_8BIT, so
            // the result is true. Any other value in the depth field gives false.
            if ((nPixelFormat & PIXEL_FORMAT_BIT) == GX_PIXEL_8BIT)
            {
                bIs8BitFormat = true;
            }
            return bIs8BitFormat;
        }

        /// <summary>
        /// Keeps only bits 16–19, not the full depth field. For example, 0x010C0000 &amp; 0xF0000
        /// gives 0xC0000, which equals GX_PIXEL_12BIT.
        /// </summary>
        public static uint GX_PIXEL_BIT(uint nPixelFormat)
        {
            return (nPixelFormat & 0xF0000);
        }

        public static bool GX_PIXEL_IS_PACKED(uint nPixelFormat)
        {
           // True when the GX_PIXEL_MONO bit is set and the depth from GX_PIXEL_BIT is 10, 12 or
           // 14. For example, 0x010A0000 passes, while 0x01080000 (8-bit) fails. Nothing outside
           // the mono bit and the depth field is examined.
           return ( (0 != (nPixelFormat & GX_PIXEL_MONO))      && 
               (
                   (GX_PIXEL_BIT(nPixelFormat) == GX_PIXEL_10BIT) || 
                   (GX_PIXEL_BIT(nPixelFormat) == GX_PIXEL_12BIT) ||
                   (GX_PIXEL_BIT(nPixelFormat) == GX_PIXEL_14BIT) 
               )
               );
        }

        /// Indicates whether acquired data is RGB.
        public static  bool GEV_IS_RGB(uint nPixelFormat)
        {
            // Compares the whole top byte, so a value with any other flag bit set there does not
            // count as RGB.
            return (GVSP_PIX_COLOR_MASK & nPixelFormat) == GVSP_PIX_RGB;
        }

        /// Indicates whether acquired data is Mono.
        public static bool GEV_IS_MONO(uint nPixelFormat)
        {
            // Same exact top-byte comparison as GEV_IS_RGB, here against the mono flag.
            // GEV_IS_GRAY builds on this test.
            return (GVSP_PIX_COLOR_MASK & nPixelFormat) == GVSP_PIX_MONO;
        }

        /// Indicates whether acquired data is Bayer.
        public static bool GEV_IS_BAYER(uint nPixelFormat)
        {
            // Only the low 16-bit ID is tested, so the color-class byte has no effect on the
            // result.
            uint unPixelID = GVSP_PIX_ID_MASK & nPixelFormat;

            // Three inclusive ID ranges count as Bayer: 8–19, 265–268 and 46–49. An ID just
            // outside a range, such as 20 or 45, returns false.
            if ((unPixelID >= 8 && 
                 unPixelID <= 19) ||
                (unPixelID >= 265 &&
                 unPixelID <= 268) || 
                (unPixelID >= 46 &&
                 unPixelID <= 49))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Casts the enum to uint and keeps the low 16 bits. GEV_IS_BAYER_PACKED can then compare
        /// range bounds taken from enum members with an arbitrary incoming value by ID alone.
        /// </summary>
        private static uint GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY nPixelFormat)
        {
            return (uint)nPixelFormat & GX_PIXEL_ID_MASK;
        }

        /// Indicates whether the image is Bayer Packed.
        public static bool GEV_IS_BAYER_PACKED(uint nPixelFormat)
        {
            // Three inclusive ID ranges bounded by enum members. The test relies on the IDs of the
            // packed Bayer formats being contiguous between each pair of bounds. Reordering or
            // renumbering those enum members changes which formats qualify.
            return ((GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_P)   <= GX_PIXEL_SUFFIX((GX_PIXEL_FORMAT_ENTRY)nPixelFormat) &&
                     GX_PIXEL_SUFFIX((GX_PIXEL_FORMAT_ENTRY)nPixelFormat)                <= GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_P)) ||
                    (GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14_P)   <= GX_PIXEL_SUFFIX((GX_PIXEL_FORMAT_ENTRY)nPixelFormat) &&
                     GX_PIXEL_SUFFIX((GX_PIXEL_FORMAT_ENTRY)nPixelFormat)                <= GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14_P)) ||
                    (GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_PACKED) <= GX_PIXEL_SUFFIX((GX_PIXEL_FORMAT_ENTRY)nPixelFormat) &&
                     GX_PIXEL_SUFFIX((GX_PIXEL_FORMAT_ENTRY)nPixelFormat)                <= GX_PIXEL_SUFFIX(GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_PACKED))) ;
        }

        /// Indicates whether the image is gray
        public static bool GEV_IS_GRAY(uint nPixelFormat)
        {
            // Requires the mono flag in the top byte, then excludes any ID that either Bayer test
            // claims. A mono-flagged Bayer format therefore counts as neither gray nor plain mono
            // image data here.
            return GEV_IS_MONO(nPixelFormat) &&
                !GEV_IS_BAYER(nPixelFormat) &&
                !GEV_IS_RGB(nPixelFormat) &&
                !GEV_IS_BAYER_PACKED(nPixelFormat);
        }

        /// Indicates whether acquired data is RGB8.
        public static bool GEV_IS_RGB8(uint nPixelFormat)
        {
            // Exact equality on the full 32-bit value, so both the flag byte and the ID must match
            // GX_PIXEL_FORMAT_RGB8. GEV_IS_BGR8 uses the same exact comparison.
            return nPixelFormat == (uint)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8;
        }

        /// <summary>
        /// Matches only the two 8-bit YUV422 enum values. No mask is applied, so the flag byte must
        /// match as well.
        /// </summary>
        public static bool GEV_IS_YUV(uint nPixelFormat)
        {
            return (nPixelFormat == (uint)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_YUV422_8_UYVY) || (nPixelFormat == (uint)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_YUV422_8);
        }


        /// Indicates whether the image is BGR8.
        public static bool GEV_IS_BGR8(uint nPixelFormat)
        {
            return nPixelFormat == (uint)GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8;
        }

        /// <summary>
        /// Returns normally when the valid-bit window fits the format's depth, and otherwise throws
        /// CGalaxyException. The upper limits in each case depend on the declaration order of
        /// GX_VALID_BIT_LIST, because they are checked with &gt;.
        /// </summary>
        public static void CheckValidBit(GX_PIXEL_FORMAT_ENTRY nPixelFormatTemp, GX_VALID_BIT_LIST emValidBits)
        {
            switch (nPixelFormatTemp)
            {
                // 8-bit formats, including RGB8, BGR8 and both YUV422 forms, share a single check.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_R8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_G8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_B8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_YUV422_8_UYVY:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_YUV422_8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_RGB8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BGR8:
                    {
                        // Uses != rather than >, so GX_BIT_0_7 is the only accepted value for
                        // 8-bit data.
                        if (emValidBits != GX_VALID_BIT_LIST.GX_BIT_0_7)
                        {
                            throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "ValidBits should be GX_VALID_BIT_LIST.GX_BIT_0_7");
                        }
                        break;
                    }
                    
                // All 10-bit variants (plain, _P and _PACKED) share one limit. Any value placed
                // after GX_BIT_2_9 in the enum throws INVALID_PARAMETER.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10:
                    {
                        if (emValidBits > GX_VALID_BIT_LIST.GX_BIT_2_9)
                        {
                            throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER,
                            "ValidBits should be GX_VALID_BIT_LIST.GX_BIT_0_7 GX_VALID_BIT_LIST.GX_BIT_1_8  GX_VALID_BIT_LIST.GX_BIT_2_9");
                        }
                        break;
                    }
                    
                // 12-bit group: values up to and including GX_BIT_4_11 pass. For example, MONO12
                // with GX_BIT_4_11 returns normally, while any later member throws.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12:
                    {
                        if (emValidBits > GX_VALID_BIT_LIST.GX_BIT_4_11)
                        {
                            throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER,
                            "ValidBits should be GX_VALID_BIT_LIST.GX_BIT_0_7 GX_VALID_BIT_LIST.GX_BIT_1_8  GX_VALID_BIT_LIST.GX_BIT_2_9 GX_VALID_BIT_LIST.GX_BIT_3_10 GX_VALID_BIT_LIST.GX_BIT_4_11");
                        }
                        break;
                    }
                    
                // 14-bit group, with the upper limit raised to GX_BIT_6_13.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO14:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG14:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB14:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14:
                    {
                        if (emValidBits > GX_VALID_BIT_LIST.GX_BIT_6_13)
                        {
                            throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, 
                            "ValidBits should be GX_VALID_BIT_LIST.GX_BIT_0_7 GX_VALID_BIT_LIST.GX_BIT_1_8  GX_VALID_BIT_LIST.GX_BIT_2_9 GX_VALID_BIT_LIST.GX_BIT_3_10 GX_VALID_BIT_LIST.GX_BIT_4_11 GX_VALID_BIT_LIST.GX_BIT_5_12 GX_VALID_BIT_LIST.GX_BIT_6_13");
                        }
                        break;
                    }
                    
                // 16-bit group. Anything up to GX_BIT_8_15 passes.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG16:
                    {
                        if (emValidBits > GX_VALID_BIT_LIST.GX_BIT_8_15)
                        {
                            throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, 
                            "ValidBits should be GX_VALID_BIT_LIST.GX_BIT_0_7 GX_VALID_BIT_LIST.GX_BIT_1_8  GX_VALID_BIT_LIST.GX_BIT_2_9 GX_VALID_BIT_LIST.GX_BIT_3_10 GX_VALID_BIT_LIST.GX_BIT_4_11 GX_VALID_BIT_LIST.GX_BIT_5_12 GX_VALID_BIT_LIST.GX_BIT_6_13 GX_VALID_BIT_LIST.GX_BIT_7_14 GX_VALID_BIT_LIST.GX_BIT_8_15");
                        }
                        break;
                    }
                // These 3D coordinate formats are named explicitly so they get INVALID_PARAMETER
                // with their own message. Everything else falls through to the default case.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_COORD3D_C16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_COORD3D_C16_I16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_COORD3D_C16_S16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_COORD3D_C16_I16_S16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_COORD3D_ABC32F:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_COORD3D_ABC32F_PLANAR:
                    {
                        throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_INVALID_PARAMETER, "This pixel format is not implemented");
                    }
                // Any format not listed above throws GX_STATUS_ERROR instead of INVALID_PARAMETER.
                // This lets a caller tell an unknown format apart from a bad valid-bit choice.
                default:
                    {
                        throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "Unexpected GX_PIXEL_FORMAT_ENTRY item");
                    }
            }
        }

        /// <summary>
        /// Maps each Bayer format to its filter pattern, whatever its depth or packing. For
        /// example, BAYER_GB12_P and BAYER_GB8 both give BAYERGB.
        /// </summary>
        public static GX_PIXEL_COLOR_FILTER GetPixelColorFilter(GX_PIXEL_FORMAT_ENTRY nPixelFormatTemp)
        {
            // NONE is the fallback. Mono, RGB, YUV and unknown formats match no case and return it
            // without throwing, unlike the other switch-based methods.
            GX_PIXEL_COLOR_FILTER emColorFilter = GX_PIXEL_COLOR_FILTER.NONE;
            switch (nPixelFormatTemp)
            {
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG14:
                    {
                        emColorFilter = GX_PIXEL_COLOR_FILTER.BAYERRG;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB14:
                    {
                        emColorFilter = GX_PIXEL_COLOR_FILTER.BAYERGB;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14:
                    {
                        emColorFilter = GX_PIXEL_COLOR_FILTER.BAYERGR;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14:
                    {
                        emColorFilter = GX_PIXEL_COLOR_FILTER.BAYERBG;
                        break;
                    }
            }

            return emColorFilter;
        }

        /// <summary>
        /// Chooses the 8-bit format in the same family as the source. Bayer sources keep their
        /// filter pattern, and mono sources of any depth become MONO8. For example, BAYER_RG14 maps
        /// to BAYER_RG8.
        /// </summary>
        public static GX_PIXEL_FORMAT_ENTRY GET_CONVERT_DEST_8BIT_PIXEL_FORMAT(GX_PIXEL_FORMAT_ENTRY emSrcFormat)
        {
            // UNDEFINED is never returned, because every listed case assigns a real format and the
            // default case throws.
            GX_PIXEL_FORMAT_ENTRY emDstFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_UNDEFINED;
            switch (emSrcFormat)
            {
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR14:
                    {
                        emDstFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GR8;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG14:
                    {
                        emDstFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_RG8;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB14:
                    {
                        emDstFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_GB8;
                        break;
                    }
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG14:
                    {
                        emDstFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_BAYER_BG8;
                        break;
                    }
                // 8-bit sources map to themselves, so the method can be called without first
                // checking the depth.
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_PACKED:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO14_P:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO10:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO12:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO16:
                case GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO14:
                    {
                        emDstFormat = GX_PIXEL_FORMAT_ENTRY.GX_PIXEL_FORMAT_MONO8;
                        break;
                    }
                // RGB, BGR, YUV, 3D and unknown formats have no 8-bit counterpart here, so they
                // throw GX_STATUS_ERROR.
                default:
                    {
                        throw new CGalaxyException((int)GX_STATUS_LIST.GX_STATUS_ERROR, "Unexpected PixelFormat");
                    }
            }
            return emDstFormat;
        }
    }
}
