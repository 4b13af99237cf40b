/*
 * Maps an EImageAspect value to its width-over-height ratio as a float, such as 16/9 ≈ 1.778 or
 * 4/3 ≈ 1.333.
 */
using System;

namespace UnityEngine.Recorder
{
    public class AspectRatioHelper
    {
        public static float GetRealAR(EImageAspect aspectRatio)
        {
            switch (aspectRatio)
            {
                case EImageAspect.x16_9:
                    return 16.0f / 9.0f;
                case EImageAspect.x16_10:
                    return 16.0f / 10.0f;
                case EImageAspect.x19_10:
                    return 19.0f / 10.0f;
                case EImageAspect.x5_4:
                    return 5.0f / 4.0f;
                case EImageAspect.x4_3:
                    return 4.0f / 3.0f;
                default:
                    // Any value outside the five listed cases throws, with that value passed into
                    // the exception.
                    throw new ArgumentOutOfRangeException("aspectRatio", aspectRatio, null);
            }
        }
    }
}
