/*
 * Holds the settings that one ImageProcess or ImageImprovment call reads. These are the valid
 * bits, Bayer conversion and flip, and switches for defect correction, denoise, sharpen, colour
 * correction and acceleration. It also holds the contrast, gamma, lightness and saturation values.
 * Each setting is a setter or Enable method paired with a getter or Is method.
 */
using System;

namespace GxIAPINET
{
    /// <summary>
    /// The settings of ImageProcess and ImageImprovment. Make one with
    /// IGXDevice.CreateImageProcessConfig, which reads the camera's colour correction.
    /// </summary>
    public abstract class IImageProcessConfig
    {
        /// <summary>
        /// Named SetValidBit here, singular, where IGXImageFormatConvert has SetValidBits.
        /// </summary>
        public abstract void SetValidBit(GX_VALID_BIT_LIST emValidBits);
        public abstract GX_VALID_BIT_LIST GetValidBit();
        public abstract void SetConvertType(GX_BAYER_CONVERT_TYPE_LIST emConvertType);
        public abstract GX_BAYER_CONVERT_TYPE_LIST GetConvertType();
        public abstract void EnableConvertFlip(bool bFlip);
        public abstract bool IsConvertFlip();
        public abstract void EnableDefectivePixelCorrect(bool bEnable);
        public abstract bool IsDefectivePixelCorrect();
        public abstract void EnableDenoise(bool bEnable);
        public abstract bool IsDenoise();
        public abstract void EnableSharpen(bool bEnable);
        public abstract bool IsSharpen();
        public abstract void SetSharpenParam(double dSharpenParam);
        public abstract double GetSharpenParam();
        public abstract void EnableColorCorrection(bool bEnable);
        public abstract bool IsColorCorrection();
        /// <summary>
        /// Has no setter. In the tests SOGC0001 gives a fixed non-zero value and SSUM0002 gives 0.
        /// </summary>
        public abstract Int64 GetColorCorrectionParam();
        public abstract void SetContrastParam(Int32 nContrastParam);
        public abstract Int32 GetContrastParam();
        public abstract void SetGammaParam(double dGammaParam);
        public abstract double GetGammaParam();
        public abstract void SetLightnessParam(Int32 nLightnessParam);
        public abstract Int32 GetLightnessParam();
        public abstract void SetSaturationParam(Int32 nSaturationParam);
        public abstract Int32 GetSaturationParam();
        public abstract void EnableAccelerate(bool bAccelerate);
        public abstract bool IsAccelerate();
        /// <summary>
        /// The user's colour factors are a separate COLOR_TRANSFORM_FACTOR struct, kept apart from
        /// the camera value that GetColorCorrectionParam reads.
        /// </summary>
        public abstract void SetUserCCParam(COLOR_TRANSFORM_FACTOR stUserCCParam);
        public abstract COLOR_TRANSFORM_FACTOR GetUserCCParam();
        public abstract bool IsUserSetCCParam();
    }
}
